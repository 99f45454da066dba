/*
 * Code-behind for the LP settings panel. Each button click and the list's selection change is
 * passed to the LPASettingsViewModel in DataContext, which does the work. The handlers assume
 * DataContext holds that type; any other value makes the cast give null and the call throw.
 */
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class LPASettings : UserControl
    {
        public LPASettings()
        {
            InitializeComponent();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LPASettingsViewModel).AddFile();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LPASettingsViewModel).AddDirectory();
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LPASettingsViewModel).OnClickedOk();
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LPASettingsViewModel).OnClickedCancel();
        }

        private void Button_Click_Remove(object sender, RoutedEventArgs e)
        {
            (this.DataContext as LPASettingsViewModel).RemoveSelected();
        }

        private void AdditionalListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as LPASettingsViewModel).AdditionalListBox_SelectionChanged();
        }
    }
}
