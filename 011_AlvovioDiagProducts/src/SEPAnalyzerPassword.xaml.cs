/*
 * Collects database credentials for the analyzer and starts the analysis with them. The collect
 * button stores the password, user name and trusted-connection choice in the application's
 * variable list under SEPAnalyzer keys, then asks the host window's view model to start the
 * analysis; cancel is delegated to the host. The checkbox handler disables both fields while the
 * view model's TrustedConnection is set.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Interaction logic for SEPAnalyzerPassword.xaml
	/// </summary>
	public partial class SEPAnalyzerPassword 
    {
        internal SEPAnalyzerMain Host { get; set; }

        internal SEPAnalyzerPasswordVM ViewModel
        {
            get { return this.DataContext as SEPAnalyzerPasswordVM; }
        }

        public SEPAnalyzerPassword()
		{
			this.InitializeComponent();
            // The ViewModel property casts this DataContext, so replacing it with another type
            // would make ViewModel return null.
            this.DataContext = new SEPAnalyzerPasswordVM(this);
		}

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
            {
                Host.OnCancel();
            }
        }

        private void CollectButton_Click(object sender, RoutedEventArgs e)
        {
            App.Current.VarList.Add("SEPAnalyzer.Password", new SdSecureString(txtPassword.SecurePassword, false));
            App.Current.VarList.Add("SEPAnalyzer.DBUser", txtUserName.Text);
            App.Current.VarList.Add("SEPAnalyzer.TrustedCrendentials", ViewModel.TrustedConnection);
            // Without a host the values are still recorded, but no analysis starts.
            if (Host != null && Host.ViewModel != null)
            {
                Host.ViewModel.StartSEPAnalysis();
            }
        }


        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Both fields are cleared whichever way the checkbox changes, so any text typed
            // earlier is discarded.
            txtPassword.Clear();
            txtUserName.Clear();
            if (ViewModel.TrustedConnection)
            {
                txtPassword.IsEnabled = false;
                txtUserName.IsEnabled = false;
            }
            else
            {
                txtPassword.IsEnabled = true;
                txtUserName.IsEnabled = true;
            }
        }
    }

    public class SEPAnalyzerPasswordVM : UserControlViewModel<SEPAnalyzerPassword>
    {
        public SEPAnalyzerPasswordVM()
        {
            Init();
        }

        public SEPAnalyzerPasswordVM(SEPAnalyzerPassword page) : base(page)
        {
            Init();
        }

        public bool TrustedConnection { get; set; }


        void Init()
        {
            // A new view model starts with TrustedConnection false, whichever constructor is used.
            TrustedConnection = false;
        }
    }
}
