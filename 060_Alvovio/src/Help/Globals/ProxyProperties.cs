/*
 * Keeps the proxy user name and password as secure strings and, whenever either is set, updates
 * EnttTelemetry.ProxyCredentials.
 */
using System.Net;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.Globals
{
    public class ProxyProperties
    {
        public static ProxyProperties Current   { get { return SdFactory.Return<ProxyProperties>(); } }

        private SdSecureStringBase _UserName;

        public SdSecureStringBase UserName
        {
            get { return _UserName; }
            set {
                _UserName = value;
                SetTelemetryProxyCredentials();
            }
        }

        private SdSecureStringBase _Password;

        public SdSecureStringBase Password
        {
            get { return _Password; }
            set { _Password = value;
                SetTelemetryProxyCredentials();
            }
        }

        /// <summary>
        /// Runs after each set, so setting the user name first clears the credential until a
        /// non-empty password arrives; the secure strings become plain text only here, inside the
        /// NetworkCredential.
        /// </summary>
        private void SetTelemetryProxyCredentials()
        {
            if (SdSecureStringBase.IsNullOrEmpty(UserName) || SdSecureStringBase.IsNullOrEmpty(Password)) {
                EnttTelemetry.ProxyCredentials = null;
            }
            else {
                var credential = new NetworkCredential(UserName.GetStringInsecure(), Password.GetStringInsecure());
                EnttTelemetry.ProxyCredentials = credential;
            }
        }
    }
}
