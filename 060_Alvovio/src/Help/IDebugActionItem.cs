/*
 * Describes one debug action with a display name, reboot and confirmation needs, stop-on-failure
 * behaviour and status. Run executes it with a BackgroundWorker and a status-update callback and
 * returns a command-table status.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using ST=Alvovio.Diag.Tables.SdCmdTbl.Status;
using System.ComponentModel;

namespace Alvovio.Help
{
    public interface IDebugActionItem
    {
        DebugActionRebootType RebootType { get; }
        bool ConfirmationRequired { get; }
        bool StopOnFailure { get; }
        string Name { get; }
        string StatusText { get; }
        SdRptTbl.StatusType Status { get; }
        /// <summary>
        /// RunStatus uses the command-table status aliased as ST, a type separate from the
        /// report-table Status above.
        /// </summary>
        ST RunStatus { get; }
        bool IsNameDynamic { get; }

        event EventHandler NameUpdated;

        ST Run(SdAction update_status_callback, BackgroundWorker bw);

        string UserInfoMessage { get; set; }
        string UserInfoMessageLinkText { get; set; }
    }
}
