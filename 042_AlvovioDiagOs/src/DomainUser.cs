using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// The domain of a user named by user principal name (user@domain).
    /// </summary>
    public static class DomainUser
    {
        const int NameSamCompatible = 2;
        const int NameUserPrincipal = 8;

        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool TranslateName(string accountName, int accountNameFormat, int desiredNameFormat, StringBuilder translatedName, ref int size);

        /// <summary>
        /// The domain (DOMAIN of DOMAIN\user) the directory gives for the name; where it gives none,
        /// the part after '@'. A name without '@' has no domain: an empty string.
        /// </summary>
        public static string ResolveDomainFromUPN(string upn)
        {
            int at = upn.LastIndexOf('@');
            if (at < 0)
                return string.Empty;
            try
            {
                int size = 256;
                var samName = new StringBuilder(size);
                if (TranslateName(upn, NameUserPrincipal, NameSamCompatible, samName, ref size))
                {
                    string name = samName.ToString();
                    int slash = name.IndexOf('\\');
                    if (slash > 0)
                        return name.Substring(0, slash);
                }
            }
            catch (Exception)
            {
                // no directory to ask (secur32 missing): the UPN suffix below
            }
            return upn.Substring(at + 1);
        }
    }
}
