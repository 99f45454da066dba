using System;
using System.Collections.Generic;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Edits a copy of the scan's proxy settings (SetSMRSettings) and writes it back only on OK
    /// (OkButton); a password left empty keeps the one already held.
    /// </summary>
    [Localize]
    public class SMRUiProxyViewModel : UserControlViewModel<SMRUiProxy>
    {
        public IEnumerable<SmrProxySettings.ProxyType> ProxyTypes
        {
            get { return (SmrProxySettings.ProxyType[])Enum.GetValues(typeof(SmrProxySettings.ProxyType)); }
        }

        public SmrProxySettings.ProxyType Type { get; set; }
        public bool UseAutoconfigUrl { get; set; }
        public string AutoconfigUrl { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public bool UseAuthentication { get; set; }
        public string UserName { get; set; }

        public LtString ProxySettingsStr { get; set; }
        public LtString AddressStr { get; set; }
        public LtString PortStr { get; set; }
        public LtString UserNameStr { get; set; }
        public LtString PasswordStr { get; set; }

        public SMRUiProxyViewModel(SMRUiProxy sMRUiProxy)
            : base(sMRUiProxy)
        {
            ProxySettingsStr = "ProxySettings_LT";
            AddressStr = "Address_LT";
            PortStr = "Port_LT";
            UserNameStr = "ProxyUserName_LT";
            PasswordStr = "ProxyPassword_LT";
        }

        public void SetSMRSettings(SmrProxySettings proxy)
        {
            Type = proxy.Type;
            UseAutoconfigUrl = proxy.UseAutoconfigUrl;
            AutoconfigUrl = proxy.AutoconfigUrl;
            Address = proxy.Address;
            Port = proxy.Port;
            UseAuthentication = proxy.UseAuthentication;
            UserName = proxy.UserName;
            OnPropertyChanged(string.Empty);
        }

        public void OkButton(SmrProxySettings proxy)
        {
            proxy.Type = Type;
            proxy.UseAutoconfigUrl = UseAutoconfigUrl;
            proxy.AutoconfigUrl = AutoconfigUrl;
            proxy.Address = Address;
            proxy.Port = Port;
            proxy.UserName = UserName;
            if (View != null && View.PasswordBox.SecurePassword.Length > 0)
            {
                proxy.Password = new SdSecureString(View.PasswordBox.SecurePassword, false);
            }
            proxy.UseAuthentication = UseAuthentication;
        }
    }
}
