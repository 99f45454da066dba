using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// An overlay with a label and a progress bar, fed by a background worker's progress
    /// (ProgressChanged); the owner closes it with Close(this). With a cancel action it shows a
    /// Cancel button that runs it.
    /// </summary>
    [Localize]
    public class LoadingOverlayVM : OverlayViewModel<LoadingOverlay>
    {
        private readonly Action _Cancel;

        public LoadingOverlayVM(Action cancel)
        {
            _Cancel = cancel;
            CancelStr = "Cancel_LT";
            CancelCmd = new RelayCommand(_ => { if (_Cancel != null) _Cancel(); });
        }

        private LtString _Label;
        [Localize]
        public LtString Label
        {
            get { return _Label; }
            set
            {
                _Label = value;
                UpdateIsoText();
                OnPropertyChanged("Label");
            }
        }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { _IsIndeterminate = value; OnPropertyChanged("IsIndeterminate"); }
        }

        private int _Progress;
        public int Progress
        {
            get { return _Progress; }
            private set { _Progress = value; OnPropertyChanged("Progress"); }
        }

        [Localize]
        public LtString CancelStr { get; private set; }

        public ICommand CancelCmd { get; private set; }

        public Visibility CancelVisibility
        {
            get { return _Cancel == null ? Visibility.Collapsed : Visibility.Visible; }
        }

        public void ProgressChanged(ProgressChangedEventArgs e)
        {
            Progress = e.ProgressPercentage;
        }
    }
}
