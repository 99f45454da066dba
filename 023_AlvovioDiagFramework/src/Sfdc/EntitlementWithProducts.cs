/*
 * Extends an entitlement with its status and its product list, and can drop repeated products in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.Diag.Framework.Sfdc {
    public class EntitlementWithProducts : Entitlement
	{
        public string Status { get; set; }
		public List<Product> ProductDetails { get; set; }

        /// <summary>Product sometimes has duplicates (the QA has complaints so far).</summary>
        public void RemoveDuplicateProducts() {
            if (ProductDetails != null) {
                var newList = new List<Product>();
                var already = new Set<string>();
                // Null entries are skipped and the first product with a given Id is kept, in the
                // original order. For example, Ids A, B, A, null become A, B.
                foreach (var prod in ProductDetails) {
                    if ((prod == null) || already.Contains(prod.Id))
                        continue;
                    newList.Add(prod);
                    already.Add(prod.Id);
                }
                ProductDetails = newList;
            }
        }
    }
}
