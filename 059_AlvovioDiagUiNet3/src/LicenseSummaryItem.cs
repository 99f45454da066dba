/*
 * Holds one two-line summary entry: each line has localizable text and its own brush, and both
 * brushes start as black until a caller sets them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class LicenseSummaryItem
    {
        public Brush TopBrush { get; set; }
        public Brush BottomBrush { get; set; }

        public LtString TopText { get; set; }
        public LtString BottomText { get; set; }

        public LicenseSummaryItem()
        {
            TopBrush = Brushes.Black;
            BottomBrush = Brushes.Black;
        }
    }
}
