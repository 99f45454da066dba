/*
 * Main window of the scan UI. Closing is intercepted while the current view is not closable.
 */
using System.Windows;
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net3
{
	public partial class SMRUi : Window
	{
		public SMRUi()
		{
			this.InitializeComponent();
		}

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if ((this.DataContext as SMRUiViewModel).IsWindowClosable == false)
            {
                // Instead of closing, the window runs the CloseCurrentView delegate set by
                // DisplayPanel, which for most views returns to the previous view.
                e.Cancel = true;
                (this.DataContext as SMRUiViewModel).CloseCurrentView();
            }
        }
    }
}
