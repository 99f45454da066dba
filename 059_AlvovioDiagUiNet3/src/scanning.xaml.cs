/*
 * Code-behind for the scanning window. Its button cancels through ScanningViewModel without
 * asking. While ScanFinished is false, closing asks the user to confirm cancelling, and the close
 * is vetoed unless the view model marks the scan finished meanwhile.
 */
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class Scanning
    {
        public bool ScanFinished { get; set; }    
        public Scanning()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as ScanningViewModel).CancelScan();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!ScanFinished)
            {
                (DataContext as ScanningViewModel).CancelScan(true);
                e.Cancel = !ScanFinished;
            }
        }
    }
}
