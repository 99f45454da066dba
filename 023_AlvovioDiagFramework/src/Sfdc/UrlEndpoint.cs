using System.Configuration;

namespace Alvovio.Diag.Framework.Sfdc {
    /// <summary>
    /// Addresses of the support-case service and its sign-in, from the setting SfdcServer in the
    /// program's app.config (for example http://127.0.0.1:8089). With none set every address is
    /// null and each request fails as a failed request does.
    /// </summary>
    public class UrlEndpoint {
        public string Server { get; private set; }

        public string SignIn { get { return Combine("signin"); } }
        public string Token { get { return Combine("token"); } }

        public string Service(string className, string method) {
            return Combine(className + "/" + method);
        }

        private string Combine(string path) {
            return string.IsNullOrEmpty(Server) ? null : Server.TrimEnd('/') + "/" + path;
        }

        public static UrlEndpoint GetUrlEndpoint() {
            return new UrlEndpoint { Server = ConfigurationManager.AppSettings["SfdcServer"] };
        }
    }
}
