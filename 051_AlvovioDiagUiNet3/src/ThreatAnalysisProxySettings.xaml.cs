using System;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Smr;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Edits the threat scan's proxy (ThreatScanSettings.Current.Proxy), which the reputation
    /// queries use; ShowDialog gives true when the settings were saved.
    /// </summary>
    public partial class ThreatAnalysisProxySettings : Window
    {
        public ThreatAnalysisProxySettings()
        {
            InitializeComponent();
            Title = LtStringEx.Translate("ProxySettings_LT");
            AddressLabel.Text = LtStringEx.Translate("Address_LT");
            PortLabel.Text = LtStringEx.Translate("Port_LT");
            UserNameLabel.Text = LtStringEx.Translate("ProxyUserName_LT");
            PasswordLabel.Text = LtStringEx.Translate("ProxyPassword_LT");
            OkButton.Content = LtStringEx.Translate("Ok_LT");
            CancelButton.Content = LtStringEx.Translate("Cancel_LT");

            SmrProxySettings proxy = ThreatScanSettings.Current.Proxy;
            ProxyType.ItemsSource = Enum.GetValues(typeof(SmrProxySettings.ProxyType));
            ProxyType.SelectedItem = proxy.Type;
            Address.Text = proxy.Address;
            Port.Text = proxy.Port.ToString();
            UserName.Text = proxy.UserName;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            int port;
            SmrProxySettings proxy = ThreatScanSettings.Current.Proxy;
            proxy.Type = (SmrProxySettings.ProxyType)ProxyType.SelectedItem;
            proxy.Address = Address.Text;
            if (int.TryParse(Port.Text, out port))
                proxy.Port = port;
            proxy.UserName = UserName.Text;
            if (Password.SecurePassword.Length > 0)
                proxy.Password = new SdSecureString(Password.SecurePassword, false);
            proxy.UseAuthentication = !string.IsNullOrEmpty(proxy.UserName);
            DialogResult = true;
        }
    }
}
