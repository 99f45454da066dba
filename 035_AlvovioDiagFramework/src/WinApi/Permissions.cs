using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Framework.WinApi
{
    /// <summary>
    /// Security descriptors of files and registry keys, account names of SIDs and user logon.
    /// </summary>
    public static class Permissions
    {
        public enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer,
            SidTypeLabel
        }

        private const AccessControlSections Sections = AccessControlSections.Owner | AccessControlSections.Group | AccessControlSections.Access;

        /// <summary>Owner, group and DACL of a file or folder; disable_wow64 reads it past WOW64 redirection.</summary>
        public static FileSecurity GetFileSecurity(string filename, bool disable_wow64)
        {
            FileSecurity security = null;
            FileSystem.WithoutRedirection(disable_wow64, () => security = new FileSecurity(filename, Sections));
            return security;
        }

        /// <summary>Owner, group and DACL of an open registry key.</summary>
        public static RegistrySecurity RegGetKeySecurity(RegKey key)
        {
            const uint info = 1 | 2 | 4;    // OWNER, GROUP and DACL_SECURITY_INFORMATION
            uint size = 0;
            RegGetKeySecurity(key.Handle, info, null, ref size);
            byte[] descriptor = new byte[size];
            int error = RegGetKeySecurity(key.Handle, info, descriptor, ref size);
            if (error != 0)
                throw new Win32Exception(error);
            RegistrySecurity security = new RegistrySecurity();
            security.SetSecurityDescriptorBinaryForm(descriptor, Sections);
            return security;
        }

        /// <summary>Account name and domain of a SID; false where the lookup fails.</summary>
        public static bool LookupAccountSid(SecurityIdentifier sid, ref string name, ref string domain, ref SID_NAME_USE use)
        {
            byte[] binary = new byte[sid.BinaryLength];
            sid.GetBinaryForm(binary, 0);
            uint name_size = 256, domain_size = 256;
            StringBuilder name_buf = new StringBuilder((int)name_size), domain_buf = new StringBuilder((int)domain_size);
            if (!LookupAccountSid(null, binary, name_buf, ref name_size, domain_buf, ref domain_size, out use))
                return false;
            name = name_buf.ToString();
            domain = domain_buf.ToString();
            return true;
        }

        /// <summary>
        /// Logs a user on interactively ("DOMAIN\user", "user@domain" or "user") and returns the token,
        /// which the caller closes; throws Win32Exception where the logon fails.
        /// </summary>
        public static IntPtr LogonUser(string username, ISecureString password)
        {
            string domain = null;
            int slash = username.IndexOf('\\');
            if (slash >= 0)
            {
                domain = username.Substring(0, slash);
                username = username.Substring(slash + 1);
            }
            IntPtr token;
            using (var pw = password.GetUnicodeStrForPInvoke())
            {
                if (!LogonUser(username, domain, pw.Ptr, 2 /* LOGON32_LOGON_INTERACTIVE */, 0 /* LOGON32_PROVIDER_DEFAULT */, out token))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return token;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll")]
        private static extern int RegGetKeySecurity(IntPtr hkey, uint security_information, byte[] descriptor, ref uint size);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupAccountSid(string system, byte[] sid, StringBuilder name, ref uint name_size,
            StringBuilder domain, ref uint domain_size, out SID_NAME_USE use);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string username, string domain, IntPtr password, int logon_type, int provider, out IntPtr token);
    }
}
