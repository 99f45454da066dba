using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The licence details of one product in a window of its own (LicenseDetailsDlgVM).
    /// </summary>
    public partial class LicenseDetailsDlg : Window
    {
        public LicenseDetailsDlg()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Shows a product's licence details (LicenseDetailsPanel) as a dialog, from the home page's
    /// installed products and the licence status grid.
    /// </summary>
    public class LicenseDetailsDlgVM : WindowViewModel<LicenseDetailsDlg>
    {
        public LicenseDetailsDlgVM(string productShortName)
        {
            View.Panel.Content = new LicenseDetailsPanelVM(productShortName).View;
        }
    }
}
