/*
 * Code-behind for a dialog window that only loads its markup; its OK button closes the window with
 * a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for AdvDebug.xaml
    /// </summary>

    public partial class AdvDebug : Window
    {
        public AdvDebug()
        {
            InitializeComponent();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
