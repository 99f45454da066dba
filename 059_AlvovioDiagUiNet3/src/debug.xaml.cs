using System.Windows.Controls;

/// <summary>
/// Interaction logic for Debug.xaml
/// </summary>
namespace Alvovio.Diag.Ui.Net3
{
    public partial class Debug : UserControl
    {
        /// <summary>
        /// Creates the view whose logic lives in DebugViewModel.
        /// </summary>
        public Debug()
        {
            InitializeComponent();
        }
    }
}
