namespace Alvovio.Diag.Database
{
    /// <summary>
    /// What a license quantity counts
    /// </summary>
    public enum LicenseQtyType
    {
        /// <summary>
        /// Licenses is 0 and Users 1, so a default value counts Licenses.
        /// </summary>
        Licenses,
        Users
    }
}
