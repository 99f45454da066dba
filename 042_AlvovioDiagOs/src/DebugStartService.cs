/*
 * Configures a service action that asks the base class only to start the named service, and maps
 * its run status to a localization key; any status other than Ready, Success or InProgress is
 * shown as a start failure.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.ServiceProcess;
using WinApi = Alvovio.Diag.Framework.WinApi.Process;

namespace Alvovio.Diag.Os
{
    public class DebugStartService : DebugControlService
    {
        public DebugStartService(string service_name, Alvovio.Help.DebugActionRebootType reboot_type = Alvovio.Help.DebugActionRebootType.None)
            : base(service_name, reboot_type)
        {
            // A single Start flag, unlike the restart action's Stop | Start pair.
            ServiceRequest = ServiceRequestType.Start;
        }

        public override string StatusText
        {
            get
            {
                switch (RunStatus)
                {
                    case SdCmdTbl.Status.Ready: return "StartServiceX_LT";
                    case SdCmdTbl.Status.Success: return "StartedServiceX_LT";
                    case SdCmdTbl.Status.InProgress: return "StartingServiceX_LT";
                    default: return "FailedToStartServiceX_LT";
                }
            }
        }
    }
}
