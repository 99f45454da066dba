/*
 * Configures a service action whose request is WaitingForStart, and maps its run status to
 * localization keys for display; every status outside Ready, Success and InProgress gives the
 * wait-failure key.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.ServiceProcess;
using WinApi = Alvovio.Diag.Framework.WinApi.Process;

namespace Alvovio.Diag.Os
{
    public class DebugWaitForStartingService : DebugControlService
    {
        public DebugWaitForStartingService(string service_name, Alvovio.Help.DebugActionRebootType reboot_type = Alvovio.Help.DebugActionRebootType.None)
            : base(service_name, reboot_type)
        {
            ServiceRequest = ServiceRequestType.WaitingForStart;
        }

        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case SdCmdTbl.Status.Ready: return "WaitForStartingServiceX_LT";
                    // Success reuses the start action's StartedServiceX_LT key rather than a
                    // wait-specific one.
                    case SdCmdTbl.Status.Success: return "StartedServiceX_LT";
                    case SdCmdTbl.Status.InProgress: return "WaitingForStartingServiceX_LT";
                    default: return "FailedToWaitForStartingServiceX_LT";
                }
            }
        }
    }
}
