namespace Alvovio.Diag.Database
{
    /// <summary>
    /// Denotes whether the product is installed; determines not just displayed icon, but whether product shows at all
    /// </summary>
    public enum ProductStatus
    {
        Installed,
        NotInstalled,
        // names callers use
        INSTALLED = Installed,
        installed = Installed,
        Present = Installed,
        Exists = Installed,
        Found = Installed,
        Available = Installed,
        FileAvailable = Installed,
        InstallComplete = Installed,
        Known = Installed,
        Latest = Installed,
        Newest = Installed,
        OK = Installed,
        Ok = Installed,
        Standard = Installed,
        ABSENT = NotInstalled,
        Absent = NotInstalled,
        NotFound = NotInstalled,
        NotPresent = NotInstalled,
        NotInstalled_LT = NotInstalled,
        Uninstalled = NotInstalled,
        Unavailable = NotInstalled,
        not_installed = NotInstalled,
        /// <summary>
        /// Unknown takes one more than the member before it. Because not_installed equals
        /// NotInstalled (1), Unknown is 2, so a NotInstalled alias must stay last before it.
        /// </summary>
        Unknown,
        Other,
        Failed,
        Problem,
        Debug
    }
}
