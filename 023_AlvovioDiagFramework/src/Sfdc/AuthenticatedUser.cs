/*
 * Holds the shapes of authentication responses: an OAuth token result, and a proxy result carrying
 * status, SAML and JWT responses plus the authenticated user's identity. Property names are
 * lower-case or underscored to match the response field names, such as access_token.
 */
using Alvovio.Diag.Framework.Sfdc;

namespace Alvovio.Diag.Framework.Sfdc
{
    internal class OAuthResult
    {
        public string id { get; set; }
        public string token_type { get; set; }
        public string instance_url { get; set; }
        public string access_token { get; set; }
    }

    public class authenticatedUser
    {
        public string httpResponseCode { get; set; }
        public bool authenticated { get; set; }
        public string uid { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
    }

    public class ProxyResult
    {
        public string status { get; set; }
        public string statusMsg { get; set; }
        public string samlresponse { get; set; }
        public string jwtresponse { get; set; }
        public authenticatedUser authenticatedUser { get; set; }
    }
}
