using System.Windows;
using System.Windows.Media;

namespace Alvovio.Diag
{
    /// <summary>
    /// The colours windows name as x:Static: an error text and the window background.
    /// </summary>
    public static class MyTheme
    {
        public static readonly Brush RedFG = Brushes.Red;
        public static readonly Brush WindowBG = SystemColors.WindowBrush;
    }
}
