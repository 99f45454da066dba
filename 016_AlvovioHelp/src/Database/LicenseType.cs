/*
 * License kinds; None is zero, so an unset LicenseType reads as None.
 */
namespace Alvovio.Help.Database
{
    public enum LicenseType
    {
        None,
        Normal,
        Trial,
        Temporary,
        NFR
    }
}
