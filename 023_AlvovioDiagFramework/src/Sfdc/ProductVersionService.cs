/*
 * Looks up product versions by id, by version name, or by product name. Each lookup leaves its
 * results in the list behind Items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Sfdc {
    public class ProductVersionService : WshService, IWshGetByIdService<ProductVersion> {
        List<ProductVersion> _Items;
        public List<ProductVersion> Items { get { return _Items; } }

        public ProductVersionService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool GetById( string id) {
            ProductVersion item;
			bool result = TryRequest<ProductVersion>("getProductVersionById", JsonConvert.SerializeObject(new { productVersionId = id} ), out item);
            // The id lookup returns one object, so it is wrapped in a new list. On success Items
            // has one entry; on failure it is empty rather than null.
            _Items = new List<ProductVersion>();
			if (result)
                _Items.Add(item);
            return result;
        }
        public bool GetProductVersionByName( string name) {
			// Searches by version name; the next method searches by product name. Both replace
			// Items with the returned list.
			return TryRequest<List<ProductVersion>>("getProductVersionByName", JsonConvert.SerializeObject(new { name = name} ), out _Items);
        }
        public bool GetProductVersionsByProductName( string name) {
			return TryRequest<List<ProductVersion>>("getProductVersionsByProductName", JsonConvert.SerializeObject(new { name = name} ), out _Items);
        }
    }
}
