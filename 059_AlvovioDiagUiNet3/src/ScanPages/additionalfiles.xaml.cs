/*
 * Code-behind that only loads the page's XAML; AdditionalFilesVM reacts to list selection by
 * subscribing to the ListView itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>
    /// Interaction logic for AdditionalFiles.xaml
    /// </summary>
    public partial class AdditionalFiles : UserControl
    {
        public AdditionalFiles()
        {
            InitializeComponent();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
