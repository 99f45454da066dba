/*
 * Product reporting record extended with a scan id and a scan category.
 */
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Reporting
{
    public interface IProductScan : IProductReporting
    {
        string ScanId { get; set; }
        ProdScan.CategoryType CategoryType { get; set; }
    }
}
