/*
 * Product record plus a scan id and category; CategoryType defaults to Unknown.
 */
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public class ProductScan : ProductReporting, IProductScan
    {
        public string ScanId { get; set; }
        public Database.ProdScan.CategoryType CategoryType { get; set; }
    }
}
