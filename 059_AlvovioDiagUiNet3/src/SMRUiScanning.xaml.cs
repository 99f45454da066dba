/*
 * Code-behind for the scanning window: the button tells the bound scanning view model that the
 * scan was cancelled, then closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for SMRUiScanning.xaml
    /// </summary>
    public partial class SMRUiScanning : Window
    {
        public SMRUiScanning()
        {
            InitializeComponent();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SMRUiScanningViewModel).CancelButtonClicked();
            Close();
        }
    }
}
