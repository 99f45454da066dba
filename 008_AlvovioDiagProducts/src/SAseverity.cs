namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Severity of a security advisory, as the product records it with the advisory.
    /// </summary>
    public enum SAseverity
    {
        HIGH
    }
}
