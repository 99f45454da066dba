/*
 * Three read-only strings: SfdcName, SfdcFamily and SfdcFamilyLTID.
 */
namespace Alvovio.Diag.Database
{
    public interface ISfdcProduct
    {
        string SfdcName { get; }
        string SfdcFamily { get; }
        string SfdcFamilyLTID { get; }

    }
}
