/*
 * Code-behind for the main view; its Exit button calls Exit on the SMRUiMainViewModel in
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class SMRUiMain : UserControl
    {
        public SMRUiMain()
        {
            this.InitializeComponent();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SMRUiMainViewModel).Exit();
        }
    }
}
