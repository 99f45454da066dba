using System.Configuration;

namespace Alvovio.Diag.Framework {
    /// <summary>Lets the user choose the addresses of the support upload (the UI's SfdcPickUrlsVM).</summary>
    public interface IUrlEndpointPicker {
        /// <summary>The addresses to use, starting from the configured ones; null when none was chosen.</summary>
        UrlEndpoint Pick(UrlEndpoint configured, bool isMonsoon);
    }

    /// <summary>
    /// Addresses of the support-case service and its sign-in, from the setting SfdcServer in the
    /// program's app.config (for example http://127.0.0.1:8089). With none set every address is
    /// null and each request fails as a failed request does. The files go to the support FTP
    /// server (SupportFtpUploader), which speaks FTP.
    /// </summary>
    public class UrlEndpoint {
        private static UrlEndpoint _Current;

        public string Server { get; private set; }

        public string SignIn { get { return Combine("signin"); } }
        public string Token { get { return Combine("token"); } }

        /// <summary>The case site can be signed in to: its server is set.</summary>
        public bool IsSfdcAvailable { get { return !string.IsNullOrEmpty(Server); } }
        /// <summary>The sign-in is by user name and password (SfdcSession.Authenticate), not single sign-on.</summary>
        public bool IsSSO { get { return false; } }
        /// <summary>The transfer folders of an account on the support FTP server (SupportFtpUploader.GetMftCaseNumbers).</summary>
        public bool IsMFT { get { return true; } }
        /// <summary>A file sent to the support FTP server with a case number the user types.</summary>
        public bool IsAgentPickUpAvailable { get { return true; } }
        public bool IsSFTP { get { return false; } }

        public string Service(string className, string method) {
            return Combine(className + "/" + method);
        }

        private string Combine(string path) {
            return string.IsNullOrEmpty(Server) ? null : Server.TrimEnd('/') + "/" + path;
        }

        /// <summary>The addresses set last (SetUrlEndpoint), else the configured ones.</summary>
        public static UrlEndpoint GetUrlEndpoint() {
            return _Current ?? Configured();
        }

        /// <summary>
        /// Sets the addresses the upload uses: the configured ones, or those the picker gives when
        /// ask is set. Returns them; null when the picker gave none.
        /// </summary>
        public static UrlEndpoint SetUrlEndpoint(IUrlEndpointPicker picker, bool ask, bool isMonsoon) {
            var endpoint = Configured();
            if (ask && picker != null)
                endpoint = picker.Pick(endpoint, isMonsoon);
            _Current = endpoint;
            return endpoint;
        }

        private static UrlEndpoint Configured() {
            return new UrlEndpoint { Server = ConfigurationManager.AppSettings["SfdcServer"] };
        }
    }
}
