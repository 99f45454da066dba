/*
 * Extends the message box with a progress bar, an integer progress value and replaceable text.
 */
namespace Alvovio.Help.Factory
{
    public interface TCustomMessageProgressBox : TCustomMessageBox
    {
        #region Methods

        void ProgressChanged(int progress);
        void ShowProgressBar();
        void UpdateText(string text);

        #endregion
    }
}
