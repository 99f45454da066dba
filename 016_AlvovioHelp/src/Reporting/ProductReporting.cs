/*
 * Base product record that LicensingStatus and ProductScan extend. Status defaults to Installed
 * and ProdType to AlvovioProduct, both zero; RVersion and RId start null.
 */
using System;

namespace Alvovio.Help.Reporting
{
    public class ProductReporting : IProductReporting
    {
        public string ShortName { get; set; }
        public Alvovio.Help.Database.ProductStatus Status { get; set; }
        public Alvovio.Help.Database.ProductType ProdType { get; set; }
        public string Version { get; set; }
        public int? RVersion { get; set; }
        public int? RId { get; set; }
    }
}
