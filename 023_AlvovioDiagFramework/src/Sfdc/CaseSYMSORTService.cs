/*
 * Creates a support case and logs the outcome. Create sends the case as a one-element JSON array,
 * keeps the returned cases in Items, then writes a log entry with the first case number through
 * LogService.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Sfdc {
    public class CaseSYMSORTService : WshService {
        List<Case> _Cases;
        public List<Case> Items { get { return _Cases; } }


        public CaseSYMSORTService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool Create(CaseCreate caseCreate, string symAccountId) {
			bool result = TryRequest<List<Case>>("create", JsonConvert.SerializeObject(new[] { caseCreate }), out _Cases, true);
            string log = string.Format("Result: {0}, CaseNumber: {1}", (result ? "Ok" : "Error"), GetCaseNumber());
            // The entry is written after both success and failure, tagged with the account id and
            // typed as error either way.
            new LogService(WshServiceRequest).Create("CreateCase", log, symAccountId, LogService.LogType.error);
            return result;
        }

        private string GetCaseNumber() {
            // Returns an empty string when nothing came back, so the log text still formats.
            if ((Items == null) || (Items.Count == 0))
                return string.Empty;
            return Items[0].CaseNumber;
        }
    }
}
