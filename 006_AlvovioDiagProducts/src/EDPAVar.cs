/*
 * Holds the string constant EDPA.InstallPath as a shared key.
 */
namespace Alvovio.Diag.Products
{
    public static class EDPAVar
    {
        public const string InstallPath = "EDPA.InstallPath";
    }
}
