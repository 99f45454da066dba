/*
 * Builds the menu button bar and hands its actions to a view model. When an application UI exists,
 * the constructor creates a MenuButtonsViewModel for this control, stores it on AppUi3 as
 * MenuButtons, and uses the same object as DataContext. The click handlers pass button tags and
 * history back/forward presses to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class MenuButtons : UserControl
    {
        MenuButtonsViewModel ViewModel
        {
            get
            {
                return DataContext as MenuButtonsViewModel;
            }
        }

        public MenuButtons()
        {
            InitializeComponent();
            if (AppUi.Current != null)
            {
                (AppUi.Current as AppUi3).MenuButtons = new MenuButtonsViewModel(this);
                DataContext = (AppUi.Current as AppUi3).MenuButtons;
            }

        }

        private void IconToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // The ToggleButton's Tag string tells the view model which button was pressed, so
                // each button in the markup needs a non-null Tag.
                ViewModel.OnButtonClick(((ToggleButton)sender).Tag.ToString(), false);
            }
        }
        private void HistoryBackClick(object sender, RoutedEventArgs e)
        {
            ViewModel.HistoryBackClicked();
        }
        private void HistoryForwardClick(object sender, RoutedEventArgs e)
        {
            ViewModel.HistoryForwardClicked();
        }
        
    }
}
