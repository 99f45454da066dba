using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Style selector that alternates between a default and an alternate style
    /// for each item it is asked to style.
    /// </summary>
    public class AlternateRowStyleSelector : StyleSelector
    {
        private bool isAlternate;

        public Style DefaultStyle { get; set; }

        public Style AlternateStyle { get; set; }

        /// <summary>
        /// The choice flips on every call, so it follows call order rather than the item's
        /// position, and re-styling a row can change its style.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            Style style = isAlternate ? AlternateStyle : DefaultStyle;
            isAlternate = !isAlternate;
            return style;
        }
    }
}
