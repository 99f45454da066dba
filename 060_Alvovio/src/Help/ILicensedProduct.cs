/*
 * Product plug-in for licensing. It filters a caller-supplied license set down to those that apply
 * to the product, splits them into production and non-production, and derives a license type and
 * meter counts. CollectLicenses writes license data into a database.
 */
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;

namespace Alvovio.Help
{
    public interface ILicensedProduct : IProductPlugin
    {
        bool IsLicensable { get; }
        List<string> LicenseDirectories { get; }
        Dictionary<string, SdVersion> LicenseFeatures { get; }
        List<MeterCount> GetMeterCounts(List<License> licenses);
        Alvovio.Diag.Database.LicenseType GetLicenseType(IEnumerable<License> licenses);
        /// <summary>
        /// This overload also returns a day count through the out parameter; the plain overload
        /// above returns only the type.
        /// </summary>
        Alvovio.Diag.Database.LicenseType GetLicenseType(IEnumerable<License> licenses, out int days);
        Alvovio.Diag.Database.LicenseType GetOverallLicenseType(IEnumerable<License> licenses);
        Alvovio.Diag.Database.LicenseType GetOverallLicenseType(IEnumerable<License> licenses, out int days);
        List<License> GetApplicableLicenses(IEnumerable<License> licenses);
        /// <summary>
        /// The production and non-production variants narrow the same input that
        /// GetApplicableLicenses takes.
        /// </summary>
        List<License> GetApplicableProductionLicenses(IEnumerable<License> licenses);
        List<License> GetApplicableNonprodLicenses(IEnumerable<License> licenses);
        void CollectLicenses(Db db);
    }
}
