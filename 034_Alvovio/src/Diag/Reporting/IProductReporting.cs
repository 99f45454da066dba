/*
 * Product fields shared by reporting records; RVersion and RId are nullable integers, so they may
 * be unset.
 */
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Reporting
{
    public interface IProductReporting
    {
        string ShortName { get; set; }
        Alvovio.Diag.Database.ProductStatus Status { get; set; }
        ProductType ProdType { get; set; }
        string Version { get; set; }
        int? RVersion { get; set; }
        int? RId { get; set; }
    }
}
