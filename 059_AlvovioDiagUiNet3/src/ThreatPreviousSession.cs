/*
 * One row in the list of saved sessions. It is built from a session file path, uses the file's
 * creation time as its display name, parses an item count from the file name, and offers a delete
 * command that asks the user, removes the file and makes the parent list reload. The delete label
 * comes from the parent.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3.ScanPages;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Previous sessions loaded from the folder that stores the sessions. Not the same as selected sessions
    /// </summary>
    [Localize]
    class ThreatPreviousSession : NotifyPropertyChanged
    {
        ThreatPreviousSessionsVM Parent;

        public string SessionFilePath { get; private set; }

        public string SessionName { get; private set; }

        public LtString SessionItems { get; private set; }

        public DateTime SessionDate { get; private set; }

        public int ItemCount { get; private set; }

        [Alvovio.Diag.Framework.Language.NonLocalize]
        public LtString DeleteSessionStr { get { return Parent.DeleteSessionStr; } }
        public ICommand DeleteSessionCommand
        {
            get
            {
                return new RelayCommand(o =>
                {
                    DeleteSession();
                });
            }
        }

        private void DeleteSession()
        {
            // get confirmation
            var result = LtMessageBox.Show(LtString.Format("DeleteSessionWarning_LT", SessionName),
                MessageBoxButtons.YesNo);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                File.Delete(SessionFilePath);
                Parent.Reload();
            }
        }

        public ThreatPreviousSession(string path, ThreatPreviousSessionsVM parent)
        {
            SessionFilePath = path;
            int count;
            SessionName = MakeName(path, out count);
            if (count >= 0)
            {
                // A negative parsed count leaves SessionItems null.
                SessionItems = (LtString)Alvovio.Diag.Framework.LtString.Format("ThreatItemsCount_LT", count);
            }
            Parent = parent;
        }

        string MakeName(string path, out int count)
        {
            // If the creation time cannot be read, the date stays MinValue and the name shows that
            // date.
            SessionDate = DateTime.MinValue;
            try
            {
                SessionDate = new FileInfo(path).CreationTime;
            }
            catch { }
            path = Path.GetFileNameWithoutExtension(path).ToLowerInvariant();

            count = 0;
            // The count is the text after the last 'r' in the lowercased name; "scan_r15" gives
            // 15, while "report" gives an empty suffix that fails to parse and becomes 0.
            int i = path.LastIndexOf('r');
            // i > 0 skips a name with no 'r' or with 'r' only at index 0, leaving count 0.
            if ((i > 0) && (!Int32.TryParse(path.Substring(i + 1), out count)))
            {
                count = 0;
            }

            ItemCount = count;

            return SessionDate.ToLongDateString() + "  " + SessionDate.ToShortTimeString();
        }
    }
}
