/*
 * Licensing status record for one product: features, license type, an expiry value, an active
 * flag, and integer counters for views, prints, reminders and clicks.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Reporting
{
    public interface ILicensingStatus : IProductReporting
    {
        List<LicensingStatusFeature> Features { get; set; }
        LicenseType LicenseType { get; set; }
        /// <summary>
        /// Nullable, so having no value can be told apart from zero.
        /// </summary>
        int? NextExpWithin { get; set; }
        bool IsActive { get; set; }
        int Viewed { get; set; }
        int Printed { get; set; }
        int AddedReminder { get; set; }
        int ClickedFaq { get; set; }
        int ClickedBuy { get; set; }
        int ClickedContact { get; set; }
        int ClickedLanding { get; set; }
    }
}
