/*
 * Adds a scan id and its CategoryType to the product record.
 */
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public interface IProductScan : IProductReporting
    {
        string ScanId { get; set; }
        Database.ProdScan.CategoryType CategoryType { get; set; }
    }
}
