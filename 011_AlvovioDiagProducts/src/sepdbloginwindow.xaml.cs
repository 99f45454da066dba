/*
 * Asks for database login details for additional queries in a standalone window that is its own
 * data context. Collect sets SEPMDB.RunAdditionalDbQueries to true, stores the password, user name
 * and trusted-connection choice under SEPMDB keys, and closes the window. Cancel closes it without
 * storing anything.
 */
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for sepdbloginwindow.xaml
    /// </summary>
    public partial class SEPDBLOGINWINDOW : Window
    {
        public SEPDBLOGINWINDOW()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        bool TrustedConnection;
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The fields are reset and re-enabled and the flag is cleared first, so only a
            // definite checked state disables them.
            txtPassword.Clear();
            txtUserName.Clear();
            txtPassword.IsEnabled = true;
            txtUserName.IsEnabled = true;
            TrustedConnection = false;
            // A null IsChecked counts as unchecked, which leaves both fields enabled and
            // TrustedConnection false.
            if (chkTrustedConnection.IsChecked.HasValue)
            {
                if(chkTrustedConnection.IsChecked.Value)
                {
                    txtPassword.IsEnabled = false;
                    txtUserName.IsEnabled = false;
                    TrustedConnection = true;
                }
            }
        }

        private void SEPDBPWD_CollectButtonClicked(object sender, RoutedEventArgs e)
        {
            App.Current.VarList.Add("SEPMDB.RunAdditionalDbQueries", true);
            App.Current.VarList.Add("SEPMDB.DBPassword", new SdSecureString(txtPassword.SecurePassword, false));
            App.Current.VarList.Add("SEPMDB.DBUser", txtUserName.Text);
            App.Current.VarList.Add("SEPMDB.TrustedCrendentials", TrustedConnection);
            Close();
        }

        private void SEPDBPWD_CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
