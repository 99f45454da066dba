/*
 * Says whether a licensed quantity counts licenses or users; Licenses is zero and the default.
 */
namespace Alvovio.Help.Database
{
    public enum LicenseQtyType
    {
        Licenses,
        Users
    }
}
