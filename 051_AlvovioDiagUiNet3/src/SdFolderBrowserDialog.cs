using System.Windows.Forms;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Asks the user for a folder; returns the chosen path, or null when the dialog is cancelled.
    /// </summary>
    public static class SdFolderBrowserDialog
    {
        public static string ShowDialog(string description = null, string selectedPath = null)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (description != null)
                    dialog.Description = description;
                if (selectedPath != null)
                    dialog.SelectedPath = selectedPath;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
