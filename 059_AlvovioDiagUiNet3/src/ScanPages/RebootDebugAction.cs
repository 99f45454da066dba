using System.ComponentModel;
using Alvovio.Help;
using ST = Alvovio.Diag.Tables.SdCmdTbl.Status;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>
    /// The restart between the actions that need it and those that run after it; in the run the
    /// restart came back to, it is done.
    /// </summary>
    public class RebootDebugAction : DebugActionItem, DebugActionList.IRebootAction
    {
        public interface IDebugReboot
        {
            bool IsRebootedForDebug { get; }
            bool BeginReboot();
        }

        private readonly IDebugReboot _Reboot;

        public RebootDebugAction(IDebugReboot reboot)
            : base(DebugActionRebootType.None)
        {
            _Reboot = reboot;
            StopOnFailure = true;
        }

        public override bool ConfirmationRequired { get { return !_Reboot.IsRebootedForDebug; } }

        public override string Name { get { return _Reboot.IsRebootedForDebug ? "DebugRestartedForDebug_LT" : "DebugRestartPending_LT"; } }

        public override string StatusText { get { return Name; } }

        protected override ST OnTakeAction(BackgroundWorker bw)
        {
            if (_Reboot.IsRebootedForDebug)
                return ST.RanOk;
            return _Reboot.BeginReboot() ? ST.RanOk : ST.RanError;
        }
    }
}
