using System.Windows.Controls;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for DLPAdvScanOpts.xaml
    /// </summary>
    public partial class DLPAdvScanOpts : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first; txtPassword exists only after it has built the XAML
        /// tree.
        /// </summary>
        public DLPAdvScanOpts()
        {
            InitializeComponent();
        }
    }
}
