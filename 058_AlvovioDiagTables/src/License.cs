using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class License : TableRow<License, LicenseTbl>
    {

        #region LicenseFields

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.Product)]
        public string Product { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.ValidDays_LTH, MinDbVersion = "2.1.20")]
        public string ValidDays { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.Name_LTH)]
        public string Name { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.Version_LTH)]
        public string Version { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.StartDate_LTH)]
        public DateTime StartDate { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.EndDate_LTH)]
        public DateTime EndDate { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.Count_LTH)]
        public int? Count { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.WarnPeriod_LTH)]
        public int WarnPeriod { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.GracePeriod_LTH)]
        public int GracePeriod { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.StatusI, LicenseTbl.Fields.Status_LTHD)]
        public LicStatus Status { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.Expiry_LTH, MinDbVersion = "2.1.20")]
        public DateTime? Expiry { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.DaysLeft_LTH, MinDbVersion = "2.1.20")]
        public int? DaysLeft { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.LicenseName_LTH, MinDbVersion="2.1.27")]
        public string LicenseName { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.SerialNumber_LTH, MinDbVersion="2.1.27")]
        public string SerialNumber { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.FulfillmentID_LTH, MinDbVersion="2.1.27")]
        public string FulfillmentID { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.SerialID_LTH, MinDbVersion="2.1.27")]
        public string SerialID { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.SignDate_LTH, MinDbVersion="2.1.27")]
        public DateTime SignDate { get; set; }

        [FieldProperty(typeof(LicenseTbl), LicenseTbl.Fields.Trial_LTH, MinDbVersion = "2.1.29")]
        public bool IsTrial { get; set; }

        #endregion

        /// <summary>
        /// Higher means better. Merge keeps the license with the higher rank when statuses differ
        /// and no earlier rule applied.
        /// </summary>
        private static Dictionary<LicStatus, int> _StatusPriority = new Dictionary<LicStatus, int> {
            { LicStatus.NotLicensed, 0 },
            { LicStatus.Unknown, 1 },
            { LicStatus.LicenseExpired, 2 },
            { LicStatus.Grace, 3 },
            { LicStatus.FutureStartDate, 4 },
            { LicStatus.LicenseAboutToExpire, 5 },
            { LicStatus.SomeAboutToExpire, 6 },
            { LicStatus.LicenseValid, 7 },
        };

        /// <summary>
        /// Any of these Count values means "unlimited": null, 0, negatives like -1, the int
        /// extremes, and 999999. Since 0 is in the list, a zero count can never be told apart from
        /// unlimited. Adding a new sentinel changes IsUnlimited, AddCount and the merge ordering
        /// all at once.
        /// </summary>
        private static List<int?> _UnlimitedValues = new List<int?> { null, int.MaxValue, 999999, 0, -1, Int32.MinValue + 1, Int32.MinValue };

        // Copied fields are used to comtruct a new summary license
        private static List<Field> _MergeFields = new List<Field> {
            LicenseTbl.Count,
            LicenseTbl.DaysLeft_LTH,
            LicenseTbl.EndDate,
            LicenseTbl.Expiry_LTH,
            LicenseTbl.GracePeriod,
            LicenseTbl.StartDate,
            LicenseTbl.Status_LTHD,
            LicenseTbl.StatusI,
            LicenseTbl.ValidDays,
            LicenseTbl.Version,
            LicenseTbl.WarnPeriod,
        };

        /// <summary>
        /// Returns an ordinal value (lower is worse) for the supplied status to help
        /// determine how licenses relate to each other.
        /// </summary>
        private int _StatusOrder(LicStatus status)
        {
            int statusOrder;
            // Any status missing from the table ranks as 0, the same as NotLicensed.
            if (_StatusPriority.TryGetValue(status, out statusOrder))
                return statusOrder;
            // Fallback - the lowest priority value
            return 0;
        }

        public bool IsUnlimited { get { return _UnlimitedValues.Contains(this.Count); } }
        public bool IsPerpetual { get { return this.EndDate == DateTime.MinValue && String.IsNullOrEmpty(this.ValidDays); } }

        public bool IsActive
        {
            get
            {
                switch (this.Status)
                {
                    case LicStatus.LicenseValid:
                    case LicStatus.LicenseAboutToExpire:
                    case LicStatus.SomeAboutToExpire:
                        return true;
                }
                return false;
            }
        }

        public License()
        {
        }

        public License(License that)
        {
            this.Product = that.Product;
            this.ValidDays = that.ValidDays;
            this.Name = that.Name;
            this.Version = that.Version;
            this.StartDate = that.StartDate;
            this.EndDate = that.EndDate;
            this.Count = that.Count;
            this.WarnPeriod = that.WarnPeriod;
            this.GracePeriod = that.GracePeriod;
            this.Status = that.Status;
            this.Expiry = that.Expiry;
            this.DaysLeft = that.DaysLeft;
            this.LicenseName = that.LicenseName;
            this.SerialNumber = that.SerialNumber;
            this.FulfillmentID = that.FulfillmentID;
            this.SerialID = that.SerialID;
            this.SignDate = that.SignDate;
        }

        public void AddCount(int? count_to_add)
        {
            if (IsUnlimited)
            {
                // Unlimited licenses supersede all numbers
                return;
            }

            if (_UnlimitedValues.Contains(count_to_add))
            {
                // Adding unlimited to a number produces unlimited
                this.Count = _UnlimitedValues[0];
                return;
            }

            // Only a finite, non-sentinel count reaches this line, because both unlimited cases
            // returned above, so Value is never taken on null. Values outside the sentinel list
            // that are negative (for example -5) still add normally.
            this.Count += count_to_add.Value;

            // Numeric overflow - drop down to unlimited
            if (this.Count < 0)
                this.Count = null;
        }

        public bool IsCollected(Db db)
        {
            SqlWhere where = new SqlWhere();
            where.And(LicenseTbl.Product, SqlWhere.Operator.Equal, this.Product);
            where.And(LicenseTbl.FulfillmentID_LTH, SqlWhere.Operator.Equal, this.FulfillmentID);
            where.And(LicenseTbl.SerialID_LTH, SqlWhere.Operator.Equal, this.SerialID);
            // A null SerialNumber drops that condition, so any serial number matches.
            if (this.SerialNumber != null) { where.And(LicenseTbl.SerialNumber_LTH, SqlWhere.Operator.Equal, this.SerialNumber); }
            try { return !(Lookup(db, where) == null); }
            catch (NullReferenceException) { return false; }
        }

        public static License LookupLicense(Db db, string product, string feature)
        {
            SqlWhere where = new SqlWhere();
            where.And(LicenseTbl.Product, SqlWhere.Operator.Equal, product);
            where.And(LicenseTbl.Name, SqlWhere.Operator.Equal, feature);
            License l = (License)Lookup(db, where);
            return l;
        }

        public static List<License> LookupSummaryLicenseByProduct(Db db, string product)
        {
            SqlWhere where = new SqlWhere();
            where.And(LicenseTbl.Product, SqlWhere.Operator.Equal, product + "-Summary");
            Dictionary<string, License> seenLicenses = new Dictionary<string, License>();
            foreach (License nextLic in License.LookupList(db, where))
            {
                // Summary rows with the same Name are folded together through Merge, so duplicate
                // summary rows for one feature come back as a single license.
                if (seenLicenses.ContainsKey(nextLic.Name))
                {
                    seenLicenses[nextLic.Name] = seenLicenses[nextLic.Name].Merge(nextLic);
                }
                else
                {
                    seenLicenses[nextLic.Name] = nextLic;
                }
            }
            return new List<License>(seenLicenses.Values);
        }

        public static List<License> LookupIndividualLicensesByProduct(Db db, string product)
        {
            SqlWhere where = new SqlWhere();
            where.And(LicenseTbl.Product, SqlWhere.Operator.Equal, product);
            return new List<License>(License.LookupList(db, where));
        }

        public void SetStatusInfo()
        {
            // Calculate Expiry Date -> when the license will expire if no one is paying attention
            // Calculate Days Left -> countdown period before product stops functioning
            // Calculate Status
            Expiry = null;
            DaysLeft = null;
            Status = LicStatus.Unknown;
            DateTime now = DateTime.Now;

            // ENDDATE(MIN) ::= Perpetual
            // validDays = ENDDATE(EXPR)
            if (EndDate == DateTime.MinValue)
            {
                if (String.IsNullOrEmpty(ValidDays))
                {
                    Status = LicStatus.LicenseValid;
                }
                return;
            }

            // ENDDATE -> hidden expiry date
            Expiry = EndDate;

            // If there's a grace period, we can decrement the expiration date
            if (GracePeriod > 0)
            {
                // Expiry is the day grace begins. For example, an EndDate of the 30th with a 5-day
                // grace gives an Expiry of the 25th.
                Expiry = EndDate.AddDays(-GracePeriod);
            }

            // Normalize our grace and warning period
            int lcl_GracePeriod = Math.Max(GracePeriod, 0);
            int lcl_WarnPeriod = Math.Max(WarnPeriod, 0);

            // Days left is how many days till the license no longer works
            int lcl_DaysLeft = (EndDate.Date - now.Date).Days;
            DaysLeft = lcl_DaysLeft - lcl_GracePeriod;

            // Set the status
            if (lcl_DaysLeft < 0)
            {
                // We've expired, hard
                Status = LicStatus.LicenseExpired;
            }
            else if (lcl_DaysLeft < lcl_GracePeriod)
            {
                // We have an expired license, but there's a grace period where we keep working
                Status = LicStatus.Grace;
            }
            else if (now < StartDate)
            {
                Status = LicStatus.FutureStartDate;
            }
            else if (lcl_DaysLeft < lcl_WarnPeriod)
            {
                // License is close to expiration
                Status = LicStatus.LicenseAboutToExpire;
            }
            else
            {
                Status = LicStatus.LicenseValid;
            }

            DaysLeft -= lcl_GracePeriod;
            if (DaysLeft < 0)
            {
                // This is the number of days left till the product stops functioning,
                // we report 0 as the minimal value
                DaysLeft = 0;
            }
        }

        public void WriteAndUpdateSummary(Db db)
        {
            // Write the original individual license
            Write(db);

            // The summary rows share this table and differ only by the "-Summary" suffix on
            // Product. ClearAllForProduct and LookupSummaryLicenseByProduct depend on the same
            // suffix.
            string summaryProduct = this.Product + "-Summary";

            try
            {
                // If the summary license for this feature exists, merge it
                License summaryLicense = LookupLicense(db, summaryProduct, this.Name);
                // When no summary row exists, summaryLicense is null and this call throws
                // NullReferenceException. The catch below turns that into creating the summary
                // row. Any other null dereference inside MergeAndUpdate would also end up creating
                // a new summary row.
                summaryLicense.MergeAndUpdate(this, db);
            }
            catch (NullReferenceException)
            {
                // The summary license for this feature does not exist, create it
                new License(this) { Product = summaryProduct }.Write(db);
            }
        }

        private void MergeAndUpdate(License that, Db db)
        {
            License merged = this.Merge(that);
            // Merge may return either input or one of them mutated, so Product could be the
            // individual license's name. Resetting it keeps the update aimed at the summary row.
            merged.Product = this.Product;  // Preserve our product name
            SqlWhere where = new SqlWhere().And(LicenseTbl.Product, SqlWhere.Operator.Equal, merged.Product);
            where.And(LicenseTbl.Name, SqlWhere.Operator.Equal, merged.Name);
            // Only the columns in _MergeFields are written. FulfillmentID, SerialID, SerialNumber
            // and LicenseName built by CombineFields are not saved by this update.
            merged.Update(db, _MergeFields, where);
        }

        /// <summary>
        /// Aggregate the supplied license and return a new license that may be 
        /// completely dissimilar to the former two instances
        /// </summary>
        public License Merge(License that)
        {
            // STEP 0 ORDER LICENSES SO THAT EARLIER THE EXPIRATION DATE EARLIER 
            License earlierLicense, laterLicense;
            // From here on the two licenses are handled only as earlier and later, so the order of
            // arguments to Merge matters only through this helper.
            this.OrderLicensesByExpiration(this, that, out earlierLicense, out laterLicense);

            
            // Bug 2436 - Resolve conflicts where licenses have different fulfillment numbers but equal expiry dates
            if (earlierLicense.Status == LicStatus.LicenseExpired && laterLicense.Status == LicStatus.LicenseExpired)
            {
                // When both licenses are expired with different expiry dates, the one expiring
                // later wins outright, and counts and IDs are not combined.
                if (earlierLicense.Expiry != laterLicense.Expiry)
                {
                    return laterLicense;
                }
            }
            
            // STEP 1 UNLIMITED FEATURES SUPERSEDE LIMITED ONES
            // - SCENARIO 0: The last license is unlimited and in grace, so we use it
            if (laterLicense.IsUnlimited)
            {
                // An unlimited later license replaces the earlier one only when it is active, or
                // when both are in grace. Otherwise it falls through to the status rules below.
                if (earlierLicense.Status == LicStatus.Grace && laterLicense.Status == LicStatus.Grace)
                    return laterLicense;

                if (laterLicense.IsActive)
                    return laterLicense;
            }

            // STEP 2 CHECK STATUSES
            // - SCENARIO 1: If they are the same, merge them
            if (earlierLicense.Status == laterLicense.Status)
            {
                // These calls mutate laterLicense itself, so the instance passed in, or a cached
                // summary row, is changed as well as returned.
                laterLicense.AddCount(earlierLicense.Count);
                laterLicense.CombineFields(earlierLicense);
                return laterLicense;
            }

            // - SCENARIO 2: Mixed statuses, aggresively merge
            if (earlierLicense.IsActive && laterLicense.IsActive)
            {
                // Two active licenses with different statuses collapse into the earlier one,
                // marked SomeAboutToExpire, so the sooner expiry is the one reported.
                earlierLicense.AddCount(laterLicense.Count);
                earlierLicense.Status = LicStatus.SomeAboutToExpire;
                earlierLicense.CombineFields(laterLicense);
                return earlierLicense;
            }

            // - SCENARIO 3: Mixed statuses, different priorities, carry the highest priority
            if (this._StatusOrder(laterLicense.Status) > this._StatusOrder(earlierLicense.Status))
                return laterLicense;

            // - SCENARIO 4: Nothing better to do, keep the current one
            return earlierLicense;
        }

        private void CombineFields(License that)
        {
            this.FulfillmentID += ("," + that.FulfillmentID);
            this.LicenseName = this.LicenseName + "\r\n" + that.LicenseName;
            this.SerialID += ("," + that.SerialID);
            this.SerialNumber += ("," + that.SerialNumber);
        }

        private void OrderLicensesByExpiration(License a, License b, out License earlier, out License later)
        {
            DateTime expiration_a;
            DateTime expiration_b;

            // A missing or MinValue expiry is treated as never expiring, so perpetual licenses
            // always sort as the later one.
            expiration_a = a.Expiry ?? DateTime.MaxValue;
            expiration_b = b.Expiry ?? DateTime.MaxValue;

            if (expiration_a == DateTime.MinValue)
                expiration_a = DateTime.MaxValue;
            if (expiration_b == DateTime.MinValue)
                expiration_b = DateTime.MaxValue;

            earlier = a; later = b;
            // On equal expiry, a and b keep their order unless a is unlimited, so an unlimited
            // license is placed as the later license.
            if (expiration_a == expiration_b)
            {
                // Most associates with a piracy license will usually have a later expiration,
                // this should help bring the forwarded license to front.
                if (a.IsUnlimited) { earlier = b; later = a; }
            }
            else if (expiration_a > expiration_b)
            {
                earlier = b; later = a;
            }
        }

        public void deprecated_Update(Db db, License newlic)
        {
            bool should_update = false;

            // A new license with no end date always replaces the stored one. Otherwise the
            // replacement happens only when both have end dates and the new one ends later.
            if (newlic.EndDate == DateTime.MinValue)
            {
                should_update = true;
            }
            else
            {
                if (EndDate != DateTime.MinValue)
                {
                    // Update using license that'll live longer, so we're not obsolete sooner
                    if (EndDate.CompareTo(newlic.EndDate) < 0)
                    {
                        should_update = true;
                    }
                }
            }

            if (!should_update)
                return;

            // ENDDATE(MIN) ::= Perpetual
            newlic.deprecated_UpdateStatusInfo();

            Sql<LicenseTbl> sql = new Sql<LicenseTbl>(db);

            // Null values are written as empty strings, not as database nulls.
            if (null == newlic.Count)
                sql.AddField(LicenseTbl.Count, "");
            else
                sql.AddField(LicenseTbl.Count, newlic.Count.ToString());

            if (null == newlic.DaysLeft)
                sql.AddField(LicenseTbl.DaysLeft_LTH, "");
            else
                sql.AddField(LicenseTbl.DaysLeft_LTH, newlic.DaysLeft.ToString());

            sql.AddField(LicenseTbl.EndDate, newlic.EndDate);

            if (null == newlic.Expiry)
                sql.AddField(LicenseTbl.Expiry_LTH, "");
            else
                sql.AddField(LicenseTbl.Expiry_LTH, newlic.Expiry.ToString());

            sql.AddField(LicenseTbl.StartDate, newlic.StartDate);

            sql.AddField(LicenseTbl.GracePeriod, newlic.GracePeriod);
            sql.AddField(LicenseTbl.Status_LTHD, Enum.GetName(typeof(LicStatus), newlic.Status));
            sql.AddField(LicenseTbl.StatusI, (int)newlic.Status);
            sql.AddField(LicenseTbl.ValidDays, newlic.ValidDays);
            sql.AddField(LicenseTbl.Version, newlic.Version);
            sql.AddField(LicenseTbl.WarnPeriod, newlic.WarnPeriod);

            sql.AddField(LicenseTbl.FulfillmentID_LTH, newlic.FulfillmentID);
            sql.AddField(LicenseTbl.LicenseName_LTH, newlic.LicenseName);
            sql.AddField(LicenseTbl.SerialID_LTH, newlic.SerialID);
            sql.AddField(LicenseTbl.SerialNumber_LTH, newlic.SerialNumber);

            sql.Where.And(LicenseTbl.Product, SqlWhere.Operator.Equal, this.Product);
            sql.Where.And(LicenseTbl.Name, SqlWhere.Operator.Equal, this.Name);

            sql.Update();
        }

        public void deprecated_UpdateStatusInfo()
        {
            // Calculate Expiry Date -> when the license will expire if no one is paying attention
            // Calculate Days Left -> countdown period before product stops functioning

            DateTime expirydate = DateTime.MinValue; // Will never expire
            int days_left = -1;  // invalid
            Expiry = null;
            DaysLeft = null;
            Status = LicStatus.Unknown;

            try
            {
                if (EndDate == DateTime.MinValue) // MinValue == "unlimited" enddate
                {
                    Status = LicStatus.LicenseValid;
                    return;
                }

                // This throws if EndDate minus GracePeriod falls before MinValue. The catch below
                // swallows it, leaving the status Unknown.
                expirydate = EndDate.Subtract(new TimeSpan(GracePeriod, 0, 0, 0));

                DateTime now = System.DateTime.Now;

                if (now.CompareTo(EndDate) > 0) // EndDate already past, it's obsolete
                {
                    // This branch sets DaysLeft directly, bypassing days_left, which stays -1.
                    // DaysLeft is therefore kept as 0 rather than being reset.
                    DaysLeft = 0;
                    Status = LicStatus.LicenseExpired;
                }
                else if (now.CompareTo(expirydate) > 0)	// in Grace mode
                {
                    days_left = 0;
                    Status = LicStatus.Grace;
                }
                else
                {// license not obsolete yet
                    days_left = (EndDate.Subtract(System.DateTime.Now).Days - GracePeriod);

                    DateTime warning_date = EndDate.Subtract(new TimeSpan(WarnPeriod, 0, 0, 0));
                    // warn_date if the license would be about to expire
                    if (System.DateTime.Now.CompareTo(warning_date) > 0)
                        Status = LicStatus.LicenseAboutToExpire;
                    else
                        Status = LicStatus.LicenseValid;
                }
            }
            catch (Exception) { }

            // set values for this instance only (in case we couldn't write to db)
            if (expirydate != DateTime.MinValue)
            {
                Expiry = expirydate;
            }

            if (days_left != -1)
            {
                DaysLeft = days_left;
            }
        }

        /// <summary>
        /// Checks whether the supplied feature map holds this license's feature
        /// with a version no newer than the licensed version.
        /// </summary>
        public bool IsFor(Dictionary<string, SdVersion> features)
        {
            SdVersion feature_version = new SdVersion(SdVersion.Type.Data, this.Version);
            SdVersion expected_version;
            // The check is false when the feature is absent. A requested version equal to the
            // licensed one passes.
            return (features.TryGetValue(this.Name, out expected_version) && expected_version <= feature_version);
        }

        public int TotalDays
        {
            get
            {
                // If either Start Date and End Date are missing
                // (invalid) or one is unlimited (MaxValue), we cannot
                // calculate license duration
                if (this.StartDate == DateTime.MinValue || this.StartDate == DateTime.MaxValue)
                    return 0;

                // Duration is measured to Expiry, which is before any grace days, not to EndDate.
                if (this.Expiry == null || this.Expiry == DateTime.MinValue || this.Expiry == DateTime.MaxValue)
                    return 0;

                return (int)(this.Expiry.Value.Date - this.StartDate.Date).TotalDays;
            }
        }

        public bool ExpiredEarlierThan(DateTime d)
        {
            // A null or MinValue expiry counts as never expired, so both comparisons return false.
            if (Expiry != null && Expiry != DateTime.MinValue)
                return Expiry.Value.Date < d.Date;
            return false;
        }

        public bool ExpiredLaterThan(DateTime d)
        {
            if (Expiry != null && Expiry != DateTime.MinValue)
                return Expiry.Value.Date > d.Date;
            return false;
        }

        public bool GraceEndedEarlierThan(DateTime d)
        {
            if (this.EndDate != DateTime.MinValue)
                return this.EndDate.Date < d.Date;
            return false;
        }

        /// <summary>
        /// Compare license expiration and return the one that expires last
        /// </summary>
        public static License LaterExpirationOf(License a, License b)
        {
            if (a == null)
                return b;
            // Licenses with no expiry lose to a, and a null a always yields b, even if b is null.
            if (b == null || b.Expiry == null)
                return a;
            if (a.ExpiredEarlierThan(b.Expiry.Value))
                return b;
            return a;
        }

        public static DictionaryList<string, License> GroupBySerialNumber(IEnumerable<License> licenses, int? max_expired_days = null)
        {
            if (max_expired_days != null)
            {
                DateTime dThreshold = DateTime.Today.AddDays((double)-max_expired_days);
                // With a limit set, licenses whose expiry is more than max_expired_days before
                // today are left out. For example, with 30, anything that expired before today
                // minus 30 days is dropped.
                return licenses.ToDictionary(license => license.SerialNumber, license => !license.ExpiredEarlierThan(dThreshold));
            }
            else
            {
                return licenses.ToDictionary(license => license.SerialNumber);
            }
        }

        public static DictionaryList<string, License> GroupByFeature(IEnumerable<License> licenses)
        {
            return licenses.ToDictionary(license => license.Name);
        }

        public static void ClearAllForProduct(Db db, string product)
        {
            Sql<LicenseTbl> sql = new Sql<LicenseTbl>(db);
            sql.Where.And(LicenseTbl.Product, SqlWhere.Operator.Equal, product);
            // Both the individual rows and the summary rows for the product are deleted together.
            sql.Where.Or(LicenseTbl.Product, SqlWhere.Operator.Equal, product + "-Summary");
            sql.Delete();
        }
    }

}
