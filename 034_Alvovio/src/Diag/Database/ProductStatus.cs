namespace Alvovio.Diag.Database
{
    /// <summary>
    /// Denotes whether the product is installed; determines not just displayed icon, but whether product shows at all
    /// </summary>
    public enum ProductStatus
    {
        Installed,
        NotInstalled
    }
}
