using System;
using System.ComponentModel;
using Alvovio.Help;
using ST = Alvovio.Diag.Tables.SdCmdTbl.Status;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>
    /// For products that expect a restart: stores the scan and the debug settings, so the run
    /// after the restart finds them.
    /// </summary>
    public class DebugRebootSetupAction : DebugActionItem
    {
        private readonly Action _Setup;

        public DebugRebootSetupAction(Action setup)
            : base(DebugActionRebootType.None)
        {
            _Setup = setup;
        }

        public override string Name { get { return "DebugRestartPending_LT"; } }

        public override string StatusText { get { return Name; } }

        protected override ST OnTakeAction(BackgroundWorker bw)
        {
            _Setup();
            return ST.RanOk;
        }
    }
}
