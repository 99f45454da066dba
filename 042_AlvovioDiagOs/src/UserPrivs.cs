/*
 * Declares an enumeration of Windows privilege and logon-right names and a holder whose single
 * property selects one of them.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
    public class UserPrivs
    {
         /// <summary>
         /// 37 members numbered 0 to 36 in declaration order, 27 privileges followed by 10 logon
         /// rights. The numbers are positions, not Windows constants, so reordering changes any
         /// stored numeric value.
         /// </summary>
         public enum _Privileges
        {
            SeTcbPrivilege,
            SeMachineAccountPrivilege,
            SeIncreaseQuotaPrivilege,
            SeBackupPrivilege,
            SeChangeNotifyPrivilege,
            SeSystemtimePrivilege,
            SeCreatePagefilePrivilege,
            SeCreateTokenPrivilege,
            SeCreatePermanentPrivilege,
            SeDebugPrivilege,
            SeEnableDelegationPrivilege,
            SeRemoteShutdownPrivilege,
            SeAuditPrivilege,
            SeIncreaseBasePriorityPrivilege,
            SeLoadDriverPrivilege,
            SeLockMemoryPrivilege,
            SeSystemEnvironmentPrivilege,
            SeManageVolumePrivilege,
            SeProfileSingleProcessPrivilege,
            SeSystemProfilePrivilege,
            SeUndockPrivilege,
            SeAssignPrimaryTokenPrivilege,
            SeRestorePrivilege,
            SeShutdownPrivilege,
            SeSyncAgentPrivilege,
            SeTakeOwnershipPrivilege,
            SeSecurityPrivilege,
            SeNetworkLogonRight,
            SeRemoteInteractiveLogonRight,
            SeDenyNetworkLogonRight,
            SeDenyBatchLogonRight,
            SeDenyServiceLogonRight,
            SeDenyInteractiveLogonRight,
            SeDenyRemoteInteractiveLogonRight,
            SeBatchLogonRight,
            SeServiceLogonRight,
            SeInteractiveLogonRight
        }

        /// <summary>
        /// Defaults to SeTcbPrivilege, value 0, until assigned.
        /// </summary>
        public _Privileges PrivItem { get; set; }
    }
}
