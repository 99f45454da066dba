/*
 * Code-behind for the credentials form. Each text, password and combo-box event is forwarded to
 * the UiModel of the DataContext, which tracks field values, focus and whether the connection test
 * must be rerun. View is null when the DataContext is not an IUserOfDatabaseCredentials, so these
 * handlers expect that context to be set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class DatabaseCredentials
    {
        IUserOfDatabaseCredentials View
        {
            get { return DataContext as IUserOfDatabaseCredentials; }
        }

        public DatabaseCredentials()
        {
            InitializeComponent();
        }

        #region Events

        private void TextBox_Changed(object sender, TextChangedEventArgs e)
        {
            View.UiModel.TextUpdated();
        }

        // Only called once per PasswordBox, unlike TextBox_Initialized which is called on ItemsControl rebuild.
        private void PasswordBox_Initialized(object sender, System.EventArgs e)
        {
            // A password box gets both its stored password and the same focus check that text
            // boxes get.
            View.UiModel.PasswordBoxInitialized(sender as PasswordBox);
            View.UiModel.TextBoxInitialized(sender as Control);
        }

        private void PasswordBox_Changed(object sender, RoutedEventArgs e)
        {
            View.UiModel.PasswordBoxChanged(sender as PasswordBox);
        }

        // Uses the Tag property to save focus, append a button, etc.
        private void TextBox_Initialized(object sender, System.EventArgs e)
        {
            View.UiModel.TextBoxInitialized(sender as Control);
        }
        #endregion

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            View.UiModel.TextUpdated();
        }

    }
}
