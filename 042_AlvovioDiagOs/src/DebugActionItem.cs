/*
 * Base for debug actions. TakeAction resets Status to success, runs the subclass's OnTakeAction
 * and stores its result. Any exception is logged as a CmdDebug entry and turns Status into
 * RanError, so callers get a status back instead of an exception.
 */
using System;
using Alvovio.Utility;
using Alvovio;
using Alvovio.Diag;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public abstract class DebugActionItem : Alvovio.Help.IDebugActionItem
    {
        #region IDebugActionItem Members

        public abstract string Description { get; }
        public SdCmdTbl.Status Status { get; set; }

        protected abstract SdCmdTbl.Status OnTakeAction();

        public SdCmdTbl.Status TakeAction()
        {
            Status = SdCmdTbl.Status.success;
            try
            {
                // Status is publicly settable, so the value returned here overwrites anything set
                // on it while the action runs.
                Status = OnTakeAction();
            }
            catch (Exception ge)
            {
                WriteCmdLogEntry.WriteEntry(ge.ToString(), SdCmdLogTbl.EntryType.CmdDebug);
                Status = SdCmdTbl.Status.RanError;
            }
            return Status;
        }
        #endregion

        public DebugActionItem()
        {
            Status = SdCmdTbl.Status.success;
        }
    }
}
