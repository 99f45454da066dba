/*
 * Sends a Translate request as an HTTP POST with a JSON body. Send serializes the request object,
 * whose runtime type supplies all of its public properties, and HttpPostJson posts the result to
 * the command URL. The body is written inside the request callback before the response is read.
 * The reply body goes into ServerResponse, and the result is true only for status 200 and false on
 * any exception.
 */
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    class WebPost
    {
        Translate _Translate;

        internal WebPost(Translate translate)
        {
            _Translate = translate;
        }

        internal bool Send()
        {
            return HttpPostJson(Newtonsoft.Json.JsonConvert.SerializeObject(_Translate.SendJson));
        }

        public bool HttpPostJson(string parameters)
        {
            Stream post_data_stream = null;

            try
            {
                // The content length is the UTF-8 byte count, not the character count, so é counts
                // as two bytes.
                var post_data = System.Text.Encoding.UTF8.GetBytes(parameters);

                using (var webResponse = SdWebRequest.GetHttpResponse(Translate.UrlRoot + _Translate.CloudCmd,
                    request =>
                        {
                            request.Method = "POST";
                            request.ContentType = "application/json";
                            request.ContentLength = post_data.Length;

                            request.KeepAlive = true;
                            // Sends the body at once instead of first waiting for a 100 Continue
                            // reply.
                            request.ServicePoint.Expect100Continue = false;
                            request.AllowAutoRedirect = false; // To avoid peer IP change for consequent requests


                            // Written inside the callback, after the headers are set and before
                            // the response is requested, so the bytes written match the
                            // ContentLength already set.
                            using (post_data_stream = request.GetRequestStream())
                            {
                                post_data_stream.Write(post_data, 0, post_data.Length);
                                post_data_stream.Close();
                            }
                            post_data_stream = null;
                        }
                        ))
                {
                    using (var reader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        _Translate.ServerResponse = reader.ReadToEnd();
                    }

                    return webResponse != null && webResponse.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
