using System.ComponentModel;
using Alvovio.Diag.Tables;
using ST = Alvovio.Diag.Tables.SdCmdTbl.Status;

namespace Alvovio.Help
{
    /// <summary>
    /// Where a debug action runs around a debug reboot, and the list items the debug page runs in
    /// order. An action whose change takes effect at the restart (Reboot) runs before it; every
    /// other action runs once the machine is back, so each action runs once.
    /// </summary>
    public static class DebugActionList
    {
        /// <summary>
        /// Marks the step that restarts the machine: once it succeeds no later step runs.
        /// </summary>
        public interface IRebootAction : IDebugActionItem
        {
        }

        public static bool IsPreReboot(this IDebugActionItem action)
        {
            return action.RebootType == DebugActionRebootType.Reboot;
        }

        public static bool IsPostReboot(this IDebugActionItem action)
        {
            return !(action is IRebootAction) && !action.IsPreReboot();
        }

        /// <summary>
        /// One action of the list, with what the page asks of it before and after running it.
        /// </summary>
        public class DebugActionListItem
        {
            public DebugActionListItem(IDebugActionItem item)
            {
                Item = item;
            }

            public IDebugActionItem Item { get; private set; }
            public bool ConfirmationRequired { get { return Item.ConfirmationRequired; } }
            public bool HasNotRun { get { return Item.RunStatus == ST.HasNotRun; } }
            public bool IsReboot { get { return Item is IRebootAction; } }
            public bool IsStopOnFailure { get { return Item.StopOnFailure; } }
            public bool NeedsRunPostReboot { get { return Item.IsPostReboot(); } }
            public SdRptTbl.StatusType Status { get { return Item.Status; } }

            public void Run(BackgroundWorker bw)
            {
                Item.Run(null, bw);
            }
        }
    }
}
