using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A button of BulletMessageBox and FileListDialog: its text id and the command that closes
    /// the dialog with the button's number (1 for the first).
    /// </summary>
    [Localize]
    public class DialogButton
    {
        public LtString Text { get; set; }
        public ICommand ClickCmd { get; set; }

        internal static DialogButton[] Create(string[] buttons, System.Action<int> clicked)
        {
            var list = new DialogButton[buttons.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                int result = i + 1;
                list[i] = new DialogButton { Text = buttons[i], ClickCmd = new RelayCommand(_ => clicked(result)) };
            }
            return list;
        }
    }
}
