using System;
using System.ComponentModel;
using Alvovio.Diag;
using Alvovio.Diag.Tables;
using ST = Alvovio.Diag.Tables.SdCmdTbl.Status;

namespace Alvovio.Help
{
    /// <summary>
    /// Whether an action needs the machine or a service restarted before its change takes effect.
    /// </summary>
    public enum DebugActionRebootType
    {
        None,
        REBOOT_DISABLED = None,
        /// <summary>
        /// Works with or without a reboot.
        /// </summary>
        Either,
        Recommend,
        Reboot,
        REBOOT_REQUIRED = Reboot,
        /// <summary>
        /// Needs the service restarted.
        /// </summary>
        MustBeService
    }

    /// <summary>
    /// Base of one debug or autofix step: Run reports Running, takes the action and reports its
    /// outcome; an exception from the action counts as RanError.
    /// </summary>
    public abstract class DebugActionItem : IDebugActionItem
    {
        protected DebugActionItem(DebugActionRebootType reboot_type)
        {
            RebootType = reboot_type;
            RunStatus = ST.HasNotRun;
        }

        public DebugActionRebootType RebootType { get; private set; }
        public virtual bool ConfirmationRequired { get { return false; } }
        public bool StopOnFailure { get; set; }
        public abstract string Name { get; }
        public abstract string StatusText { get; }
        public ST RunStatus { get; protected set; }
        public virtual bool IsNameDynamic { get { return false; } }
        public string UserInfoMessage { get; set; }
        public string UserInfoMessageLinkText { get; set; }

        public event EventHandler NameUpdated;

        /// <summary>
        /// Ok once the action ran without error, Error after a failed run, HasNotRun before.
        /// </summary>
        public virtual SdRptTbl.StatusType Status
        {
            get
            {
                if (RunStatus == ST.HasNotRun) return SdRptTbl.StatusType.HasNotRun;
                return SdCmdTbl.IsError(RunStatus) ? SdRptTbl.StatusType.Error : SdRptTbl.StatusType.Ok;
            }
        }

        protected abstract ST OnTakeAction(BackgroundWorker bw);

        public ST Run(SdAction update_status_callback, BackgroundWorker bw)
        {
            RunStatus = ST.Running;
            if (update_status_callback != null) update_status_callback();
            try
            {
                RunStatus = OnTakeAction(bw);
            }
            catch (Exception)
            {
                RunStatus = ST.RanError;
            }
            if (update_status_callback != null) update_status_callback();
            return RunStatus;
        }
    }
}
