/*
 * Shows the product selection panel. When an application UI exists, the constructor creates a
 * ProductsViewModel as DataContext and publishes it on AppUi3 as ProductsViewUi, where report tabs
 * read the checked products. Checkbox clicks, and mouse-downs on the select-all and see-other
 * labels, are passed to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class Products : UserControl
    {
        ProductsViewModel ViewModel
        {
            get
            {
                return DataContext as ProductsViewModel;
            }
        }
        public Products()
        {
            InitializeComponent();
            if (AppUi.Current != null)
            {
                // DataContext must be set first because the ViewModel property reads it back when
                // the view model is published.
                DataContext = new ProductsViewModel(this);
                (AppUi.Current as AppUi3).ProductsViewUi = this.ViewModel;
            }
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SendUpdate();
        }
        private void InstalledProductsSelectAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ToggleSelectInstalledProductsClicked();
        }

        private void OtherProductsSelectAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.ToggleSelectOtherProductsClicked();
        }

        private void SeeOtherProducts_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.SeeOtherProductsClicked();
        }

    }
}
