using Alvovio.Diag.Database;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// A product as pings report it; fields start null or at their enum default.
    /// </summary>
    public class ProductReporting : IProductReporting
    {
        public string ShortName { get; set; }
        public Alvovio.Diag.Database.ProductStatus Status { get; set; }
        public ProductType ProdType { get; set; }
        public string Version { get; set; }
        public int? RVersion { get; set; }
        public int? RId { get; set; }
    }
}
