namespace Alvovio.Help.Reporting
{
    /// <summary>
    /// The product fields of a status record, sent in the ProductStatusList ping.
    /// </summary>
    public interface IProductStatus : IProductReporting
    {
    }
}
