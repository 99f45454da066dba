using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The view of EPConsoleAdvScanOptsVM, which creates it and sets itself as its DataContext.
    /// </summary>
    public partial class EPConsoleAdvScanOpts : UserControl
    {
        public EPConsoleAdvScanOpts()
        {
            InitializeComponent();
        }
    }
}
