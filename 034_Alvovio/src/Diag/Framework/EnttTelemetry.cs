/*
 * Builds a URL-encoded query from product, version, error and optional fields, and posts it to a
 * fixed telemetry host over HTTP or HTTPS, either synchronously or on a new background thread.
 * Sends that end in OnPingAttempt feed a shared static queue. A failed ping is stored with its
 * attempt count, and the next ping answered with 200, 301 or 302 re-sends each stored ping that
 * has fewer than three attempts, each on its own thread. Errors from sendCEDRequest are tallied in
 * static counters that any instance can read. Proxy credentials and the debug-server switch are
 * also static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Threading;
using Alvovio.Diag;

namespace Alvovio.Diag.Framework
{
    public class EnttTelemetry
    {
        /// <summary>
        /// Appended to post data to mark a request as a ping; getKnowledgeURL posts without it.
        /// </summary>
        internal const string PingParameter = "&ping";

        private string product;
        private string version;
        private string error;

        private string module;
        private string build;
        private string language;

        /// <summary>
        /// True while any failed ping waits in the queue for a retry.
        /// </summary>
        public static bool HasFailedPings { get { return (FailedPings.Count != 0); } }

        /// <summary>
        /// Snapshot of one failed ping (its encoded parameters, its scheme and the attempts it has
        /// used) so PostQueuedPings can replay it.
        /// </summary>
        private struct TelemetryParams
        {
            public TelemetryParams(string p, bool u, int a)
            {
                parameters = p;
                use_https = u;
                attempts  = a;
            }

            public string parameters;
            public bool   use_https;
            public int    attempts;
        };
        
        /// <summary>
        /// Shared by all instances and sender threads; adds and the snapshot in PostQueuedPings
        /// take its lock.
        /// </summary>
        private static List<TelemetryParams> FailedPings = new List<TelemetryParams>();
        
        /// <summary>
        /// Reflects only the most recent result passed to OnPingAttempt: a 407 sets it, and any
        /// other status, including 0, clears it.
        /// </summary>
        private static bool _ProxyRequiresAuthentication = false;

        public static bool ProxyRequiresAuthentication { get { return _ProxyRequiresAuthentication; } }
        
        /// <summary>
        /// Called after a send with its final status. attempt is the count including this send, so
        /// a ping retried from the queue reports one more than it was queued with.
        /// </summary>
        private static void OnPingAttempt(string parameters, bool use_https, HttpStatusCode response, int attempt)
        {
            _ProxyRequiresAuthentication = (response == HttpStatusCode.ProxyAuthenticationRequired);

            // 200, 301 and 302 count as delivered and flush the queue; anything else, including 0
            // for a network error or exception, queues this ping.
            switch(response)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Moved:
                case HttpStatusCode.Redirect:
                    EnttTelemetry.PostQueuedPings();
                    break;
                default:
                    lock (FailedPings)
                    {
                        FailedPings.Add(new TelemetryParams(parameters, use_https, attempt));
                    }
                    break;
            }
                      
        }

        /// <summary>
        /// Copies and clears the queue under the lock before starting threads, so pings that fail
        /// again during the resend are queued fresh rather than wiped by the Clear. Trace: a ping
        /// from postTelemetry fails and is queued with 1, is resent and fails with 2, then with 3,
        /// and the next flush drops it because 3 is not below 3.
        /// </summary>
        private static void PostQueuedPings()
        {
            List<TelemetryParams> to_send;
            lock (FailedPings)
            {
                to_send = new List<TelemetryParams>(FailedPings);
                FailedPings.Clear();
            }
            foreach(TelemetryParams params_i in to_send)
            {
                // Pings that already used three attempts are discarded here without being
                // re-queued.
                if (params_i.attempts < 3)
                {
                    var task = new EnttTelemetryThread(params_i.parameters, params_i.use_https, params_i.attempts);

                    System.Threading.Thread t = new System.Threading.Thread(task.Run);
                    t.Start();
                }
            }
        }

        /// <summary>
        /// Serializes the network calls of background sender threads so only one of them posts at a
        /// time; the synchronous senders do not take it.
        /// </summary>
        private static object send_mutex = new object();

        /// <summary>
        /// Runnable wrapper for one asynchronous send; it carries the attempts already used so the
        /// retry count survives across threads.
        /// </summary>
        private class EnttTelemetryThread
        {
            private bool   use_https;
            private string post_data;
            private int    attempts;

            public EnttTelemetryThread(string parameters, bool use_https, int prior_attempts = 0)
            {
                post_data = parameters;
                this.use_https = use_https;
                this.attempts  = prior_attempts;
            }
            
            /// <summary>
            /// An exception escaping the send leaves response at 0, which OnPingAttempt treats as
            /// failure and queues.
            /// </summary>
            public void Run()
            {
                String redirect_url;
                String timestamp;
                HttpStatusCode response = 0;
            	try
            	{
            		lock(send_mutex)
            		  response = sendCEDRequest(post_data, out redirect_url, out timestamp, use_https, 10000);
            	}
            	catch
            	{
            	}
            	EnttTelemetry.OnPingAttempt(post_data, use_https, response, attempts + 1);
            }
        }

        /// <summary>
        /// Count of failed requests across all instances, guarded by PingErrorsLock; ErrorCounts
        /// keeps the same failures keyed by description.
        /// </summary>
        private static int PingErrors = 0;
        private static readonly object PingErrorsLock = new object();

        private static readonly Dictionary<string, int> ErrorCounts = new Dictionary<string, int>();
        /// <summary>
        /// Increments the tally for this exact description string; the first occurrence starts at
        /// 1.
        /// </summary>
        private static void LogPingError(string error)
        {
            int count;
            lock (ErrorCounts)
            {
                if (!ErrorCounts.TryGetValue(error, out count))
                    count = 0;
                ErrorCounts[error] = count + 1;
            }
        }
        
        public int GetPingErrors()
        {
            lock(PingErrorsLock)
            {
                return PingErrors;
            }
        }
        
        /// <summary>
        /// Formats each tallied description as count, "x", then description, joined by commas: two
        /// Moved entries and one NoContent give "2x Moved, 1x NoContent". Returns an empty string
        /// when nothing was logged; dictionary order decides the entry order.
        /// </summary>
        public string GetPingErrorString()
        {
            StringBuilder sb = new StringBuilder();
            lock(ErrorCounts)
            {
                foreach (KeyValuePair<string, int> kv in ErrorCounts)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(kv.Value.ToString() + "x " + kv.Key);
                }
            }
            return sb.ToString();
        }

        private static System.Net.NetworkCredential ln;

        /// <summary>
        /// Write-only from outside; when set, later requests go through the system default proxy
        /// with these credentials.
        /// </summary>
        public static System.Net.NetworkCredential ProxyCredentials { private get => ln; set => ln = value; }

        private List<EnttParameter> ext_params = new List<EnttParameter>();

        /// <summary>
        /// Only stores the fields; encoding happens on each URL build or send.
        /// </summary>
        public EnttTelemetry(string product, string version, string error, string module = null, string build = null, string language = null)
        {
            this.product = product;
            this.version = version;
            this.error   = error;

            this.module  = module;
            this.build   = build;
            this.language = language;
        }

        private class EnttParameter
        {
            public EnttParameter(string name, string value) { this.name = name; this.value = value; }
            public string name;
            public string value;
        }

        /// <summary>
        /// Returns false for null and for names the class writes itself or reserves (debug, ping).
        /// With replace_first_occurrence the first entry of that name gets the new value;
        /// otherwise, or when none exists, a new entry is appended, so duplicates can be sent. A
        /// null value is sent as a bare name.
        /// </summary>
        public bool addExtendedParameter(string parameter_name, string parameter_value = null, bool replace_first_occurrence = true)
        {
            if(parameter_name == null || parameter_name.Equals("product") || parameter_name.Equals("version") || parameter_name.Equals("error") || parameter_name.Equals("module") || parameter_name.Equals("build") || parameter_name.Equals("language") ||
                parameter_name.Equals("debug") || parameter_name.Equals("ping"))
                return false;

            if(replace_first_occurrence)
            {
                foreach(EnttParameter param in ext_params)
                {
                    if(param.name.Equals(parameter_name))
                    {
                        param.value = parameter_value;
                        return true;
                    }
                }
            }

            ext_params.Add(new EnttParameter(parameter_name, parameter_value));

            return true;
        }

        /// <summary>
        /// Puts the whole query in the URL, on the non-debug host whatever use_debug_server holds.
        /// </summary>
        public string getCEDURL(bool use_https = false)
        {
            string URL = "http" + (use_https ? "s" : "") + "://";
            URL += getServerName(false) + getURLPath();
            return URL;
        }

        public string getTelemetryURL(bool use_https = false)
        {
            return getCEDURL(use_https) + PingParameter;
        }

        /// <summary>
        /// Posts the query without the ping marker to the non-debug host and returns whether the
        /// answer was 200, 301 or 302. redirect_url gets the Location header, or an empty string on
        /// failure. The result bypasses OnPingAttempt, so it neither queues nor flushes pings.
        /// </summary>
        public bool getKnowledgeURL(out string redirect_url, bool use_https = false, int timeout_ms = 10000)
        {
            bool saved_dbg = EnttTelemetry.use_debug_server;
            EnttTelemetry.use_debug_server = false;
            string knowledge_ignore;
            bool r = IsSuccess(sendCEDRequest(getPostData(), out redirect_url, out knowledge_ignore, use_https, timeout_ms));
            EnttTelemetry.use_debug_server = saved_dbg;
            return r;
        }

        private string getURLPath()
        {
            return "/entt?" + getPostData();
        }

        /// <summary>
        /// Order is product, version, error, then language, module and build if non-empty, then
        /// extended parameters in insertion order. Version and error are always present, and a null
        /// one becomes a bare name: product "A", version "1.0", error null gives
        /// "product=A&amp;version=1.0&amp;error".
        /// </summary>
        private string getPostData()
        {
            string data = (encodeParameter("product", product)).Substring(1); // remove first '&'
            data += encodeParameter("version", version);
            data += encodeParameter("error", error);

            if(language != null && !language.Equals(""))
            {
                data += encodeParameter("language", language);
            }

            if (module != null && !module.Equals(""))
            {
                data += encodeParameter("module", module);
            }

            if(build != null && !build.Equals(""))
            {
                data += encodeParameter("build", build);
            }

            if(ext_params.Count > 0)
            {
                foreach(EnttParameter par in ext_params)
                {
                    data += encodeParameter(par.name, par.value);
                }
            }

            return data;
        }

        /// <summary>
        /// A null name yields an empty string; a null value yields "&amp;name" with no equals sign.
        /// </summary>
        public static string encodeParameter(string name, string value)
        {
            if(name == null)
                return "";

            string result = "&";
            result += percentEncode(name);
            if (value != null)
            {
                result += "=";
                result += percentEncode(value);
            }

            return result;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes one at a time, so a non-ASCII character becomes several escapes:
        /// "é" becomes "%C3%A9", and a space becomes "%20".
        /// </summary>
        private static string percentEncode(string s)
        {
            string result = "";

            byte[] utf8s = UTF8Encoding.UTF8.GetBytes(s);

            foreach (byte b in utf8s)
            {
                result += percentEncode(b);
            }

            return result;
        }

        private static string percentEncode(byte b)
        {
            // Letters, digits and - _ . ~ pass through; every other byte becomes "%" and two
            // uppercase hex digits, so the result is pure ASCII.
            bool skip_encoding = ((b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || (b >= '0' && b <= '9') ||
                b == '-' || b == '_' || b == '.' || b == '~');
            if (skip_encoding)
                return "" + (char)b;

            return String.Format("%{0:X2}", b);
        }

        /// <summary>
        /// Shared by every instance and thread; only sendCEDRequest reads it, and getKnowledgeURL
        /// and GetResponseTimestampUTC clear it for the length of their call.
        /// </summary>
        public static bool use_debug_server = false;
        private static string getServerName(bool useDebugServer)
        {
            if (useDebugServer)
                return "ced-debug.example";

            return "ced.example";
        }

        
        /// <summary>
        /// Perform the request
        /// </summary>
        private static HttpStatusCode sendCEDRequest(string parameters, out string redirect_url, out string response_timestamp, bool use_https, int timeout_ms, int attempt = 0)
        {
            // attempt counts timeouts already retried; the third timeout in a row ends here with
            // status 0 and empty outputs.
            if (attempt == 3)
            {
                redirect_url = ""; response_timestamp = ""; return 0;
            }

            // The parameters are already percent-encoded ASCII, so this byte count equals the
            // parameters.Length used for ContentLength below.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(parameters);

            var scheme = use_https ? "https" : "http";
            // The parameters travel in the body; the URL holds only the path.
            string url = scheme + "://" + getServerName(use_debug_server) + "/entt";

            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);

                request.Timeout = timeout_ms;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = parameters.Length;
                request.KeepAlive = false;
                request.ServicePoint.Expect100Continue = false;
                request.AllowAutoRedirect = false; // allow us explicit control - ping currently always responds with 301 redirect

                request.AllowWriteStreamBuffering = true;

                request.UserAgent = "Alvovio Support Tool";

                if (ProxyCredentials != null)
                {
                    request.Proxy = WebRequest.DefaultWebProxy;
                    request.Proxy.Credentials = ProxyCredentials;
                }

                // Add the post data to the request body.
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(data, 0, data.Length);
                requestStream.Close();
                
                // With redirects disabled, a 3xx answer is returned here rather than followed, and
                // its Location header becomes redirect_url; statuses of 400 and above surface as
                // WebException instead.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                StreamReader reader = new StreamReader(response.GetResponseStream());
                String contents = reader.ReadToEnd();
                
                response_timestamp = response.GetResponseHeader("Date");
                redirect_url = response.GetResponseHeader("Location");
                
                // Any status other than 200 and 202 is tallied, including the 301 and 302 that
                // callers treat as success.
                if (response.StatusCode != HttpStatusCode.Accepted && response.StatusCode != HttpStatusCode.OK)
                {
                    lock (PingErrorsLock)
                    {
                        ++PingErrors;
                    }
                    LogPingError("" + response.StatusCode);
                }

                reader.Close();

                return response.StatusCode;

            }
            catch (WebException we)
            {
                // A timeout retries the whole request with the same timeout and with attempt
                // raised by one.
                if (we.Status == WebExceptionStatus.Timeout)
                {
                    return sendCEDRequest(parameters, out redirect_url, out response_timestamp, use_https, timeout_ms, attempt + 1);
                }
                else if (we.Status != WebExceptionStatus.ConnectionClosed)
                {
                    // A closed connection is returned without being counted. Other failures are
                    // counted and logged, with the HTTP status when a response came back.
                    lock (PingErrorsLock)
                    {
                        ++PingErrors;
                    }

                    if (we.Response == null)
                    {
                        LogPingError(string.Format("WebException Status={0} {1}", we.Status.ToString(), we.Message));
                    }
                    else
                    {
                        LogPingError(string.Format("WebException Status={0} Response={1} {2}", we.Status.ToString(), ((HttpWebResponse)we.Response).StatusCode.ToString(), we.Message));
                    }
                }
                
                redirect_url = ""; response_timestamp = "";

                // An error response still yields its status code, so a 407 reaches OnPingAttempt
                // and sets the proxy flag.
                if (we.Response == null)
                    return 0;

                return ((HttpWebResponse)we.Response).StatusCode;
            }
            catch (Exception exp)
            {
                // The message comes first, then the exception type name.
                LogPingError(string.Format("{1}: {0}", exp.GetType().Name, exp.Message));
            }

            redirect_url = ""; response_timestamp = "";

            return 0;
        }

        /// <summary>
        /// Returns at once; the outcome is seen only through OnPingAttempt, which may queue this
        /// ping or flush earlier ones.
        /// </summary>
        public void postTelemetry(bool use_https = false)
        {
            var task = new EnttTelemetryThread(getPostData() + PingParameter, use_https);
            System.Threading.Thread t = new System.Threading.Thread(task.Run);
            t.Start();
        }
        
        /// <summary>
        /// Sends a ping over plain HTTP to the non-debug host and returns the server's Date header
        /// as sent, or an empty string when no response arrived. Like any ping, the result goes
        /// through OnPingAttempt.
        /// </summary>
        public string GetResponseTimestampUTC()
        {
            String redirect_url; String response_timestamp;
            string params_i = getPostData() + PingParameter;
            bool saved_dbg = EnttTelemetry.use_debug_server;
            EnttTelemetry.use_debug_server = false;
            HttpStatusCode res = sendCEDRequest(params_i, out redirect_url, out response_timestamp, false, 10000);
            EnttTelemetry.use_debug_server = saved_dbg;
            OnPingAttempt(params_i, false, res, 0);
            return response_timestamp;
        }

        /// <summary>
        /// Blocks for up to timeout_ms per try, with up to three tries on timeouts, and reports
        /// 200, 301 or 302 as success. A failed ping is queued with attempt 0.
        /// </summary>
        public bool sendTelemetry(bool use_https = false, int timeout_ms = 10000)
        {
            String redirect; String timestamp;
            string params_i = getPostData() + PingParameter;
            HttpStatusCode response = sendCEDRequest(params_i, out redirect, out timestamp, use_https, timeout_ms);
            OnPingAttempt(params_i, use_https, response, 0);
            return IsSuccess(response);
        }
        
        private bool IsSuccess(HttpStatusCode response_code)
        {
            return response_code == HttpStatusCode.OK
                || response_code == HttpStatusCode.Moved || response_code == HttpStatusCode.Redirect;
        }
    }
}
