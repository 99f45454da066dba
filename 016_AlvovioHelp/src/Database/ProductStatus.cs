/*
 * The aliases share their targets' values, so Ok, installed and Installed compare equal.
 */
namespace Alvovio.Help.Database
{
    public enum ProductStatus
    {
        Installed,
        NotInstalled,
        // names callers use
        Ok = Installed,
        installed = Installed,
        not_installed = NotInstalled
    }
}
