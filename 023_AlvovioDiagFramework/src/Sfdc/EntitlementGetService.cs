/*
 * Queries entitlements through WshService's request helper. Results land in one of three fields,
 * depending on which lookup ran: a plain entitlement list, entitlements with product details, or
 * one combined object holding products, entitlements and a contact. A call refreshes only its own
 * field, so the other properties keep whatever an earlier call left there.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Sfdc {
    public class EntitlementGetService : WshService, IWshGetByIdService<Entitlement> {
        List<Entitlement> _Entitlements;
        public List<Entitlement> Items { get { return _Entitlements; } }

        EntitlementEx _ItemEx;
        public EntitlementEx ItemEx { get { return _ItemEx; } }

        List<EntitlementWithProducts> _ItemsWithProducts;
        public List<EntitlementWithProducts> ItemsWithProducts { get { return _ItemsWithProducts; } }

        public EntitlementGetService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool GetById( string id) {
			return TryRequest<List<Entitlement>>("getEntitlementById", JsonConvert.SerializeObject(new { entitlementid = id} ), out _Entitlements);
        }
        public bool GetEntitlementsBySymAccountUid( string id) {
            // Only this lookup records the account uid as the base class ReferenceId before
            // sending its request.
            base.ReferenceId = id;
			// Results go to ItemsWithProducts, not Items.
			return TryRequest<List<EntitlementWithProducts>>("getEntitlementsBySymAccountUID", JsonConvert.SerializeObject(new { symAccountUid = id} ), out _ItemsWithProducts);
		}
        public bool GetEntitlementsByAccountId( string id) {
			return TryRequest<List<Entitlement>>("getEntitlementsByAccountID", JsonConvert.SerializeObject(new { accountid = id} ), out _Entitlements);
        }
        public bool GetEntitlementsByProductNameAndAccountId( string productName, string id) {
			return TryRequest<List<Entitlement>>("getEntitlementsByProductNameAndAccountID", JsonConvert.SerializeObject(new { productname = productName, accountid = id} ), out _Entitlements);
        }
        public bool GetEntitlementByProdNameAndSymAccountUid( string productName, string symAccountId) {
			// Reads a single combined object rather than a list and stores it in ItemEx.
			return TryRequest<EntitlementEx>("getEntitlementByProdNameAndSymAccountUID", JsonConvert.SerializeObject(new { productname = productName, symAccountUid = symAccountId} ), out _ItemEx);
        }
    }
}
