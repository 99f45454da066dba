/*
 * Code-behind for the scan status control. It creates its own ScanStatusViewModel as DataContext
 * and forwards Update calls and report-link clicks to it.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{
   public partial class ScanStatus : UserControl
   {
      private ScanStatusViewModel ViewModel
      {
         get { return DataContext as ScanStatusViewModel; }
      }

      public ScanStatus()
      {
         InitializeComponent();
         DataContext = new ScanStatusViewModel(this);
      }

      private void ReportClick_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         // The clicked TextBlock's Tag must hold the ScanStatusError it shows, because the
         // explicit cast throws for any other type.
         ViewModel.DisplayScanReport((ScanStatusError)(sender as TextBlock).Tag);
      }

      public void Update(System.Windows.Window window = null)
      {
         ViewModel.Update(window);
      }
   }
}
