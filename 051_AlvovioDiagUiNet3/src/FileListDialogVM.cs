using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A list of files, each with its text (a reason or error id), between a top and a bottom
    /// text, with the buttons SetButtons gives; Result is the number of the button clicked (1 for
    /// the first), 0 when the window was closed.
    /// </summary>
    [Localize]
    public class FileListDialogVM : WindowViewModel<FileListDialog>
    {
        [Localize]
        public class FileEntry
        {
            public string File { get; set; }
            [Localize]
            public LtString Text { get; set; }
        }

        public FileListDialogVM(List<KeyValuePair<string, string>> files)
        {
            TitleStr = UiNames.ThisApp;
            FileStr = "File_LT";
            Files = files.Select(f => new FileEntry { File = f.Key, Text = f.Value }).ToList();
            SetButtons(new string[] { "Ok_LT" });
        }

        public LtString TitleStr { get; private set; }
        public LtString FileStr { get; private set; }
        public LtString TopStr { get; set; }
        public LtString BottomStr { get; set; }
        [Localize]
        public List<FileEntry> Files { get; private set; }
        [Localize]
        public DialogButton[] Buttons { get; private set; }

        public int Result { get; private set; }

        public void SetButtons(params string[] buttons)
        {
            Buttons = DialogButton.Create(buttons, result => { Result = result; CloseWindow(); });
        }

        public new bool? ShowDialog()
        {
            UpdateIsoText();
            return base.ShowDialog();
        }
    }
}
