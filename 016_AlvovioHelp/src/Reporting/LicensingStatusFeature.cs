/*
 * One licensed feature: its name, a quantity kept as a string, and whether it counts licenses or
 * users.
 */
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public class LicensingStatusFeature
    {
        public string FeatureName { get; set; }
        public string QtyMagnitude { get; set; }
        public LicenseQtyType QtyType { get; set; }
    }
}
