/*
 * Hosts the scan options wizard window. The constructor binds a ScanOptions2ViewModel for the
 * chosen mode and makes this window the product selector's host. Closing is refused while the
 * window is disabled and otherwise handed to the view model's OnClosing.
 */
using System.ComponentModel;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class ScanOptions2
    {
        public enum Mode
        {
            HealthCheck,
            Preinstall,
            DataCollection,
            CustomFilesOnly,
            ThreatScan
        }

        public ScanOptions2(Mode mode)
            : base()
        {
            InitializeComponent();

            this.DataContext = new ScanOptions2ViewModel(this, mode);
            this.SelectProduct.Host = this;
        }

        internal ScanOptions2ViewModel ViewModel { get { return DataContext as ScanOptions2ViewModel; } }

        internal void OnCancel()
        {
            this.Close();
        }

        /// <summary>
        /// Further checks if window is allowed to close.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A disabled window cancels every close attempt, including the Close call made by
            // OnCancel.
            if(!this.IsEnabled)
            {
                e.Cancel = true;
                return;
            }
            if (ViewModel != null)
                ViewModel.OnClosing(sender, e);
        }
    }
}
