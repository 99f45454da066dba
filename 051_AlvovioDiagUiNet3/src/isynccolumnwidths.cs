/*
 * Pairs controls through SyncWith so one can hand column widths to another.
 */
using System.Windows.Controls;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    public interface ISyncColumnWidths
    {
        bool SyncColumnWidths(double[] column_widths);
        ISyncColumnWidths SyncWith { get; set; }
    }
}
