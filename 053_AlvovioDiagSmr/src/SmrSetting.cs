using System;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Framework.WinApi;
using System.Security.Principal;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Smr
{

    // wraps an unsafe IntPtr token to make the lifetime easier to manage
    // this could be a struct except... XmlSerializer requires a no-argument constructor
    [Serializable()]
    public class SmrUserToken : IDisposable
    {
        public string Username { get; set; }
        public string SID { get; set; }
        /// <summary>
        /// The handle is not serialized, so a deserialized instance holds IntPtr.Zero and never
        /// closes anything.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IntPtr Token { get; set; }

        public SmrUserToken()
        {
            // init if de-serializing
            Token = IntPtr.Zero;
        }
        // construct from ScanAsUser dialog
        public SmrUserToken(string username, string sid, IntPtr token)
        {
            // This instance takes ownership of the handle and closes it on Dispose or
            // finalization.
            Username = username;
            SID = sid;
            Token = token;
        }

        /// <summary>
        /// Zeroing after the close makes later calls, including the one from the finalizer, do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            // if we have a live handle
            if (Token != IntPtr.Zero)
            {
                // release it
                Permissions.CloseHandle(Token);
                Token = IntPtr.Zero;
            }
        }

        ~SmrUserToken()
        {
            Dispose();
        }
    }
    /// <summary>
    /// Settings specific to SMR, expand if necessary
    /// </summary>
    public class SmrSetting
    {
        /// <summary>
        /// Whether a rootkit scan is requested along with the SMR scan.
        /// </summary>
        public bool ScanRootKit { get; set; }

        /// <summary>
        /// Should SMR be passed a list of rootkit-hidden files? This does not control whether we *do* a rootkit scan.
        /// </summary>
        public bool UseRootKitResults { get; set; }

        // WARNING: need ScanAllUsers.AsUser to include per-user state
        public bool ScanAllUsers { get; set; }
        /// <summary>
        /// Set to an empty list by the constructor. The entries own live handles.
        /// </summary>
        public List<SmrUserToken> ScanAsUsers { get; set; }

        public SmrProxySettings Proxy { get { return _ProxySettings; } }
        /// <summary>
        /// Each settings object has its own proxy instance, but the user name and password live in
        /// ProxyProperties.Current and are shared.
        /// </summary>
        SmrProxySettings _ProxySettings = new SmrProxySettings();

        public SmrSetting()
        {
            ScanAsUsers = new List<SmrUserToken>();
        }

    }

    /// <summary>
    /// Used to define proxy information. Contains all information required to pass certain type of Proxy config to SMR.
    /// </summary>
    [Serializable()]
    public class SmrProxySettings
    {
        private bool _UseAutoconfigUrl = false;
        private bool? _UseAuthentication = null;

        public enum ProxyType
        {
            IEConfiguration,
            AutoDetect,
            Explicit,
            Disable
        };

        public ProxyType Type { get; set; }
        public bool UseAutoconfigUrl
        {
            // Reads false whenever the URL is null or empty, even if set to true.
            get { return _UseAutoconfigUrl && !string.IsNullOrEmpty(AutoconfigUrl); }
            set { _UseAutoconfigUrl = value; }
        }
        public string AutoconfigUrl { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public bool UseAuthentication
        {
            get
            {
                // The default is computed on the first read and then kept, so changing the
                // credentials later does not change it unless the property is set. Each read still
                // requires a non-empty user name.
                if (!_UseAuthentication.HasValue)
                {
                    // By default the UseAuthentication property is set to true based on username/password set
                    _UseAuthentication = (!string.IsNullOrEmpty(UserName) && !SdSecureStringBase.IsNullOrEmpty(Password));
                }

                // User name need to be set too for UseAuthentication
                return _UseAuthentication.Value && !string.IsNullOrEmpty(UserName);
            }
            set { _UseAuthentication = value; }
        }

        /// <summary>
        /// String username for Http authentication, ProxySettings only deserialized by SmrProxySettings
        /// </summary>
        public string UserName
        {
            get
            {
                // The getter allows a null ProxyProperties.Current, but the setter needs it to
                // exist. An empty value is stored as null.
                ProxyProperties current = ProxyProperties.Current;
                return (current == null || current.UserName == null) ? null : current.UserName.GetStringInsecure();
            }
            set { ProxyProperties.Current.UserName = string.IsNullOrEmpty(value) ? null : new SdSecureString(value); }
        }

        /// <summary>
        /// Password property presented as SdSecretField, ProxySettings only deserialized by SmrProxySettings
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public SdSecureString Password
        {
            // Not serialized, and stored in the shared ProxyProperties.Current, like UserName.
            get { return ProxyProperties.Current.Password as SdSecureString; }
            set { ProxyProperties.Current.Password = value; }
        }

        /// <summary>
        /// Generates SMR proxy configuration information from the current settings.
        /// </summary>
        /// <returns>SMR proxy configuration information</returns>
        public SmrProxyConfiguration GetProxyConfig()
        {
            SmrProxyConfiguration smrProxyConfig = new SmrProxyConfiguration();
            if(Type == ProxyType.Explicit)
            {
                System.Text.StringBuilder sb = new StringBuilder(Address);
                // For example, Address "proxy" with Port 8080 gives "proxy:8080". Port 0 leaves
                // the address alone.
                if (Port != 0)
                {
                    sb.Append(":" + Port.ToString());
                }
                smrProxyConfig.SetProxyInformation(Alvovio.Diag.Framework.Win.SMR.ProxyType.Explicit, sb.ToString(), null);
            }
            else
            {
                // For every type other than Explicit, the autoconfig URL is applied when enabled,
                // and AutoDetect can be added on top of it.
                if (UseAutoconfigUrl)
                {
                    smrProxyConfig.SetProxyAutoConfig(true, AutoconfigUrl);
                }

                if (Type == ProxyType.AutoDetect)
                {
                    smrProxyConfig.SetProxyInformation(Alvovio.Diag.Framework.Win.SMR.ProxyType.AutoDetect, null, null);
                }
            }

            // Credentials are added for every proxy type, Explicit or not.
            if (UseAuthentication)
            {
                smrProxyConfig.SetProxyCredentials(UserName, Password);
            }

            return smrProxyConfig;
        }
    }
}
