using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A message with a bulleted list under it, a closing text and buttons; Result is the number
    /// of the button clicked (1 for the first), 0 when the window was closed.
    /// </summary>
    [Localize]
    public class BulletMessageBoxVM : WindowViewModel<BulletMessageBox>
    {
        public BulletMessageBoxVM(string message, IEnumerable<string> bullets, string bottom, string[] buttons)
        {
            TitleStr = UiNames.ThisApp;
            MessageStr = message;
            Bullets = bullets.Select(b => (LtString)b).ToList();
            BottomStr = bottom;
            Buttons = DialogButton.Create(buttons, result => { Result = result; CloseWindow(); });
            UpdateIsoText();
        }

        public LtString TitleStr { get; private set; }
        public LtString MessageStr { get; private set; }
        [Localize]
        public List<LtString> Bullets { get; private set; }
        public LtString BottomStr { get; private set; }
        [Localize]
        public DialogButton[] Buttons { get; private set; }

        public int Result { get; private set; }

        /// <summary>
        /// Shows pos of range on the bar; a position of UInt64.MaxValue is unknown and makes the bar
        /// indeterminate. Callable from any thread: the bar is set on its own.
        /// </summary>
        public static void UpdateProgressBar(ulong pos, ulong range, ProgressBar bar)
        {
            if (!bar.Dispatcher.CheckAccess())
            {
                bar.Dispatcher.BeginInvoke(new Action(() => UpdateProgressBar(pos, range, bar)));
                return;
            }
            bar.IsIndeterminate = pos == UInt64.MaxValue;
            if (!bar.IsIndeterminate)
            {
                bar.Maximum = range;
                bar.Value = pos;
            }
        }
    }
}
