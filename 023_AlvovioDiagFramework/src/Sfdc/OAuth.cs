using System;
using System.Net;
using Newtonsoft.Json;
using Alvovio.Diag.Framework.WinApi;
using AuthError = Alvovio.Diag.Framework.SfdcSession.AuthError;

namespace Alvovio.Diag.Framework.Sfdc {
    /// <summary>
    /// Sign-in to the support-case service: the sign-in proxy checks the user (ProxyResult), then
    /// the token service gives the session token (OAuthResult.access_token). Both addresses come
    /// from UrlEndpoint; with none set the sign-in fails with NoResponse.
    /// </summary>
    public class OAuth : IDisposable {
        public SdSecureString Token { get; private set; }
        public ProxyResult ProxyResult { get; private set; }

        public AuthError TryToGetToken(string username, SdSecureString password, SdAction midauth_callback) {
            ProxyResult proxy;
            if (!TryPost(SfdcSession.Servers.SignIn, new { username = username, password = password.GetStringInsecure() }, out proxy))
                return AuthError.NoResponse;
            if (proxy.authenticatedUser == null || !proxy.authenticatedUser.authenticated)
                return AuthError.BadCredentials;
            if (midauth_callback != null)
                midauth_callback();
            return GetToken(proxy);
        }

        public AuthError TryToGetToken(string uid, string email, string assertion, string jwt) {
            var proxy = new ProxyResult {
                samlresponse = assertion,
                jwtresponse = jwt,
                authenticatedUser = new authenticatedUser { authenticated = true, uid = uid, email = email }
            };
            return GetToken(proxy);
        }

        private AuthError GetToken(ProxyResult proxy) {
            OAuthResult result;
            if (!TryPost(SfdcSession.Servers.Token, new { assertion = proxy.samlresponse, jwt = proxy.jwtresponse }, out result))
                return AuthError.NoResponse;
            if (string.IsNullOrEmpty(result.access_token))
                return AuthError.NotAPortalUser;
            ProxyResult = proxy;
            Token = new SdSecureString(result.access_token);
            return AuthError.Success;
        }

        private static bool TryPost<T>(string url, object body, out T result) where T : class {
            result = null;
            if (url == null)
                return false;
            try {
                using (var client = new WebClient()) {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    result = JsonConvert.DeserializeObject<T>(client.UploadString(url, JsonConvert.SerializeObject(body)));
                }
            }
            catch (WebException) { }
            catch (JsonException) { }
            return result != null;
        }

        public void Dispose() {
            if (Token != null)
                Token.Dispose();
            Token = null;
        }
    }
}
