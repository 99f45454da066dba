/*
 * Licensing report that takes its product fields from ProductReporting and adds license data.
 * Counters start at zero, NextExpWithin at null, and Features stays null until assigned.
 */
using Alvovio.Help.Database;
using System.Collections.Generic;

namespace Alvovio.Help.Reporting
{
    public class LicensingStatus : ProductReporting, ILicensingStatus
    {
        public List<LicensingStatusFeature> Features { get; set; }
        /// <summary>
        /// Defaults to None.
        /// </summary>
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
}
