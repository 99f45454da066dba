using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Alvovio.Diag.Ui.Net45
{
    /// <summary>
    /// Writes a shortcut (.lnk) to an executable that carries an AppUserModelID: a desktop program's toast is
    /// shown under the app identity of its Start menu shortcut.
    /// </summary>
    internal static class ShortCut
    {
        // PKEY_AppUserModel_ID (propkey.h)
        private static PropertyKey AppUserModelId = new PropertyKey(new Guid("9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3"), 5);

        private const ushort VT_LPWSTR = 31;

        internal static void Create(string exePath, string appId, string shortcutPath)
        {
            IShellLinkW link = (IShellLinkW)new CShellLink();
            try
            {
                link.SetPath(exePath);

                PropVariant value = new PropVariant { vt = VT_LPWSTR, p = Marshal.StringToCoTaskMemUni(appId) };
                try
                {
                    IPropertyStore store = (IPropertyStore)link;
                    store.SetValue(ref AppUserModelId, ref value);
                    store.Commit();
                }
                finally
                {
                    PropVariantClear(ref value);
                }

                ((IPersistFile)link).Save(shortcutPath, true);
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }

        [DllImport("ole32.dll")]
        private static extern int PropVariantClear(ref PropVariant pvar);

        //
        // COM References (shobjidl.h: IShellLinkW, CLSID_ShellLink; propsys.h: IPropertyStore; propidl.h: PROPVARIANT).
        // Members stand in vtable order; _VtblGap skips those not called.
        //

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct PropertyKey
        {
            public PropertyKey(Guid fmtid, uint pid)
            {
                this.fmtid = fmtid;
                this.pid = pid;
            }

            public Guid fmtid;
            public uint pid;
        }

        /// <summary>PROPVARIANT holding a pointer (VT_LPWSTR here); the second pointer pads the union to its size.</summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PropVariant
        {
            public ushort vt;
            public ushort reserved1;
            public ushort reserved2;
            public ushort reserved3;
            public IntPtr p;
            public IntPtr p2;
        }

        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        private class CShellLink
        {
        }

        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void _VtblGap1_17();
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }

        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("886D8EEB-8CF2-4446-8D02-CDBA1DBDCF99")]
        private interface IPropertyStore
        {
            void _VtblGap1_3();
            void SetValue(ref PropertyKey key, ref PropVariant pv);
            void Commit();
        }
    }
}
