using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvovio.Help;
using Alvovio.Help.UI;
using Alvovio.Help.Globals;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;
using LicenseModel = Alvovio.Diag.Tables.License;
using ProductShortName = Alvovio.Diag.Tables.SdProd.ProductShortName;

namespace Alvovio.Diag.Ui.Net3
{
    #region Data Binding Classes
    
    /// <summary>
    /// Binds data to a license panel on the Home Page.
    /// </summary>
    /// 
    [Language.Localize]
    class HomePageLicense : NotifyPropertyChanged
    {
        /// <summary>
        /// Instantiates a new HomePageLicense.
        /// </summary>
        /// <param name="product">An object representing the product.</param>
        /// <param name="licenses">The licenses found in the license database, or null if none are available.</param>
        public static HomePageLicense CreateFrom( IProductPlugin product, List<LicenseModel> licenses)
        {
            // Products that are not ILicensedProduct keep this base panel, which has no license
            // details but still gets a training link.
            var page_license = new HomePageLicense(product, null, null);

            // handle Mac / Windows products
            var licensed_product = product as ILicensedProduct;
            if (licensed_product != null)
            {
                // A null list means no license data is available, which is different from an empty
                // list that leads to the "no licenses found" panel.
                if (licenses == null)
                {
                    // license data is not present, so this product cannot support license information
                    page_license = new HomePagePlaceholderLicense(licensed_product);
                }
                else
                {
                    // Only licenses whose feature version meets the product's required version are
                    // used for meters and panels, while the expiration summary is computed from
                    // the full list.
                    var locally_licensed = licenses.FindAll(lic => IsLicensedFor(lic, licensed_product));
                    var exp_summary = LicenseExpirationSummary.Parse(licensed_product, licenses);

                    // The summary type selects the panel subclass; retail panels are replaced by
                    // an "all expired" panel once every production license is past grace.
                    switch (exp_summary.LicenseType)
                    {
                        case LicenseType.None:
                            // license cannot be found in the license database
                            page_license = new HomePageEmptyLicense(licensed_product, false);
                            break;

                        case LicenseType.Trial:
                        case LicenseType.PrereleaseTrial:
                        case LicenseType.NFR:
                            // license found is some kind of trial
                            page_license = new HomePageTrialLicense(licensed_product, locally_licensed, exp_summary);
                            break;

                        default:
                            // license are retail license
                            if (exp_summary.AllProductionLicensesPastGrace)
                            {
                                // at least one license found, but all expired
                                page_license = new HomePageEmptyLicense(licensed_product, true);
                            }
                            else
                            {
                                page_license = new HomePageRetailLicense(licensed_product, locally_licensed, exp_summary);
                            }
                            break;
                    }
                }
            }

            // display an appropriate CED Training link
            if (Enum.IsDefined(typeof(ProductShortName), page_license.ProductShortName))
            {
                switch ((ProductShortName)Enum.Parse(typeof(ProductShortName), page_license.ProductShortName))
                {
                    case Alvovio.Diag.Tables.SdProd.ProductShortName.AVE:
                    case Alvovio.Diag.Tables.SdProd.ProductShortName.NAV:
                        page_license.CEDTrainingLink = "brilero.producttraining.endpoint";
                        break;
                    case Alvovio.Diag.Tables.SdProd.ProductShortName.DCS:
                        page_license.CEDTrainingLink = "brilero.producttraining.dcs";
                        break;
                    case Alvovio.Diag.Tables.SdProd.ProductShortName.IES:
                    case Alvovio.Diag.Tables.SdProd.ProductShortName.IGA:
                    case Alvovio.Diag.Tables.SdProd.ProductShortName.IMG:
                        page_license.CEDTrainingLink = "brilero.producttraining.dlp";
                        break;
                    case Alvovio.Diag.Tables.SdProd.ProductShortName.VIP:
                        page_license.CEDTrainingLink = "brilero.producttraining.vip";
                        break;
                    default:
                        page_license.CEDTrainingLink = "brilero.producttraining";
                        break;
                }
            }

            return page_license;
        }

        static bool IsLicensedFor(LicenseModel lic, ILicensedProduct product)
        {
            var features = product.LicenseFeatures;
            SdVersion requiredFeatureVersion;
            // Licenses for features the product does not list never match.
            if (features.TryGetValue(lic.Name, out requiredFeatureVersion))
            {
                try
                {
                    // Create an SdVersion from the result row's LicenseVersion field
                    var licVersion = new SdVersion(SdVersion.Type.Unknown, lic.Version);

                    if (licVersion >= requiredFeatureVersion)
                        return true;
                }
                catch { }
            }

            return false;
        }

        [Language.LocalizeFromCollected]
        public LtStringProd ProductDisplayName { get; set; }
        public string ProductShortName { get; set; }
        public string ProductNameLTID { get; set; }
        public string ProductDisplayVersion { get; set; }
        public ProductBrand ProductBrand { get; set; }
        public SdRptTbl.StatusType LicenseStatus { get; set; }
        
        double? _ProtectionScore = null;
        public double? ProtectionScore
        {
            get { return _ProtectionScore; }
            set
            {
                _ProtectionScore = value;
                OnPropertyChanged("ProtectionScore");
            }
        }

        bool _HasProtectionScore = false;
        public bool HasProtectionScore
        {
            get { return _HasProtectionScore; }
            set
            {
                _HasProtectionScore = value;
                OnPropertyChanged("HasProtectionScore");
            }
        }
        
        [Diag.Framework.Language.Localize]
        public List<LtString> MeterCounts { get; set; }
        [DependsOn("MeterCounts")]
        public string LicenseUsage
        {
            get 
            {
                var sb = new StringBuilder();
                if (MeterCounts != null)
                {
                    foreach (var meter in MeterCounts)
                    {
                        sb.AppendDelimited(meter.Text, "\r\n");
                    }
                }
                return sb.ToString();
            }
        }

        public SdRptTbl.StatusType MaintenanceStatus { get; set; }
        public LtString MaintenanceText { get; set; }

        public System.Windows.Input.ICommand ProtectionScoreClick
        {
            get
            {
                // A new command is created on each read; it opens the report filtered to this
                // product's short name.
                return new RelayCommand(o =>
                {
                    ((AppUi)AppUi3.Current).Navigate("Report_LT", "PS|" + ProductShortName);
                });
            }
        }
        
        public string CEDTrainingLink { get; set; }

        protected HomePageLicense(IProductPlugin product, IEnumerable<LicenseModel> licenses, LicenseExpirationSummary summary)
        {
            ProductDisplayName = (LtStringProd)LtStringEx.Translate(product.DisplayName, UiProperties.Current.Iso, (DbLang)null);
            ProductShortName = product.ShortName;
            ProductBrand = product.Brand;
            ProductNameLTID = product.DisplayName;
            ProductDisplayVersion = product.InstalledVersion.ToString();

            // Base panels are filled only when both a summary and a license list are given;
            // subclasses that pass null set their own texts.
            if (summary != null && licenses != null && product is ILicensedProduct)
            {
                ParseSummary(summary, product as ILicensedProduct, licenses);
            }
        }

        void ParseSummary(LicenseExpirationSummary expsummary, ILicensedProduct product, IEnumerable<LicenseModel> licenses)
        {
            //
            // License usage
            //
            var metersummary = LicenseMeterSummary.Parse(product, licenses);
            LicenseStatus = metersummary.Status;
            // Each meter becomes a localization ID that is translated when displayed.
            MeterCounts = metersummary.MeterCounts.ConvertAll
            (
                meter => new LtString(meter.ToLTID())
            );


            //
            // License expiration
            //
            MaintenanceStatus = expsummary.Status;
            int days_left = expsummary.DaysLeft;

            // Any expired serial takes priority over upcoming expiry text, even when other
            // licenses are still active.
            if (expsummary.ExpiredCount > 0)
            {
                MaintenanceText = (LtString)(expsummary.ExpiredCount.ToString() + " Expired_LT");
            }
            else if (expsummary.NextExpirationDate == DateTime.MaxValue || expsummary.NextExpirationDate == DateTime.MinValue)
            {
                MaintenanceText = (LtString)"NeverExpires_LT";
            }
            else if (days_left <= 90)
            {
                switch (days_left)
                {
                    case 0: MaintenanceText = (LtString)"NextExpirationToday_LT"; break;
                    case 1: MaintenanceText = (LtString)"NextExpirationInOneDay_LT"; break;
                    default: MaintenanceText = (LtString)LtString.Format("NextExpirationInNDays_LT", expsummary.DaysLeft); break;
                }
            }
            else
            {
                MaintenanceText = (LtString)LtString.Format("NextExpirationDate_LT", expsummary.NextExpirationDate.ToShortDateString());
            }
        }

        internal void ReloadProtectionScore(Db db)
        {
            if (db == null)
            {
                // not available
                HasProtectionScore = false;
            }
            else
            {
                try
                {
                    // Scores are loaded each time this runs, and any lookup failure hides the
                    // score.
                    var allScores = DbVarClass<POScore>.LookupList(db, BrileRoProperties.Current.ExecutionDir);
                    var score = allScores.Find(p => p.ProductShortName == ProductShortName);

                    if (score == null || score.Status == POScore.StatusType.NotAvailable)
                    {
                        // not available
                        HasProtectionScore = false;
                    }
                    else
                    {
                        HasProtectionScore = true;

                        // Every status other than NotAvailable and Available is shown as still
                        // computing, with no number.
                        if (score.Status == POScore.StatusType.Available)
                        {
                            // usable Protection Score
                            ProtectionScore = score.Score;
                        }
                        else
                        {
                            // computing
                            ProtectionScore = null;
                        }
                    }
                }
                catch
                {
                    HasProtectionScore = false;
                }
            }
        }
    }

    /// <summary>
    /// Reports that licensing support is not implemented for this product.
    /// </summary>
    class HomePagePlaceholderLicense : HomePageLicense
    {
        public HomePagePlaceholderLicense(ILicensedProduct product)
            : base(product, null, null)
        {
        }
    }

    /// <summary>
    /// Subclasses HomePageLicense specifically for retail licenses.
    /// </summary>
    class HomePageRetailLicense : HomePageLicense
    {
        public HomePageRetailLicense(ILicensedProduct product, IEnumerable<LicenseModel> licenses, LicenseExpirationSummary summary)
            : base(product, licenses, summary)
        {
        }
    }

    /// <summary>
    /// Subclasses HomePageLicense specifically for trial and prerelease licenses.
    /// </summary>
    [Language.Localize]
    class HomePageTrialLicense : HomePageLicense
    {
        public LtString TrialLicenseType { get; set; }
        public LtString LinkText { get; set; }
        public bool IsTrial { get; set; }

        public bool IsProductClickable { get; set; }
        public bool IsProductNotClickable { get { return !IsProductClickable; } }

        public HomePageTrialLicense(ILicensedProduct product, IEnumerable<LicenseModel> licenses, LicenseExpirationSummary summary)
            : base(product, licenses, summary)
        {
            LinkText = "PurchasingOptions_LT";

            if (summary.LicenseType == LicenseType.Trial)
            {
                TrialLicenseType = LtString.Format("NDayTrialLicense_LT", summary.TrialDays);
                IsTrial = true;
                SetMaintenanceText(summary, "LicTrialEnded_LT");
            }
            else if (summary.LicenseType == LicenseType.NFR)
            {
                TrialLicenseType = "NotForResaleVersion_LT";
                SetMaintenanceText(summary, "LicHasExpired_LT");
            }
            else
            {
                TrialLicenseType = LtString.Format("NDayTemporaryLicense_LT", summary.TrialDays);
                SetMaintenanceText(summary, "LicHasExpired_LT");
            }
        }

        void SetMaintenanceText(LicenseExpirationSummary summary, string expired_text)
        {
            // With no active serial the trial is shown as ended (critical); otherwise the
            // remaining days are shown as a warning, with singular wording for exactly one day.
            if (summary.ActiveCount == 0)
            {
                MaintenanceStatus = SdRptTbl.StatusType.Critical;
                MaintenanceText = expired_text;
            }
            else
            {
                MaintenanceStatus = SdRptTbl.StatusType.Warning;
                MaintenanceText = LtString.Format("NDaysRemaining_LT", summary.DaysLeft);

                // The generic count text is set first and then replaced for the single-day case.
                if (summary.DaysLeft == 1)
                {
                    MaintenanceText = "OneDayRemaining_LT";
                }
            }
        }
    }

    /// <summary>
    /// Subclasses HomePageLicense for when the available license database
    /// contains no licenses and the chosen product does not appear to be
    /// activated.  Conditionally produces a different message if licenses
    /// exist in the database, but they're all expired.
    /// </summary>
    [Language.Localize]
    class HomePageEmptyLicense : HomePageLicense
    {
        public LtString LinkText { get; set; }
        public string   LinkUrl { get; set; }

        public HomePageEmptyLicense(ILicensedProduct product, bool show_expired)
            : base(product, new LicenseModel[0], null)
        {
            if (show_expired)
            {
                MaintenanceText = "AllLicensesExpired_LT";
                LinkText = "PurchasingOptions_LT";
                // The purchase link key is built from the product short name.
                LinkUrl = "buynow." + product.ShortName;
                LicenseStatus = SdRptTbl.StatusType.Critical;
            }
            else
            {
                MaintenanceText = "NoLicensesFound_LT";
                LinkText = "ActivatingAlvovioSoftware_LT";
                LinkUrl = "activate";
                LicenseStatus = SdRptTbl.StatusType.Warning;
            }
        }
    }
    
    #endregion
    
    #region Helper Classes

    /// <summary>
    /// Describes the number of licenses used and the number purchased
    /// as reported by a product. One of these is defined for each feature
    /// licensed by that product.
    /// </summary>
    class LicenseMeterSummary
    {
        /// <summary>
        /// Which meter is under or over the threshold, if any.
        /// </summary>
        public SdRptTbl.StatusType Status;

        /// <summary>
        /// A list of all the meters, if any.  Meters without limits are not
        /// included in this list.
        /// </summary>
        public List<MeterCount> MeterCounts;

        /// <summary>
        /// Identify whether any licenses for this product are in violation of
        /// their license usage meters.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="licenses"></param>
        public static LicenseMeterSummary Parse(ILicensedProduct product, IEnumerable<LicenseModel> licenses)
        {
            var meters = product.GetMeterCounts(product.GetApplicableProductionLicenses(licenses));
            // The status is always OK; meter counts do not affect it.
            var status = SdRptTbl.StatusType.OK;

            return new LicenseMeterSummary
            {
                Status = status,
                MeterCounts = meters
            };
        }
    }

    /// <summary>
    /// Calculates expiration statistics of the given license set.
    /// </summary>
    class LicenseExpirationSummary
    {
        /// <summary>
        /// Indicates whether these licenses are in violation of the expires flag.
        /// </summary>
        public SdRptTbl.StatusType Status;

        /// <summary>
        /// What type of license pool is represented - i.e., production, trial, etc
        /// </summary>
        public LicenseType LicenseType;

        /// <summary>
        /// The number of expired license records.
        /// </summary>
        public int ExpiredCount;

        /// <summary>
        /// The number of active license records.
        /// </summary>
        public int ActiveCount;


        /// <summary>
        /// The date of the next license expiration that will take affect.
        /// Will be DateTime.MinValue or DateTime.MaxValue if no license in the group expires.
        /// </summary>
        public DateTime NextExpirationDate;

        /// <summary>
        /// The date of the next prod license expiration that will take affect.
        /// Will be DateTime.MinValue or DateTime.MaxValue if no license in the group expires.
        /// </summary>
        public DateTime NextProdExpirationDate;

        /// <summary>
        /// How long do we have until trials expire?
        /// </summary>
        public int TrialDays;

        /// <summary>
        /// Whether or not there is at least one active temp license present.
        /// </summary>
        public bool HasActiveTemp;

        /// <summary>
        /// No chance of any production licenses having a valid grace period.
        /// </summary>
        public bool AllProductionLicensesPastGrace;


        /// <summary>
        /// Scans all licenses for the product for one or more seats, and returns
        /// a dictionary, which maps license serial number to the LicenseType for that serial number
        /// </summary>
        private static Dictionary<string, LicenseType> GetLicenseTypes(ILicensedProduct product, IEnumerable<LicenseModel> licenses)
        {
            // The type is decided per serial number over all of that serial's rows, so every row
            // sharing a serial gets the same type.
            DictionaryList<string, LicenseModel> serial_to_licenses = LicenseModel.GroupBySerialNumber(licenses);

            var ret = new Dictionary<string, LicenseType>();
            foreach (var pair in serial_to_licenses)
            {
                ret[pair.Key] = product.GetLicenseType(pair.Value);
            }

            return ret;
        }

        private static LicenseType GetLicenseType(LicenseModel lic, Dictionary<string, LicenseType> license_types)
        {
            LicenseType type;
            if (license_types.TryGetValue(lic.SerialNumber, out type))
            {
                return type;
            }
            // A serial that is missing from the map is treated as having no license type.
            return LicenseType.None;
        }

        /// <summary>
        /// Returns a new LicenseExpirationSummary, which summarizes the license expiration
        /// of a list of licenses, ordered by combination of start time and expires time.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="licenses"></param>
        public static LicenseExpirationSummary Parse(ILicensedProduct product, IEnumerable<LicenseModel> licenses)
        {
            var summary = new LicenseExpirationSummary();

            var product_licenses = product.GetApplicableProductionLicenses(licenses);
            // Production licenses win; non-production licenses are summarized only when there are
            // no production ones, and an empty result returns early with type None.
            if (product_licenses.Count == 0)
            {
                product_licenses = product.GetApplicableNonprodLicenses(licenses);
                if (product_licenses.Count == 0)
                {
                    summary.Status = SdRptTbl.StatusType.NoLicense;
                    summary.LicenseType = LicenseType.None;
                    return summary;
                }
            }

            var unexpired = new List<LicenseModel>();
            var unexpired_prod = new List<LicenseModel>();
            var time_limited = new List<LicenseModel>();
            var expired_prod = new List<LicenseModel>();
            var inactive_prod = new List<LicenseModel>();
            var inactive = new List<LicenseModel>();

            var now = DateTime.Today;

            var license_types = GetLicenseTypes(product, product_licenses);

            foreach (var lic in product_licenses)
            {
                // Active licenses
                if (lic.IsActive)
                {
                    bool is_valid = true;

                    //
                    // Are we missing the license type?  This should basically never happen.  
                    // Until we make sure of this, just handle the error somehow.
                    //
                    LicenseType type = GetLicenseType(lic, license_types);
                    switch (type)
                    {
                        // An active license whose serial has no known type is left out of every
                        // list and is not counted as active.
                        case LicenseType.None:
                            is_valid = false;
                            break;

                        case LicenseType.Production:
                            unexpired_prod.Add(lic);
                            time_limited.Add(lic);
                            break;

                        case LicenseType.PrereleaseTrial:
                            summary.HasActiveTemp = true;
                            time_limited.Add(lic);
                            break;
                    }

                    if (is_valid)
                    {
                        unexpired.Add(lic);
                    }
                }
                // Everything else, could be expired dates or inactive installations
                else
                {
                    bool is_valid = true;

                    switch (GetLicenseType(lic, license_types))
                    {
                        // Untyped inactive licenses are left out of the expired count as well.
                        case LicenseType.None:
                            is_valid = false;
                            break;

                        case LicenseType.Production:
                            expired_prod.Add(lic);

                            // at least a shot of being valid
                            if (!lic.GraceEndedEarlierThan(now))
                            {
                                inactive_prod.Add(lic);
                            }

                            break;
                    }

                    if (is_valid) inactive.Add(lic);
                }
            }

            if (unexpired.Count > 0)
            {
                // No active production license but active time-limited ones: the latest expiry is
                // shown, because the product stays usable until the last of them ends.
                if (unexpired_prod.Count == 0 && time_limited.Count > 0)
                {
                    // If this suite currently does not have any unexpired production licenses, the suite is in its later trial period.
                    // Since we only want to show the end date of the last trial license to be featured in the grid, find the end date of the last trial license and display that instead of the next expiration date.
                    summary.NextExpirationDate = GetLastExpirationDate(time_limited);
                }
                else
                {
                    //
                    // Close to expiry?  Only use production dates if we have one
                    //
                    summary.NextExpirationDate = GetNextExpirationDate(unexpired);
                }
            }
            else
            {
                summary.NextExpirationDate = DateTime.MinValue;
            }

            if (unexpired_prod.Count > 0)
            {
                summary.NextProdExpirationDate = GetNextExpirationDate(unexpired_prod);
            }
            else
            {
                summary.NextProdExpirationDate = DateTime.MinValue;
            }



            // Difficult cases: 
            // 1) zero unexpired licenses, but expired trial licenses exist & currently inactive production / 
            // 2) zero unexpired licenses, but standard inactive licenses exist


            if (unexpired.Count == 0)
            {
                summary.Status = SdRptTbl.StatusType.ExpiredRed;
            }
            else if (inactive_prod.Count > 0)
            {
                // More licenses?  Maybe the features are still available, with additional licenses.
                if (AllFeaturesStillActive(unexpired_prod, inactive_prod))
                {
                    summary.Status = SdRptTbl.StatusType.ExpiringSoon;
                }
                else
                {
                    summary.Status = SdRptTbl.StatusType.ExpiredRed;
                }
            }
            else if (summary.DaysLeft < 30)
            {
                summary.Status = SdRptTbl.StatusType.ExpiringSoon;
            }
            else if (summary.DaysLeft < 90)
            {
                summary.Status = SdRptTbl.StatusType.ExpiringNotSoon;
            }
            else
            {
                summary.Status = SdRptTbl.StatusType.NoExpirationDate;
            }

            {
                // Figure out the license type
                int trial_days;
                summary.LicenseType = product.GetOverallLicenseType(product_licenses, out trial_days);
                summary.TrialDays = trial_days;

                // Count the active vs. expired licenses
                summary.ExpiredCount = CountUniqueSerials(inactive);
                summary.ActiveCount = CountUniqueSerials(unexpired);

                // Indicate a fully expired product for both prod + non-prod licenses
                summary.AllProductionLicensesPastGrace = time_limited.Count == 0 && inactive_prod.Count == 0 && expired_prod.Count > 0;
            }

            return summary;
        }

        /// <summary>
        /// Returns the date before which any licenses are expired.
        /// </summary>
        static DateTime GetNextExpirationDate(IEnumerable<LicenseModel> licenses)
        {
            var earliest = DateTime.MaxValue;

            foreach (var lic in licenses)
            {
                // Only active licenses count. Without any, MaxValue is returned, which later reads
                // as "never expires".
                if (lic.IsActive && lic.ExpiredEarlierThan(earliest))
                {
                    earliest = lic.Expiry.Value;
                }
            }

            return earliest;
        }


        /// <summary>
        /// Returns the date before which all licenses are expired.
        /// </summary>
        static DateTime GetLastExpirationDate(IEnumerable<LicenseModel> licenses)
        {
            var latest = DateTime.MinValue;

            foreach (var lic in licenses)
            {
                // Only active licenses count. Without any, MinValue is returned, which later reads
                // as "never expires".
                if (lic.IsActive && lic.ExpiredLaterThan(latest))
                {
                    latest = lic.Expiry.Value;
                }
            }

            return latest;
        }

        // Determine if the features from the active licenses are a superset of the features
        // from the inactivelicenses.
        static bool AllFeaturesStillActive(IEnumerable<LicenseModel> active, IEnumerable<LicenseModel> expired)
        {
            Set<string> enableFeaturesActive = new Set<string>();
            foreach (LicenseModel l in active)
            {
                enableFeaturesActive.Add(l.Name);
            }

            // Features are compared by license name alone; an empty expired set returns true.
            foreach (LicenseModel l in expired)
            {
                if (!enableFeaturesActive.Contains(l.Name))
                {
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Counts the number of unique license serial numbers within this batch of licenses.
        /// </summary>
        static int CountUniqueSerials(IEnumerable<LicenseModel> licenses)
        {
            // Several rows can share one serial, so counts are of serials, not rows.
            return LicenseModel.GroupBySerialNumber(licenses).Count;
        }

        public int DaysLeft
        {
            get
            {
                if (NextExpirationDate == DateTime.MinValue ||
                    NextExpirationDate == DateTime.MaxValue)
                {
                    // MinValue and MaxValue mark "no expiry", so they count as unlimited days and
                    // fall into the "no expiration date" status band.
                    return int.MaxValue;
                }

                // Whole days from today to the expiry date, never negative. Example: expiry on the
                // 10th viewed on the 7th gives 3; an expiry already past gives 0.
                return Math.Max(0, (int) (NextExpirationDate.Date - DateTime.Today).TotalDays);
            }
        }
    }

    public class MemoryGaugeItem : GaugeItem
    {
        System.Diagnostics.PerformanceCounter _MemCounter;
        long _MemTotalBytes = 0;

        public MemoryGaugeItem()
        {
            Name = "Memory_LT";
            Value = 0;
            WarningThreshold = 90;
            ErrorThreshold = 95;

            // Creating the performance counter is moved off the constructing thread; if it fails,
            // the counter stays null and the gauge shows no usage.
            Framework.SdBackgroundWorker.Do(delegate()
            {
                try
                {
                    if (_MemCounter == null)
                    {
                        _MemCounter = new System.Diagnostics.PerformanceCounter("Memory", "Available Bytes");
                    }
                }
                catch { _MemCounter = null; }
            });
        }

        internal void Update()
        {
            try
            {
                // Total physical memory is read from the database once and cached; a zero total
                // means it is looked up again on the next update, and it is never divided by.
                if (_MemTotalBytes == 0)
                {
                    using (Db cdb = Framework.App.Current.Sdb.OpenDb())
                    {
                        var mem = DbVarClass<Os.Memory>.Lookup(cdb, Framework.App.Current.ExecutionDir);
                        _MemTotalBytes = (long)mem.TotalPhys;
                    }
                }

                // The counter is created on a background worker, so it may still be null here; the
                // gauge then keeps its previous value until a later update.
                if (_MemCounter != null)
                {
                    var val = _MemCounter.NextSample();

                    var free = val.RawValue;
                    if (free >= 0 &&
                        _MemTotalBytes > 0)
                    {
                        // Free percentage is rounded to the nearest whole number by adding half
                        // the total before the integer divide. Example: 3,000 free of 8,000 total
                        // gives (300000 + 4000) / 8000 = 38.
                        var freepct = ((free * 100) + (_MemTotalBytes / 2)) / _MemTotalBytes;

                        // The counter and the total come from different sources, so free bytes can
                        // exceed the recorded total; clamping keeps the used percentage within
                        // 0..100.
                        freepct = freepct.Constrain(0, 100);

                        var usedpct = (int)(100 - freepct);
                        // Value and Detail are assigned only when they change, so no change
                        // notification is raised for an unchanged reading.
                        if (usedpct != Value)
                            Value = usedpct;

                        string detail = LtString.Format("BytesFree_LT", Framework.SdConvert.FormatSize(free));
                        if (detail != Detail)
                            Detail = detail;
                    }
                }
            }
            catch { }
        }
    }

    public abstract class SupportResource : NotifyPropertyChanged
    {
        public object Icon { get; set; }
        public string Name { get; set; }
        public string ToolTip { get; set; }
        protected Tables.BrileRoLink.Key Key;
        public bool SpecificProductsOnly { get; set; }
        public bool IsTrainingLink { get; set; }

        ProductBrand Brand;
        public bool IsVisible
        {
            get
            {
                // Visibility is read each time from the current UI brand settings, and the handler
                // below raises the change notification when those settings change.
                return UiProperties.Current.IsUiProductDisplayed(Brand);
            }
        }

        /// <summary>
        /// The brand defaults to -1, which is not checked here; the result depends on what
        /// IsUiProductDisplayed returns for it.
        /// </summary>
        public SupportResource(object icon, string name, string tooltip, Tables.BrileRoLink.Key key, ProductBrand brand = (ProductBrand)(-1))
        {
            Icon = icon;
            Name = name;
            ToolTip = tooltip;
            Key = key;
            Brand = brand;
            // Subscribing to the shared UiProperties instance keeps this object referenced for as
            // long as that instance lives, because the handler is never removed.
            UiProperties.Current.PropertyChanged += UiBrandChanged;
        }

        void UiBrandChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("IsVisible");
        }

        public abstract System.Windows.Input.ICommand Clicked { get; }
    }
    #endregion
}
