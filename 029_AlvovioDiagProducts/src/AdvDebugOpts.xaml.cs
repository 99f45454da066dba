using System.Windows.Controls;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for AdvDebugOpts.xaml
    /// </summary>
    public partial class AdvDebugOpts : UserControl
    {
        public AdvDebugOpts()
        {
            // Builds the controls declared in the markup; must run before the view is used.
            InitializeComponent();
        }
    }
}
