using System.ComponentModel;
using Alvovio.Help;
using ST = Alvovio.Diag.Tables.SdCmdTbl.Status;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>Restore pass: the restart the debug settings expected is no longer pending.</summary>
    public class DebugRebootCancelAction : DebugActionItem
    {
        public DebugRebootCancelAction()
            : base(DebugActionRebootType.None)
        {
        }

        public override string Name { get { return "DebugRestartComplete_LT"; } }

        public override string StatusText { get { return Name; } }

        protected override ST OnTakeAction(BackgroundWorker bw)
        {
            AppUi.Current.ClearReboot();
            return ST.RanOk;
        }
    }
}
