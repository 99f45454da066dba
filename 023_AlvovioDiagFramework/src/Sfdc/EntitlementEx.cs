/*
 * Groups the products, entitlements and contact that GetEntitlementByProdNameAndSymAccountUid
 * reads in one response.
 */
using System.Collections.Generic;

namespace Alvovio.Diag.Framework.Sfdc {
    public class EntitlementEx 
	{
        public List<Product> products { get; set; }
		public List<Entitlement> entitlement { get; set; }
		public Contact contact { get; set; }
    }
}
