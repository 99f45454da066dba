/*
 * Code-behind for the history view. Restore and Exit forward to the SMRUiHistoryViewModel held in
 * DataContext, calling Open to load the selected session and Close to return home.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class SMRUiHistory : UserControl
    {
        public SMRUiHistory()
        {
            this.InitializeComponent();
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SMRUiHistoryViewModel).Open();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SMRUiHistoryViewModel).Close();
        }
    }
}
