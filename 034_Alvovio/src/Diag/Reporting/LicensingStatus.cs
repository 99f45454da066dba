using System.Collections.Generic;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// The licensing of one product as the licensing ping reports it (ILicensingStatus); the
    /// counters count the user's actions on its licence page.
    /// </summary>
    public class LicensingStatus : ProductReporting, ILicensingStatus
    {
        public List<LicensingStatusFeature> Features { get; set; }
        public LicenseType LicenseType { get; set; }
        public int? NextExpWithin { get; set; }
        public bool IsActive { get; set; }
        public int Viewed { get; set; }
        public int Printed { get; set; }
        public int AddedReminder { get; set; }
        public int ClickedFaq { get; set; }
        public int ClickedBuy { get; set; }
        public int ClickedContact { get; set; }
        public int ClickedLanding { get; set; }
    }

    /// <summary>
    /// The list of licensing statuses a licensing ping sends.
    /// </summary>
    public class LicensingStatusList : IJsonList<LicensingStatus>
    {
        public List<LicensingStatus> List { get; set; }
        public System.Collections.IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }
}
