/*
 * Show accepts any number of button labels, including none, and returns a string.
 */
namespace Alvovio.Help.Factory
{
    public interface TCustomMessageBox
    {
        #region Methods

        void CloseWindow();
        string Show(string text, string caption, params string[] buttons);

        #endregion
    }
}
