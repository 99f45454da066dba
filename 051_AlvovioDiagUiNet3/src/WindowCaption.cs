using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Alvovio.Diag
{
    /// <summary>
    /// The caption at the top of a window's content: the title of the window that holds it.
    /// </summary>
    public class WindowCaption : TextBlock
    {
        public WindowCaption()
        {
            FontWeight = FontWeights.Bold;
            Margin = new Thickness(8, 8, 8, 0);
            SetBinding(TextProperty, new Binding("Title") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1) });
        }
    }
}
