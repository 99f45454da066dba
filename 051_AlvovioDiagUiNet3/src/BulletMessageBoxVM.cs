using System;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class BulletMessageBoxVM
    {
        /// <summary>
        /// Shows pos of range on the bar from any thread: its value scaled to the bar's range, or
        /// indeterminate when pos is UInt64.MaxValue (unknown).
        /// </summary>
        public static void UpdateProgressBar(UInt64 pos, UInt64 range, ProgressBar bar)
        {
            if (bar == null)
                return;
            bar.Dispatcher.BeginInvoke(new Action(() =>
            {
                bar.IsIndeterminate = pos == UInt64.MaxValue;
                if (!bar.IsIndeterminate && range > 0)
                    bar.Value = bar.Minimum + (bar.Maximum - bar.Minimum) * Math.Min(pos, range) / range;
            }));
        }
    }
}
