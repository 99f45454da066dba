using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>Restart of the tool across a Windows reboot.</summary>
    public static partial class SdRebooter
    {
        /// <summary>True in the run that the reboot started again: its command line holds symreboot.</summary>
        public static bool HasRebooted
        {
            get { return BrileRoProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.symreboot); }
        }

        /// <summary>Restarts Windows now.</summary>
        public static void ExitWindows()
        {
            System.Diagnostics.Process.Start("shutdown.exe", "/r /t 0");
        }
    }
}
