using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    /// <summary>
    /// Has no members beyond the product fields; this type shares its name with the enum in
    /// Alvovio.Help.Database.
    /// </summary>
    public class ProductStatus : ProductReporting, IProductStatus
    {
    }
}
