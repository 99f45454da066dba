using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// View of the home page of an opened report (HomeReadOnlyPage, its DataContext).
    /// </summary>
    public partial class HomeReadOnlyUi : UserControl
    {
        public HomeReadOnlyUi()
        {
            InitializeComponent();
        }
    }
}
