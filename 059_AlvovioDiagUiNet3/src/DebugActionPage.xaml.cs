using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Page of the scan-options window that lists the debug actions needing a service restart and
    /// runs them (enabling before the wait page, restoring after it).
    /// </summary>
    public partial class DebugActionPage : UserControl
    {
        internal ScanOptions2 Host { get; set; }

        internal DebugActionPageViewModel ViewModel
        {
            get { return DataContext as DebugActionPageViewModel; }
        }

        public DebugActionPage(ScanOptions2 host, bool bEnablingDebug)
        {
            InitializeComponent();
            Host = host;
            DataContext = new DebugActionPageViewModel(this, bEnablingDebug);
        }

        /// <summary>Shows the progress panel and runs the actions; the view model moves on when they end.</summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RestartProgressPanel.Visibility = Visibility.Visible;
            RestartWarningPanel.Visibility = Visibility.Hidden;
            ViewModel.ExecuteDebugActions();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
            {
                Host.ViewModel.IsScanCanceled = true;
                Host.OnCancel();
            }
        }

        /// <summary>Cancel while the actions run: the worker stops after the running action.</summary>
        private void CancelButton1_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CancelDebugActions();
        }
    }
}
