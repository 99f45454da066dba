/*
 * Fetches support cases by case id, case number, contact id, or account uid with an email
 * fallback. Each call sends a JSON parameter object through WshService's request helper and
 * overwrites the case list that Items exposes. A status filter is turned into a lowercase string
 * before it is sent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Sfdc {
    public class CaseGetService : WshService, IWshGetByIdService<Case> {
        /// <summary>
        /// Although the enum is marked as flags, ToStatus recognizes only a single value. A
        /// combination such as Closed | Open (3) becomes an empty string.
        /// </summary>
        [Flags]
        public enum CaseStatus { Closed = 1, Open = 2 };

        List<Case> _Cases;
        public List<Case> Items { get { return _Cases; } }

        public CaseGetService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool GetById( string id) {
			return TryRequest<List<Case>>("getByCaseId", JsonConvert.SerializeObject(new { caseid = id} ), out _Cases);
        }
        public bool GetCaseByContactId( string id, CaseStatus caseStatus) {
			return TryRequest<List<Case>>("getCaseByContactId", JsonConvert.SerializeObject(new { contactid = id, status = ToStatus(caseStatus) } ), out _Cases);
        }
        public bool GetCaseBySymAccountUid_OR_ContactEmail( string symAcctId, string email, CaseStatus caseStatus) {
			// With a non-empty account uid, only that uid and the status are sent. Otherwise the
			// uid is sent as an empty string alongside the email.
			string paramList = string.IsNullOrEmpty(symAcctId) ?
                JsonConvert.SerializeObject(new { symAccountUid = "", email = email, status = ToStatus(caseStatus) } ) :
                JsonConvert.SerializeObject(new { symAccountUid = symAcctId, status = ToStatus(caseStatus) });
			return TryRequest<List<Case>>("getCaseBySymAccountUID_OR_ContactEmail", paramList, out _Cases);
        }
        public bool GetByCaseNumber( string caseNumber) {
			return TryRequest<List<Case>>("getByCaseNumber", JsonConvert.SerializeObject(new { casenumber = caseNumber } ), out _Cases);
        }

        private string ToStatus(CaseStatus caseStatus) {
            return (caseStatus == CaseStatus.Closed) ? "closed" :
                   (caseStatus == CaseStatus.Open) ? "open" :
                    string.Empty;
        }
    }
}
