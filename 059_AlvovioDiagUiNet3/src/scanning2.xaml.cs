/*
 * Code-behind for the Scanning2 control, whose Host is the ScanOptions2 that Scanning2ViewModel
 * reports to when the scan stops. The button cancels without asking. Window_Closing, while the
 * scan is unfinished, asks to confirm and vetoes the close unless the view model marks the scan
 * finished.
 */
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for Scanning2.xaml
    /// </summary>
    public partial class Scanning2 
    {
        public bool ScanFinished { get; set; }
        public ScanOptions2 Host { get; set; }

        public Scanning2()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as Scanning2ViewModel).CancelScan();
        }

        public void  Window_Closing(object sender, CancelEventArgs e)
        {
            if(!ScanFinished)
            {
                (DataContext as Scanning2ViewModel).CancelScan(true);
                e.Cancel = !ScanFinished;
            }
        }
    }
}
