/*
 * Code-behind for the extended scan status control. It creates a ScanStatusExVM over itself as
 * DataContext and forwards Update calls and sub-section clicks to it.
 */
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
   public partial class ScanStatusEx : UserControl
   {
      private ScanStatusExVM ViewModel
      {
         get { return DataContext as ScanStatusExVM; }
      }

      public ScanStatusEx()
      {
         InitializeComponent();
         DataContext = new ScanStatusExVM(this);
      }

      private void ReportClick_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         // The clicked TextBlock's Tag is expected to hold the ScanSubSection it displays.
         ViewModel.SubSectionClicked((sender as TextBlock).Tag as ScanSubSection);
      }

      public void Update(System.Windows.Window window = null)
      {
         ViewModel.Update(window);
      }
   }
}
