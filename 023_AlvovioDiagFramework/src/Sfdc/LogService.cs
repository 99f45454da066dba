/*
 * Writes log entries by sending a one-element JSON array to the create action, using the class
 * name Logs in place of the base class default.
 */
using Alvovio.Diag.Framework;
using Newtonsoft.Json;

namespace Alvovio.Diag.Framework.Sfdc {
    public class LogService : WshService {
        public enum LogType { error }
        protected override string ClassName { get { return "Logs"; } }

        public LogService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool Create(string context, string log, string referenceId, LogType logType) {
			// Uses the overload that reads no result. It sends the business unit as api and the
			// enum name as logType.
			return TryRequest("create", JsonConvert.SerializeObject(new[] { new { api = WshServiceRequest.BusinessUnit, context = context, log = log, referenceId = referenceId, logType = logType.ToString() } }));
        }
    }
}
