/*
 * Code-behind for a wizard page inside a ScanOptions2 window: the constructor keeps the host and
 * builds the page view model with a reference back. The button handlers forward to the host's view
 * model: advanced debug options, Next, back, cancel, and a custom files dialog.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Ui;
using Alvovio.Help.Database;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for SelectDataPage.xaml
    /// </summary>
    public partial class SelectDataPage : UserControl
    {
        internal ScanOptions2 Host { get; set; }
        internal SelectDataPageViewModel ViewModel { get { return DataContext as SelectDataPageViewModel; } }

        public SelectDataPage(ScanOptions2 host)
        {
            InitializeComponent();
            Host = host;
            this.DataContext = new SelectDataPageViewModel(this);
        }

        void AdvancedDebug_Click(object sender, RoutedEventArgs e)
        {
            Host.ViewModel.ShowAdvancedDebugUi();
            // Refreshes the page after the dialog, which may have added or removed working debug
            // settings.
            this.ViewModel.UpdateDebugOptions();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
            {
                Host.OnCancel();
            }
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Debug settings are committed before moving on, so they are in place for later pages
            // and the scan.
            if (Host != null && ViewModel.EnableDebug)
            {
                Host.ViewModel.EnableDebug();
            }

            if (Host != null && Host.ViewModel != null)
            {
                Host.ViewModel.NextPage();
            }
        }

        void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Host != null && Host.ViewModel != null)
            {
                Host.ViewModel.PreviousPage();
            }
        }

        void TextBlock_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            AddCustomFilesVM customFileScripts = new AddCustomFilesVM();
            customFileScripts.ShowDialog();
        }
    }
}
