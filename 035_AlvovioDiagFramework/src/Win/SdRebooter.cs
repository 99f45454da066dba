using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>Restart of the tool across a Windows reboot.</summary>
    public static partial class SdRebooter
    {
        /// <summary>
        /// True in the run that the reboot started again: its command line names the session to reopen
        /// (relaunch or symreboot, the options SdbFile.OpenFromRelaunch reads).
        /// </summary>
        public static bool HasRebooted
        {
            get { return BrileRoProperties.Current.InstanceCmdLine.IsAnyCmdLineOption(CmdLineOption.relaunch, CmdLineOption.symreboot); }
        }

        /// <summary>Restarts Windows now.</summary>
        public static void ExitWindows()
        {
            System.Diagnostics.Process.Start("shutdown.exe", "/r /t 0");
        }

        /// <summary>The launcher's RC_REBOOT_IN_PROGRESS (046 Program): an interface that exits with it is rebooted for.</summary>
        public const int MagicExitCode = 19836935;

        /// <summary>Set when the user agreed to a reboot; the interface then exits with MagicExitCode.</summary>
        public static bool IsRebooting { get; set; }

        /// <summary>On an exit without reboot: a reboot asked for in this run is dropped.</summary>
        public static void CleanUp()
        {
            IsRebooting = false;
        }

        /// <summary>
        /// In the run the reboot started again, once its session is reopened: the reboot is over, and
        /// the session's log records the return from it.
        /// </summary>
        public static void ExecutePostRebootTasks()
        {
            if (HasRebooted)
            {
                IsRebooting = false;
                using (Db db = UserSdb.Current.OpenDb())
                {
                    DbLog.Entry(db, DbLog.EntryType.ReturnFromReboot, new ObjectName(), "Returned from reboot");
                }
            }
        }
    }
}
