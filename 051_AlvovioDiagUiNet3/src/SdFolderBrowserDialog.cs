using System.Windows.Forms;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Asks for a folder: the folder picker with the given description, starting at selectedPath;
    /// gives the folder chosen, or null when the user cancels.
    /// </summary>
    public static class SdFolderBrowserDialog
    {
        public static string ShowDialog(string description, string selectedPath = null)
        {
            using (var dialog = new FolderBrowserDialog { Description = description ?? string.Empty, ShowNewFolderButton = true })
            {
                if (!string.IsNullOrEmpty(selectedPath))
                    dialog.SelectedPath = selectedPath;
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
