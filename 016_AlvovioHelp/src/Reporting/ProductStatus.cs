using Alvovio.Help.Database;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// Has no members beyond the product fields; this type shares its name with the enum in
    /// Alvovio.Diag.Database.
    /// </summary>
    public class ProductStatus : ProductReporting, IProductStatus
    {
    }
}
