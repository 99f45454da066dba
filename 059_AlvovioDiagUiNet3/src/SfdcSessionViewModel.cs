using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The view model of one support-case upload page (see ISfdcSessionViewModel).</summary>
    public abstract class SfdcSessionViewModel<T> : UserControlViewModel<T>, ISfdcSessionViewModel where T : Control
    {
        protected ButtonItem[] _Buttons;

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

        public virtual BackgroundWorker OnSessionClosed()
        {
            return null;
        }
    }
}
