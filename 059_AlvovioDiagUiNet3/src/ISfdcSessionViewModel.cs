using System.Collections.Generic;
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A page of the support-case upload: the upload view model (Parent) registers it under its
    /// PageId, shows its action buttons, resets it for a new session and tells it when the portal
    /// session closes (the worker it returns, if any, is waited for before the session goes).
    /// </summary>
    public interface ISfdcSessionViewModel
    {
        SfdcUploadVM Parent { get; set; }
        SfdcUploadVM.Page PageId { get; }
        IEnumerable<ButtonItem> ActionButtons { get; }
        void Reset();
        BackgroundWorker OnSessionClosed();
    }
}
