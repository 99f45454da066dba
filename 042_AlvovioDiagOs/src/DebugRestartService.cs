/*
 * Configures a service action that asks the base class for both a stop and a start of the named
 * service, and maps the action's run status to a localization key for display.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.ServiceProcess;
using WinApi = Alvovio.Diag.Framework.WinApi.Process;

namespace Alvovio.Diag.Os
{
    public class DebugRestartService : DebugControlService
    {
        public DebugRestartService(string service_name, Alvovio.Help.DebugActionRebootType reboot_type = Alvovio.Help.DebugActionRebootType.None)
            : base(service_name, reboot_type)
        {
            ServiceRequest = ServiceRequestType.Stop | ServiceRequestType.Start;
        }

        public override string StatusText
        {
            get
            {                
                switch (RunStatus)
                {
                    case SdCmdTbl.Status.Ready: return "RestartServiceX_LT";
                    case SdCmdTbl.Status.Success: return "RestartedServiceX_LT";
                    case SdCmdTbl.Status.InProgress: return "RestartingServiceX_LT";
                    default:
                        // Failure keys split on _StoppedService from the base class: false selects
                        // the stop-failure key, true the start-failure key.
                        if (!_StoppedService) return "FailedToStopServiceX_LT";
                        return "FailedToStartServiceX_LT";
                }
            }
        }
    }
}
