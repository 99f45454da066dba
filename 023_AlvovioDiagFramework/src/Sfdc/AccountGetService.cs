/*
 * Looks up accounts by id through the request helper inherited from WshService. The returned list
 * goes into the field that Items exposes, and the next call replaces it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Sfdc;

namespace Alvovio.Diag.Framework.Sfdc {
    public class AccountGetService : WshService, IWshGetByIdService<Account> {
        List<Account> _Accounts;
        public List<Account> Items {
            get {
                return _Accounts;
            }
        }

        public AccountGetService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool GetById( string id) {
            // The id is sent as a JSON object with one accountid member. An explicit fourth
            // argument of false is passed, as ProductService.GetSupportProductsByName also does.
            return TryRequest<List<Account>>( "getAccountById", JsonConvert.SerializeObject(new { accountid = id} ), out _Accounts, false);
		}

    }
}
