using System;
using System.Net;
using Newtonsoft.Json;
using Alvovio.Help;

namespace Alvovio.Diag.Framework.Sfdc {
    /// <summary>
    /// Base of the support-case service calls: posts a method and its JSON parameters to
    /// ClassName/method on the server the setting names, with the session token as header.
    /// A rejected session throws SecurityException (the session renews and retries); any other
    /// failure returns false.
    /// </summary>
    public class WshService {
        protected WshServiceRequest WshServiceRequest { get; private set; }
        public string ReferenceId { get; set; }
        /// <summary>
        /// Each request's outcome is also written to the service log.
        /// </summary>
        public bool UseLogService { get; set; }
        protected virtual string ClassName { get { return GetType().Name; } }
        private string _Method;

        public WshService(WshServiceRequest wshServiceRequest) {
            WshServiceRequest = wshServiceRequest;
        }

        protected bool TryRequest(string method, string jsonParams) {
            string result;
            return TryRequest(method, jsonParams, out result);
        }

        /// <summary>
        /// With reportError a failed request is reported; lookups that may fail pass false.
        /// </summary>
        protected bool TryRequest<T>(string method, string jsonParams, out T result, bool reportError = true) {
            bool ok = DoRequest(method, jsonParams, out result, reportError);
            if (UseLogService)
                new LogService(WshServiceRequest).Create(ClassName + "." + method, ok ? "Ok" : "Error", ReferenceId, LogService.LogType.error);
            return ok;
        }

        private bool DoRequest<T>(string method, string jsonParams, out T result, bool reportError) {
            result = default(T);
            _Method = method;
            string url = SfdcSession.Servers.Service(ClassName, method);
            if (url == null)
                return false;
            try {
                using (var client = new WebClient()) {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.Headers["SessionId"] = WshServiceRequest.SessionHeader.sessionId;
                    string answer = client.UploadString(url, jsonParams).ToJson();
                    result = typeof(T) == typeof(string) ? (T)(object)answer : JsonConvert.DeserializeObject<T>(answer);
                    return true;
                }
            }
            catch (WebException ex) {
                var response = ex.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new System.Security.SecurityException("Session expired", ex);
                if (reportError)
                    ex.ReportToAlvovio();
            }
            catch (JsonException ex) {
                if (reportError)
                    ex.ReportToAlvovio();
            }
            return false;
        }

        public void Ping(int records, string exception = null) {
            var ping = new Alvovio.Help.Ping { Module = "SfdcApi", Error = exception };
            ping.ParameterList.Add(new Parameter("Method", ClassName + "." + _Method));
            ping.ParameterList.Add(new Parameter("Records", records.ToString()));
            ping.ParameterList.Add(new Parameter("ReferenceId", ReferenceId));
            ping.Send();
        }
    }
}
