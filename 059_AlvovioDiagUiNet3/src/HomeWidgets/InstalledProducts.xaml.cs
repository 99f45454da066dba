/*
 * Code-behind for the installed-products widget, which sets a new InstalledProductsVM built with
 * itself as its data context; Refresh asks that view model to reload licenses.
 */
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
    /// <summary>
    /// Interaction logic for InstalledProducts.xaml
    /// </summary>
    public partial class InstalledProducts
    {
        public InstalledProducts()
        {
            this.InitializeComponent();
            this.DataContext = new InstalledProductsVM(this);
        }

        private InstalledProductsVM ViewModel
        {
            get
            {
                // Returns null if the DataContext has been replaced with something other than an
                // InstalledProductsVM.
                return this.DataContext as InstalledProductsVM;
            }
        }

        public void Refresh()
        {
            this.ViewModel.RefreshLicenses();
        }
    }
}
