namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The threat analysis page of the scan options window (ScanOptions2, ThreatScan mode).
    /// </summary>
    public partial class ThreatAnalysisScanOptions : UserControl
    {
        internal ScanOptions2 Host { get; set; }

        internal ThreatAnalysisScanOptionsVM ViewModel
        {
            get { return this.DataContext as ThreatAnalysisScanOptionsVM; }
        }

        public ThreatAnalysisScanOptions(ScanOptions2 host)
        {
            InitializeComponent();
            Host = host;
            new ThreatAnalysisScanOptionsVM(this);
        }

        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            if (Host != null)
                Host.OnCancel();
        }

        private void CancelRepDbTest_Clicked(object sender, RoutedEventArgs e)
        {
            ViewModel.OnClickCancelRepDbTest();
        }

        private void HelpMeChoose_Clicked(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OnClickHelpMeChoose();
        }

        private void WhyOptsDisbld_Clicked(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OnClickWhyOptsDisbld();
        }

        private void CustomFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.OnPropertyChanged("RemovableCustomItemsSelected");
        }

        private void CustomFiles_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel.OnCustomItemDoubleClicked(CustomFiles.SelectedItem);
        }

        private void Users_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.OnPropertyChanged("EnableRemoveUsers");
        }
    }
}
