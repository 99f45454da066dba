using System.Windows.Controls;
using System.Windows.Markup;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for LoadPoint.xaml
    /// </summary>
    public partial class LoadPoint : UserControl
    {
        public LoadPoint()
        {
            // The view model is not created here.
            InitializeComponent();
        }
    }
}
