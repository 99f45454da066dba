/*
 * Properties a product record exposes: names, install status, product type and version; only
 * DisplayNameLTID is read-only.
 */
namespace Alvovio.Diag.Database
{
    public interface IProduct
    {

        string DisplayName { get; set; }
        string DisplayNameLTID { get; }
        string DisplayNameWithVersion { get; set; }
        string ShortName { get; set; }
        ProductStatus Status { get; set; }
        ProductType ProdType { get; set; }
        string Version { get; set; }
    }

}
