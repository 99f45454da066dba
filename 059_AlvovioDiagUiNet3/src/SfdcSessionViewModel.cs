using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The view model of one support-case upload page (see ISfdcSessionViewModel).</summary>
    public abstract class SfdcSessionViewModel<T> : UserControlViewModel<T>, ISfdcSessionViewModel where T : Control
    {
        protected ButtonItem[] _Buttons;

        /// <summary>The page's work on the portal session (sign-in, case list, upload).</summary>
        protected SfdcBackgroundWorker _Worker;

        protected SfdcSessionViewModel(T view)
            : base(view)
        {
        }

        public SfdcUploadVM Parent { get; set; }

        public abstract SfdcUploadVM.Page PageId { get; }

        public virtual IEnumerable<ButtonItem> ActionButtons { get { return _Buttons; } }

        public virtual void Reset()
        {
        }

        /// <summary>The page's work still running is cancelled; the session waits for it before it goes.</summary>
        public virtual BackgroundWorker OnSessionClosed()
        {
            if (_Worker != null && _Worker.IsBusy)
                _Worker.CancelAsync();
            return _Worker;
        }

        /// <summary>The index of the entry with that label id in a product filter list, -1 when it has none.</summary>
        protected static int IndexOfLtId(IList<Framework.LtString> names, string ltid)
        {
            for (int i = 0; i < names.Count; i++)
                if (names[i].Id == ltid)
                    return i;
            return -1;
        }
    }
}
