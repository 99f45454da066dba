using System.Collections.Generic;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Asks before the wizard runs debug actions that need confirmation (services restart): it
    /// lists the actions; ShowDialog is true when the user starts the changes.
    /// </summary>
    [Localize]
    internal class DebugActionDlgVM : WindowViewModel<DebugActionDlg>
    {
        public LtString WindowTitle { get; set; }
        public LtString HeadingText { get; set; }
        public LtString RestartMessageText { get; set; }
        public LtString OkLabel { get; set; }
        public LtString CancelLabel { get; set; }

        [Localize]
        public List<LtString> DebugItemList { get; set; }

        internal DebugActionDlgVM(List<IDebugActionItem> actions, bool isEnabling)
        {
            WindowTitle = UiNames.ThisApp;
            HeadingText = "Warning_LT";
            RestartMessageText = isEnabling ? "DbgSvcEnableRestart_LT" : "DbgSvcDisableRestart_LT";
            OkLabel = "StartChanges_LT";
            CancelLabel = "Cancel_LT";
            DebugItemList = new List<LtString>();
            foreach (var action in actions)
                DebugItemList.Add(new LtString(action.Name));
            UpdateIsoText();
        }

        public ICommand OkCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    View.DialogResult = true;
                    Close(this);
                });
            }
        }
    }
}
