/*
 * Configures a service action whose request is WaitingForStop, and maps its run status to
 * localization keys for display; every status outside Ready, Success and InProgress gives the
 * wait-failure key.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.ServiceProcess;
using WinApi = Alvovio.Diag.Framework.WinApi.Process;

namespace Alvovio.Diag.Os
{
    public class DebugWaitForStoppingService : DebugControlService
    {
        public DebugWaitForStoppingService(string service_name, Alvovio.Help.DebugActionRebootType reboot_type = Alvovio.Help.DebugActionRebootType.None)
            : base(service_name, reboot_type)
        {
            ServiceRequest = ServiceRequestType.WaitingForStop;
        }

        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    // Ready uses WaitForStopped wording, while InProgress and the failure key use
                    // WaitingForStopping and WaitForStopping wording.
                    case SdCmdTbl.Status.Ready: return "WaitForStoppedServiceX_LT";
                    case SdCmdTbl.Status.Success: return "StoppedServiceX_LT";
                    case SdCmdTbl.Status.InProgress: return "WaitingForStoppingServiceX_LT";
                    default: return "FailedToWaitForStoppingServiceX_LT";
                }
            }
        }
    }
}
