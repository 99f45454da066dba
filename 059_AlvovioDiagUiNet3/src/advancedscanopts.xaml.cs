/*
 * Code-behind for a scan-options page driven by a ScanOptions2 host. The constructor stores the
 * host, then binds a new AdvancedScanOptsViewModel built on this page. Cancel hands off to the
 * host's OnCancel, Continue asks the host's view model for the next page, and scroll-viewer
 * resizes pass the new width to this page's view model.
 */
namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for AdvancedScanOpts.xaml
    /// </summary>
    public partial class AdvancedScanOpts
    {
        internal ScanOptions2 Host
        {
            get; set;
        }

        internal AdvancedScanOptsViewModel ViewModel
        {
            get
            {
                return this.DataContext as AdvancedScanOptsViewModel;
            }
        }

        public AdvancedScanOpts(ScanOptions2 host)
        {
            InitializeComponent();
            Host = host;

            this.DataContext = new AdvancedScanOptsViewModel(this);
        }

        private void Cancel_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Host != null)
            {
                Host.OnCancel();
            }
        }

        private void Continue_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no host, or a host without a view model yet, the click does nothing.
            if (Host != null && Host.ViewModel != null)
            {
                Host.ViewModel.NextPage();
            }
        }

        private void ScrollViewer_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            this.ViewModel.UpdateUiExtWidths(e.NewSize.Width);
        }
    }
}
