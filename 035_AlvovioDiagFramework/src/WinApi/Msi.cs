/*
 * Extracts the product code from an MSI descriptor string by calling MsiDecomposeDescriptorW from
 * msi.dll; the feature and component buffers are filled but discarded.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Alvovio.Diag.Framework.WinApi {
    public static class Msi
    {
        /// <summary>
        /// 40 characters hold a braced GUID code of 38 characters plus its terminator; the
        /// descriptor is copied into a 400-character builder for the call.
        /// </summary>
        private const int CODE_BUFLEN = 40;
        private const int DARWIN_BUFLEN = 400;

        private static class _Internals
        {
            [DllImport(@"msi.dll", CharSet = CharSet.Unicode, SetLastError = false)]
            public static extern uint MsiDecomposeDescriptorW(StringBuilder szDescriptor, StringBuilder szProduct, StringBuilder szFeature,
                                                              StringBuilder szComponent, ref uint pUsed);
        }

        public static string MsiDecomposeDescriptor(string darwin)
        {
            StringBuilder szProd = new StringBuilder(CODE_BUFLEN);
            StringBuilder szFeat = new StringBuilder(CODE_BUFLEN);
            StringBuilder szComp = new StringBuilder(CODE_BUFLEN);
            StringBuilder szDarwin = new StringBuilder(DARWIN_BUFLEN);
            szDarwin.Append(darwin);
            uint nSize = 0;
            uint dwRet = _Internals.MsiDecomposeDescriptorW(szDarwin, szProd, szFeat, szComp, ref nSize);

            return szProd.ToString();
        }

    }
}
