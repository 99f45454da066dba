using Alvovio.Diag.Database;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// One licensed feature: QtyMagnitude is the rounded count as text, QtyType the unit it counts.
    /// </summary>
    public class LicensingStatusFeature
    {
        public string FeatureName { get; set; }
        public string QtyMagnitude { get; set; }
        public LicenseQtyType QtyType { get; set; }
    }
}
