using System;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public class BulletMessageBoxVM
    {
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
