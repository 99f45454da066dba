/*
 * Base of every request body sent to the translation service. The constructor fills in the key, a
 * UTC timestamp and a fresh nonce, and CreateAuthToken signs the request with an HMAC-SHA256
 * token. Subclasses add their own public properties, which reflection includes in both the signed
 * string and the url-encoded query. CreateAuthToken must run after every other property is set,
 * because later changes are not covered by the token; Translate.Call runs it just before sending.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;

namespace Alvovio.Diag.Ui.Net3
{
    public class SendJson
    {
        public const string ContentType = "BrileRo";
        public const string ContentFormat = "html";

        private const string _ApiKey = "YOUR_API_KEY";
        /// <summary>
        /// Compact UTC timestamp: four-digit year down to seconds, with a literal T between date
        /// and time and a trailing Z.
        /// </summary>
        private const string _FormatTimestamp = "yyyyMMddTHHmmssZ";

        public string apiKey { get; set; }
        public string nonce { get; set; }
        public string timestamp { get; set; }
        public string authToken { get; set; }

        private string AuthKey
        {
            get
            {
                return "YOUR_AUTH_KEY";
            }
        }

        /// <summary>
        /// The nonce is a new GUID in upper-case hex with the dashes removed, which gives 32
        /// characters.
        /// </summary>
        internal SendJson()
        {
            apiKey = _ApiKey;
            timestamp = DateTime.UtcNow.ToString(_FormatTimestamp);
            nonce = Guid.NewGuid().ToString("D").ToUpper().Replace("-", "");
        }

        /// <summary>
        /// Keys HMAC-SHA256 with the UTF-8 bytes of AuthKey and hashes the UTF-8 auth string; the
        /// 32-byte result is stored as 64 upper-case hex characters.
        /// </summary>
        internal void CreateAuthToken(string cloudCmd)
        {
            byte[] key = Encoding.UTF8.GetBytes(AuthKey);

            HMACSHA256 hmac = new HMACSHA256(key);
            hmac.Initialize();

            byte[] bytes = Encoding.UTF8.GetBytes(CreateAuthString(cloudCmd));
            var sha256 = hmac.ComputeHash(bytes);

            authToken = BitConverter.ToString(sha256).Replace("-", "");
        }

        /// <summary>
        /// Starts with the command name and appends each public property value except authToken, in
        /// the order GetProperties returns them. A value longer than 64 characters adds only its
        /// first 64, so a 100-character content contributes 64. A null value throws on ToString and
        /// is skipped by the catch.
        /// </summary>
        internal string CreateAuthString(string cloudCmd)
        {
            var authString = new StringBuilder(cloudCmd);

            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                if (!prop.Name.Equals("authToken"))
                {
                    try
                    {
                        var str = prop.GetValue(this, null).ToString();
                        if (str.Length > 64)
                        {
                            authString.Append(str.Substring(0, 64));
                        }
                        else
                        {
                            authString.Append(str);
                        }
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
            }

            return authString.ToString();
        }

        /// <summary>
        /// Joins name=value pairs with ampersands, leaving out empty strings and, through the
        /// catch, null values. A bool such as wait is written as True or False. Unlike the auth
        /// string, this includes authToken.
        /// </summary>
        internal string GetAsUrlencoded()
        {
            var urlencoded = new StringBuilder();
            int cnt = 0;
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                try
                {
                    var str = prop.GetValue(this, null).ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (cnt != 0)
                        {
                            urlencoded.Append("&");
                        }
                        urlencoded.AppendFormat("{0}={1}", prop.Name, str);
                    }
                    cnt++;
                }
                catch (NullReferenceException)
                {
                }
            }
            return urlencoded.ToString();
        }
    }
}
