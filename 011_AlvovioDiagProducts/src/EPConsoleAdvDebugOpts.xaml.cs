using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The view of EPConsoleAdvDebugOptsVM, which creates it and sets itself as its DataContext.
    /// </summary>
    public partial class EPConsoleAdvDebugOpts : UserControl
    {
        public EPConsoleAdvDebugOpts()
        {
            InitializeComponent();
        }
    }
}
