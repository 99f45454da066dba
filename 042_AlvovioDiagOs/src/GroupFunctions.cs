/*
 * Collects the names of the groups a user belongs to, in two independent ways. GetDomainGroups
 * splits the given name into account and domain and finds the account by sAMAccountName over LDAP.
 * It then turns each memberOf distinguished name into a short name with
 * ParseGroupNameFromLDAPString. GetUserLocalGroups calls NetUserGetLocalGroups on a given server
 * and copies the unmanaged array it returns into a list before freeing it. Neither method keeps
 * state between calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;

namespace Alvovio.Diag.Os {
    public class GroupFunctions {
        #region Win32 stuff
        [DllImport("Netapi32.dll", SetLastError = true)]
        public static extern int NetUserGetLocalGroups([MarshalAs(UnmanagedType.LPWStr)] string servername, [MarshalAs(UnmanagedType.LPWStr)] string username, int level, int flags, out IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries);

        [DllImport("Netapi32.dll", SetLastError = true)]
        public static extern int NetApiBufferFree(IntPtr Buffer);

        public int LG_INCLUDE_INDIRECT = 1; //This function adds the names of Local Groups in which the user is indirectly a member.

        /// <summary>
        /// This is the level 0 output element; with the Unicode charset, its one string field is
        /// marshalled from a pointer to a wide-character group name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct LOCALGROUP_USERS_INFO_0 {
            public string groupname;
        }
        #endregion

        #region Find functions
        /// <summary>
        /// Drops the first three characters and cuts at the first ",OU" or ",CN". For example,
        /// "CN=Sales,OU=Groups,DC=corp" gives "Sales", and "CN=Domain Users,CN=Users,DC=corp" gives
        /// "Domain Users". When both markers occur, the ",CN" cut runs last and wins. Matching is
        /// case-sensitive, so a name followed directly by ",DC" yields an empty string. Input
        /// shorter than three characters throws, is reported and also yields an empty string.
        /// </summary>
        private string ParseGroupNameFromLDAPString(string inGroupName) {
            string groupName = "";
            try {
                string t = inGroupName.Remove(0, 3);   //Cut "CN="
                if (t.Contains(",OU")) {
                    groupName = t.Substring(0, t.IndexOf(",OU"));    //Keep only "CN=..."
                }
                if (t.Contains(",CN")) {
                    groupName = t.Substring(0, t.IndexOf(",CN")); //Domain users group !
                }
            }
            catch (Exception ex) {
                ex.ReportTo(ReportException.To.Exception);
            }
            return groupName;
        }

        /// <summary>
        /// Writes each character that has meaning in an LDAP search filter as a backslash plus two
        /// hex digits, so the name is matched literally; for example, a*b becomes a\2ab.
        /// </summary>
        private static string EscapeLdapFilterValue(string value) {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value) {
                switch (ch) {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public List<string> GetDomainGroups(string UserName) {
            List<string> GroupList = new List<string>();

            try {
                //Resolve domain name and trustee name
                //UserName can be in several formats:
                //SAMC       = UserName
                //Domain\Username
                //username@domain
                string USER_DOMAIN = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
                string UN = UserName;
                if (UserName.Contains(@"\")) {
                    string[] User_Domain = UserName.Split('\\');
                    USER_DOMAIN = User_Domain[0];
                    UN = User_Domain[1];
                }
                if (UserName.Contains("@")) {
                    string[] User_Domain = UserName.Split('@');
                    USER_DOMAIN = DomainUser.ResolveDomainFromUPN(UserName);
                    UN = User_Domain[0];
                }

                DirectoryEntry Domain = new DirectoryEntry("LDAP://" + USER_DOMAIN);

                DirectorySearcher UserSearcher = new DirectorySearcher(Domain, "(sAMAccountName=" + EscapeLdapFilterValue(UN) + ")");
                // FindOne returns only the first matching account, or null when none matches,
                // which leaves the list empty.
                SearchResult UserResult = UserSearcher.FindOne();

                // only search for info if we do have something
                if (UserResult != null) {
                    DirectoryEntry UserEntry = new DirectoryEntry(UserResult.Path);
                    PropertyValueCollection UserProperties = UserEntry.Properties["memberOf"];
                    foreach (var item in UserProperties) {
                        GroupList.Add(ParseGroupNameFromLDAPString(item.ToString()));
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex) {
                // logme, but do not report hex 8007203A
                if (ex.ErrorCode != unchecked((int)0x8007203A))
                    LogException(ex);

                // On any failure the partial list is discarded, so callers get either the full
                // result or an empty list; the one COM code tested above is simply not logged.
                GroupList.Clear();
            }
            catch (Exception ex) {
                LogException(ex);
                GroupList.Clear();
            }
            return GroupList;
        }

        private void LogException(Exception ex) {
            ex.ReportTo(ReportException.To.Exception);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public List<string> GetUserLocalGroups(string ServerName, string Username, int Flags) {
            List<string> GroupList = new List<string>();
            int entriesread;    //Number of structs gathered
            int totalentries;
            IntPtr output;
            // Level 0 selects LOCALGROUP_USERS_INFO_0 output, and the 1024-byte preferred length
            // bounds what this single call returns. Only entriesread drives the copy below, and
            // when it is zero an empty list comes back.
            NetUserGetLocalGroups(ServerName, Username, 0, Flags, out output, 1024, out entriesread, out totalentries);
            if (entriesread > 0) {
                LOCALGROUP_USERS_INFO_0[] AuxLOCALGROUP_USERS_INFO = new LOCALGROUP_USERS_INFO_0[entriesread];
                IntPtr iter = output;
                for (int i = 0; i < entriesread; i++) {
                    AuxLOCALGROUP_USERS_INFO[i] = (LOCALGROUP_USERS_INFO_0)Marshal.PtrToStructure(iter, typeof(LOCALGROUP_USERS_INFO_0));
                    // Steps one element size to the next array entry; ToInt64 keeps the arithmetic
                    // valid for both 32-bit and 64-bit pointers.
                    iter = new IntPtr(iter.ToInt64() + Marshal.SizeOf(typeof(LOCALGROUP_USERS_INFO_0)));
                    GroupList.Add(AuxLOCALGROUP_USERS_INFO[i].groupname);
                }
                // The buffer is released only after every name has been copied into a managed
                // string.
                NetApiBufferFree(output);
            }

            return GroupList;
        }
        #endregion

    }
}
