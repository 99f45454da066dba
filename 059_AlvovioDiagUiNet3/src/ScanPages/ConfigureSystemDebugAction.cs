using System.ComponentModel;
using Alvovio.Help;
using ST = Alvovio.Diag.Tables.SdCmdTbl.Status;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>
    /// First step of the debug actions: turns the chosen products' debug settings on (or back to
    /// what they were) through the page that lists them.
    /// </summary>
    public class ConfigureSystemDebugAction : DebugActionItem
    {
        public interface IControlDebug
        {
            bool EnableDebug();
            bool DisableDebug();
        }

        private readonly IControlDebug _Control;
        private readonly bool _Enable;

        public ConfigureSystemDebugAction(IControlDebug control, bool enable)
            : base(DebugActionRebootType.None)
        {
            _Control = control;
            _Enable = enable;
            StopOnFailure = true;
        }

        public override string Name { get { return _Enable ? "DebugLoggingEnabled_LT" : "DebugLoggingDisabled_LT"; } }

        public override string StatusText { get { return Name; } }

        protected override ST OnTakeAction(BackgroundWorker bw)
        {
            bool done = _Enable ? _Control.EnableDebug() : _Control.DisableDebug();
            return done ? ST.RanOk : ST.RanError;
        }
    }
}
