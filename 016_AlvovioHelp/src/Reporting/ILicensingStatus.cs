/*
 * Extends the product record with license kind, active flag, per-feature quantities and integer
 * counters for views, prints, reminders and clicks.
 */
using System.Collections.Generic;
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public interface ILicensingStatus : IProductReporting
    {
        bool IsActive { get; set; }
        int AddedReminder { get; set; }
        int ClickedBuy { get; set; }
        int ClickedContact { get; set; }
        int ClickedFaq { get; set; }
        int ClickedLanding { get; set; }
        List<LicensingStatusFeature> Features { get; set; }
        LicenseType LicenseType { get; set; }
        /// <summary>
        /// Nullable, so null can stand apart from zero.
        /// </summary>
        int? NextExpWithin { get; set; }
        int Printed { get; set; }
        int Viewed { get; set; }
    }
}
