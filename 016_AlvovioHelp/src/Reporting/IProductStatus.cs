namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// A product's status record: the product fields only.
    /// </summary>
    public interface IProductStatus : IProductReporting
    {
    }
}
