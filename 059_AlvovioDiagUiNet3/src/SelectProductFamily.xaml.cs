using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class SelectProductFamily : UserControl
    {
        public SelectProductFamily()
        {
            InitializeComponent();
        }
    }
}
