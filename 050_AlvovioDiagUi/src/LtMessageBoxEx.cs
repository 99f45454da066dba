using System.Windows.Forms;
using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// LtMessageBox for a text made with its arguments (LtStringEx) as well as for a key.
    /// </summary>
    public static class LtMessageBoxEx
    {
        public static DialogResult Show(LtStringEx text)
        {
            return LtMessageBox.Show(text.Id);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return LtMessageBox.Show(text, caption, buttons);
        }
    }
}
