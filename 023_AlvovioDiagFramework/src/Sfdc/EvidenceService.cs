/*
 * Creates evidence records tied to a case and updates their URLs. Both calls send a one-element
 * JSON array and keep the returned rows in Items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Sfdc {
    public class EvidenceService : WshService {
        List<Evidence> _Items;
        public List<Evidence> Items { get { return _Items; } }

        public EvidenceService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool Create(string description, string url, string caseId) {
			return TryRequest<List<Evidence>>("create", JsonConvert.SerializeObject(new[] { new { description = description, url = url, parrentId = caseId} }), out _Items);
        }
        public bool ModifyRecords( string id, string url) {
			// Sends the record id and new url, and the service's response replaces Items.
			return TryRequest<List<Evidence>>("modifyRecords", JsonConvert.SerializeObject(new[] { new { id = id, url = url} }), out _Items);
        }
    }
}
