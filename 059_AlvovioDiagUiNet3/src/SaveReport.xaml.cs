/*
 * Code-behind for the report save panel. After loading its markup it creates a SaveReportViewModel
 * for itself, and each button handler forwards to the SaveReportViewModel held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for SaveReport.xaml
    /// </summary>

    public partial class SaveReport : UserControl
    {
        public SaveReport()
        {
            InitializeComponent();
            // The new view model is not stored here, so the click handlers depend on DataContext
            // being a SaveReportViewModel once construction ends.
            new SaveReportViewModel(this);
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SaveReportViewModel).ButtonSaveClicked();
        }

        private void ButtonUpload_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SaveReportViewModel).ButtonUploadClicked();
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SaveReportViewModel).ButtonBrowseClicked();
        }

        private void ButtonOpenFileLocation_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SaveReportViewModel).ButtonOpenFileLocationClicked();
        }
    }
}
