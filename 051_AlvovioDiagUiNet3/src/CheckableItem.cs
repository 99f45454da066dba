using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// An item with a check box: IsChecked raises Checked when it becomes true and Unchecked when
    /// it stops being true.
    /// </summary>
    public class CheckableItem : NotifyPropertyChanged
    {
        private bool? _IsChecked = false;

        public event EventHandler Checked;
        public event EventHandler Unchecked;

        public bool? IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked == value) return;
                _IsChecked = value;
                OnPropertyChanged("IsChecked");
                var handler = (value == true) ? Checked : Unchecked;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }
    }
}
