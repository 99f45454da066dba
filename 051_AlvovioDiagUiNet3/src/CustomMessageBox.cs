using Alvovio.Help;
using Alvovio.Help.Factory;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The UI's TCustomMessageBox (SdFactory.Create&lt;TCustomMessageBox&gt;): the message box with
    /// the caller's buttons, returning the one chosen. It is modal, so no window is left to close.
    /// </summary>
    public class CustomMessageBox : TCustomMessageBox
    {
        public void CloseWindow()
        {
        }

        public string Show(string text, string caption, params string[] buttons)
        {
            return LtMessageBox.Show(text, caption, buttons);
        }
    }

    /// <summary>
    /// The UI's TCustomMessageProgressBox: a progress window that stays open while the caller
    /// works, takes its text and percentage, and closes on CloseWindow. Show returns at once, with
    /// no choice made (null).
    /// </summary>
    public class CustomMessageProgressBox : WindowViewModel<QuickProgress>, TCustomMessageProgressBox
    {
        private string _Label;
        public string Label
        {
            get { return _Label; }
            private set { _Label = value; OnPropertyChanged("Label"); }
        }

        private bool _IsIndeterminate;
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            private set { _IsIndeterminate = value; OnPropertyChanged("IsIndeterminate"); }
        }

        private int _Progress;
        public int Progress
        {
            get { return _Progress; }
            private set { _Progress = value; OnPropertyChanged("Progress"); }
        }

        public string Show(string text, string caption, params string[] buttons)
        {
            Label = text.Translate();
            View.Title = caption.Translate();
            IsIndeterminate = true;
            View.Show();
            return null;
        }

        public void ShowProgressBar()
        {
            IsIndeterminate = false;
        }

        public void UpdateText(string text)
        {
            Label = text.Translate();
        }

        public void ProgressChanged(int progress)
        {
            Progress = progress;
        }
    }
}
