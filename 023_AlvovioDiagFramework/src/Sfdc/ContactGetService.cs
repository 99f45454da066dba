/*
 * Looks up contacts by record id, account uid, or email address. Each method serializes its single
 * argument into a JSON object under a different member name. The deserialized list replaces
 * whatever Items held before.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Sfdc {
    public class ContactGetService : WshService, IWshGetByIdService<Contact> {
        List<Contact> _Contacts;
        public List<Contact> Items { get { return _Contacts; } }

        public ContactGetService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool GetById( string id) {
			return TryRequest<List<Contact>>("getContactById", JsonConvert.SerializeObject(new { contactid = id} ), out _Contacts);
        }
        public bool GetContactBySymAccountUid( string id) {
			return TryRequest<List<Contact>>("getContactBySymAccountUID", JsonConvert.SerializeObject(new { symAccountUid = id} ), out _Contacts);
        }
        public bool GetContactByEmailAddress( string email) {
			return TryRequest<List<Contact>>("getContactByEmailAddress", JsonConvert.SerializeObject(new { email = email} ), out _Contacts);
        }

    }
}
