/*
 * Sends a WPF button click to the wizard button stored in the button's Tag. Tags that are not
 * wizard buttons are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class WizUi : UserControl
    {
        public WizUi()
        {
            InitializeComponent ();
        }

        private void Button_Click ( object sender, RoutedEventArgs e )
        {
            Button button = sender as Button;
            WizButton wizButton = button.Tag as WizButton;
            if (  wizButton != null )
            {
                wizButton.ButtonClick ();
            }
        }
    }
}
