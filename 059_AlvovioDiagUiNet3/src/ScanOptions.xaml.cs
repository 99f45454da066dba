using System;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class ScanOptions
    {
        /// <summary>
        /// Lets Window_Closed tell a close through Continue apart from one through the title bar
        /// button.
        /// </summary>
        private bool _WasClosedByContinue = false;

        /// <summary>
        /// The viewmodel for the user interface
        /// </summary>
        private ScanOptionsViewModel ViewModel { get { return DataContext as ScanOptionsViewModel; } }

        /// <summary>
        /// Initialize this page
        /// </summary>
        public ScanOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the user clicking on the continue button
        /// </summary>
        /// <param name="sender">The continue button</param>
        /// <param name="e">The event arguments</param>
        private void Continue_Clicked(object sender, RoutedEventArgs e)
        {
            ViewModel.ContinueButClicked();
            // Must be set before DialogResult, because setting it closes the dialog and Closed runs
            // then and would otherwise cancel.
            _WasClosedByContinue = true;
            // Set before Close so the caller reads true.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Make sure we clean up things if the interface is closed.
        /// </summary>
        /// <param name="sender">The window</param>
        /// <param name="e">The event arguments</param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // If the window is closed while it is visible, it is because the x button at the top was pressed.
            if (_WasClosedByContinue == false)
            {
                ViewModel.CancelClicked();
            }
        }
    }
}
