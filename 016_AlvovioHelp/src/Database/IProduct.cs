/*
 * Describes a product by display names, short name, version and install status; DisplayNameLTID is
 * read-only, unlike the other names.
 */
namespace Alvovio.Help.Database
{
    public interface IProduct
    {
        #region Properties

        string DisplayName { get; set; }
        string DisplayNameLTID { get; }
        string DisplayNameWithVersion { get; set; }
        string ShortName { get; set; }
        ProductStatus Status { get; set; }
        string Version { get; set; }

        #endregion
    }
}
