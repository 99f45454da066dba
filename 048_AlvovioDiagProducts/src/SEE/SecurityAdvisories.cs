namespace Alvovio.Diag.Products.SEE
{
    using System.Collections.Generic;
    using Tables;

    /// <summary>The security advisories of the endpoint encryption products: the tree holds none.</summary>
    internal static class SecurityAdvisories
    {
        internal static List<SdSecurityAdvisory> List(string shortName)
        {
            return new List<SdSecurityAdvisory>();
        }
    }
}
