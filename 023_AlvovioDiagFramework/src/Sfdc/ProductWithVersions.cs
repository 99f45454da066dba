/*
 * Pairs one product's id and name with its versions, as built by ProductService.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework.Sfdc {
    public class ProductWithVersions  {
        public string Id { get; set; }
		public string Name { get; set; }
		public List<Version> Versions { get; set; }
    }
}
