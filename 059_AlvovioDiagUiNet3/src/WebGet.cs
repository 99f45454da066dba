/*
 * Sends a Translate request as an HTTP GET whose query is the command name followed by the
 * request's url-encoded properties. The reply body is stored in the request's ServerResponse, and
 * Send returns true only for status 200 and false on any exception.
 */
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    class WebGet
    {
        Translate _Translate;

        internal WebGet(Translate translate)
        {
            _Translate = translate;
        }

        /// <summary>
        /// The body is read and stored before the status check, so a non-OK reply is still parsed.
        /// </summary>
        internal bool Send()
        {
            try
            {
                using (var webResponse = SdWebRequest.GetHttpResponse(CreateGetUrl(), null))
                {
                    using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        _Translate.ServerResponse = reader.ReadToEnd();
                    }

                    return webResponse.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the URL root, then the command and a question mark, for example languagepairs?,
        /// then the name=value pairs joined by ampersands.
        /// </summary>
        private string CreateGetUrl()
        {
            var buffer = new StringBuilder(Translate.UrlRoot);
            buffer.Append(_Translate.CloudCmd + "?");
            buffer.Append(_Translate.SendJson.GetAsUrlencoded());
            return buffer.ToString();
        }
    }
}
