using System;
using System.IO;
using System.Net;

namespace Alvovio.Help
{
    /// <summary>
    /// An HTTP response the program reads: its status, length, headers and body. An error status
    /// comes back as a response too, so the caller reads its StatusCode.
    /// </summary>
    public class SdWebResponse : IDisposable
    {
        readonly HttpWebResponse _response;

        internal SdWebResponse(HttpWebResponse response)
        {
            _response = response;
        }

        public HttpStatusCode StatusCode { get { return _response.StatusCode; } }

        public long ContentLength { get { return _response.ContentLength; } }

        public string GetResponseHeader(string headerName)
        {
            return _response.GetResponseHeader(headerName);
        }

        public Stream GetResponseStream()
        {
            return _response.GetResponseStream();
        }

        public void Dispose()
        {
            _response.Close();
        }
    }

    /// <summary>
    /// Sends an HTTP request and hands back its response.
    /// </summary>
    public static class SdWebRequest
    {
        /// <summary>
        /// A request for url that setup (may be null) adjusts before it is sent.
        /// </summary>
        public static SdWebResponse GetHttpResponse(string url, Action<HttpWebRequest> setup)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (setup != null)
                setup(request);
            return GetResponse(request);
        }

        public static SdWebResponse GetResponse(string url)
        {
            return GetHttpResponse(url, null);
        }

        static SdWebResponse GetResponse(HttpWebRequest request)
        {
            try
            {
                return new SdWebResponse((HttpWebResponse)request.GetResponse());
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                if (response == null)
                    throw;
                return new SdWebResponse(response);
            }
        }
    }
}
