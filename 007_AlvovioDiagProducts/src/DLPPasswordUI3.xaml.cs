using System.Windows.Controls;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for DLPPasswordUI3.xaml
    /// </summary>
    public partial class DLPPasswordUi3 : UserControl
    {
        /// <summary>
        /// txtUser and txtPassword exist only after InitializeComponent has run.
        /// </summary>
        public DLPPasswordUi3()
        {
            InitializeComponent();
        }
    }
}
