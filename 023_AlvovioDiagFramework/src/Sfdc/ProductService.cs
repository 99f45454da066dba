/*
 * Looks up support products by id or by name into Items, and by name plus version into
 * ProductWithVersions. ProductWithVersions is set only when exactly one product matches. The
 * combined lookup reads a private shape with separate versions and products lists, then copies the
 * single product's id and name together with a copy of the version list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework.Sfdc {
    public class ProductService : WshService, IWshGetByIdService<Product> {
        List<Product> _Items;
        public List<Product> Items { get { return _Items; } }
        
        public ProductWithVersions ProductWithVersions { get; private set; }

        public ProductService(WshServiceRequest wshServiceRequest) : base(wshServiceRequest) { }

        public bool GetById( string id) {
			return TryRequest<List<Product>>("getSupportProductsById", JsonConvert.SerializeObject(new { productid = id} ), out _Items);
        }
        public bool GetSupportProductsByName( string name) {
			return TryRequest<List<Product>>("getSupportProductsByName", JsonConvert.SerializeObject(new { name = name} ), out _Items, false);
        }
        public bool GetSupportProductsByProdNameandVersion( string name, string version) {
            ProdNameandVersionList prodNameandVersionList;
			string paramList = JsonConvert.SerializeObject(new { name = name, version = version} );
			bool result = TryRequest<ProdNameandVersionList>("getSupportProductByProdNameandVersion", paramList, out prodNameandVersionList);
            // Zero matches or several matches both return false and leave ProductWithVersions as
            // it was. With one product and three versions, the result holds that product and all
            // three versions.
            if (!result || (prodNameandVersionList.products.Count != 1))
                return false;
            ProductWithVersions = new ProductWithVersions( )
			{
                Name = prodNameandVersionList.products[0].Name,
                Id = prodNameandVersionList.products[0].Id,
                Versions = new List<Version>( prodNameandVersionList.versions)
            };
            return true;
        }

        /// <summary>
        /// Private shape of the combined response, used only by
        /// GetSupportProductsByProdNameandVersion.
        /// </summary>
        class ProdNameandVersionList {
            public List<Version> versions { get; set;}
			public List<Product> products { get; set;}
        }
    }
}
