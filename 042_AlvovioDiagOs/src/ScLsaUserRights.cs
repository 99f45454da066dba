using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Writes one "Local" LSAUserRightsTbl row for each privilege or logon right of UserPrivs that
    /// local policy gives to accounts, with those accounts as "DOMAIN\name" separated by commas.
    /// </summary>
    public class ScLsaUserRights : Collector
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public uint Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public string Buffer;
        }

        // POLICY_VIEW_LOCAL_INFORMATION | POLICY_LOOKUP_NAMES
        private const uint PolicyAccess = 0x00000001 | 0x00000800;

        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(IntPtr SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, uint DesiredAccess, out IntPtr PolicyHandle);

        [DllImport("advapi32.dll")]
        private static extern uint LsaEnumerateAccountsWithUserRight(IntPtr PolicyHandle, ref LSA_UNICODE_STRING UserRight, out IntPtr Buffer, out uint CountReturned);

        [DllImport("advapi32.dll")]
        private static extern uint LsaFreeMemory(IntPtr Buffer);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr PolicyHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint Status);

        public override SdCmdTbl.Status Run()
        {
            LSA_OBJECT_ATTRIBUTES attributes = new LSA_OBJECT_ATTRIBUTES();
            IntPtr policy;
            uint status = LsaOpenPolicy(IntPtr.Zero, ref attributes, PolicyAccess, out policy);
            if (status != 0)
                throw new Win32Exception(LsaNtStatusToWinError(status));
            try
            {
                foreach (string right in Enum.GetNames(typeof(UserPrivs._Privileges)))
                {
                    LSA_UNICODE_STRING name = new LSA_UNICODE_STRING { Buffer = right, Length = (ushort)(right.Length * 2), MaximumLength = (ushort)(right.Length * 2 + 2) };
                    IntPtr buffer;
                    uint count;
                    // A right that no account holds answers STATUS_NO_MORE_ENTRIES and gets no row.
                    if (LsaEnumerateAccountsWithUserRight(policy, ref name, out buffer, out count) != 0)
                        continue;
                    List<string> users = new List<string>();
                    for (int i = 0; i < count; i++)
                    {
                        SecurityIdentifier sid = new SecurityIdentifier(Marshal.ReadIntPtr(buffer, i * IntPtr.Size));
                        string user = null, domain = null;
                        Permissions.SID_NAME_USE use = default(Permissions.SID_NAME_USE);
                        if (!Permissions.LookupAccountSid(sid, ref user, ref domain, ref use))
                            user = sid.Value;
                        else if (!string.IsNullOrEmpty(domain))
                            user = domain + "\\" + user;
                        users.Add(user);
                    }
                    LsaFreeMemory(buffer);
                    new LSAUserRights(right, string.Empty, "Local", string.Join(",", users)).Write(Db);
                }
            }
            finally
            {
                LsaClose(policy);
            }
            return SdCmdTbl.Status.RanOk;
        }
    }
}
