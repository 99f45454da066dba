/*
 * Code-behind that passes mouse clicks on the license grid to its view model. The product name is
 * read from the clicked element's Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Alvovio.Help;
using Alvovio.Help.Reporting;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3 {
   public partial class Ui2ProductLicenseStatusGrid : UserControl {
      public Ui2ProductLicenseStatusGrid() {
         this.InitializeComponent();
      }

      internal Ui2ProductLicenseStatusGridVM ViewModel{
         // This is null when DataContext is not a Ui2ProductLicenseStatusGridVM.
         get { return DataContext as Ui2ProductLicenseStatusGridVM; }
      }

      void Product_Click(object sender, MouseButtonEventArgs e) {
         // The Tag is read with an as-cast, so a Tag that is not a string gives null here.
         string product = (sender as FrameworkElement).Tag as string;
         ViewModel.ShowLicenseDetails(product);
      }

      void Activating_Click(object sender, MouseButtonEventArgs e) {
         // The license is null when the element's DataContext is not a HomePageEmptyLicense;
         // BrowseActivating then uses the default "activate" link.
         HomePageEmptyLicense license = (sender as FrameworkElement).DataContext as HomePageEmptyLicense;

         string product = (sender as FrameworkElement).Tag.ToString();
         ViewModel.BrowseActivating(product, license);
      }

      void PurchasingOptions_Click(object sender, MouseButtonEventArgs e) {
         string product = (sender as FrameworkElement).Tag.ToString();
         ViewModel.BrowseBuy(product);
      }

      /// <summary>
      /// The view model ignores the request while a refresh is already under way.
      /// </summary>
      void Refresh_Click(object sender, MouseButtonEventArgs e) {
         ViewModel.RefreshLicenses();
      }
   }
}
