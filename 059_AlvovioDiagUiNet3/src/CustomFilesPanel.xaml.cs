/*
 * Code-behind that passes the panel's button clicks and list selection changes to the view model
 * held in DataContext, so all behaviour lives in CustomFilesPanelVM; a selection change only
 * raises a property-changed notice so that bindings re-read AreRemovableItemsSelected.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for CustomFilesPanel.xaml
    /// </summary>
    public partial class CustomFilesPanel : UserControl
    {
        internal CustomFilesPanelVM ViewModel
        {
            // The as-cast yields null when DataContext holds another type or is unset.
            get { return DataContext as CustomFilesPanelVM; }
        }

        public CustomFilesPanel()
        {
            InitializeComponent();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OnBrowse();
        }

        private void EnterPath_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OnEnterPath();
        }

        private void RemoveItems_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OnRemoveItems();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Raised through the view model so any binding on that property re-evaluates after the
            // selection moves.
            ViewModel.OnPropertyChanged("AreRemovableItemsSelected");
        }

     }
}
