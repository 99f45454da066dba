/*
 * Records the current process user's SID and whether that user belongs to the local Administrators
 * group, writing both inside one database transaction.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Os {
    public class ScUserInfoBasic : Framework.Collector {
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool CheckTokenMembership([In] IntPtr TokenHandle, [In] byte[] lpSid, out bool IsMember);

        public override SdCmdTbl.Status Run() {
            ResetProgress(ProgressModeType.Static, "GetUserInfo_LT", 100, 1);

            Sql.TransactionBegin(Db);
            try {
                AddUserSid();
                IsUserAdmin();
            }
            catch (NotImplementedException nex) {
                nex.ReportTo(ReportException.To.Exception, Db);
            }
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.OK;
        }

        private void AddUserSid() {
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            UserSid user = new UserSid(wi.User);
            user.Store(Db);
        }

        private void IsUserAdmin() {
            SecurityIdentifier sidAdmin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            // The well-known Administrators SID is converted to its binary form because
            // CheckTokenMembership takes a raw SID buffer.
            byte[] AdminSid = new byte[sidAdmin.BinaryLength];
            sidAdmin.GetBinaryForm(AdminSid, 0);

            bool bIsAdmin = false;
            // A zero token handle makes the API check the caller's own token. The variable is
            // stored only when the call succeeds; otherwise an error entry is logged.
            if (CheckTokenMembership(System.IntPtr.Zero, AdminSid, out bIsAdmin)) {
                DbVar.Set(Db, "IsUserLocalAdmin", bIsAdmin, Source);
            }
            else {
                new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.Error, "ScUserInfoBasic: Function CheckTokenMembership failed").Write(Db);
            }
        }
    }
}
