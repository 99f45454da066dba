/*
 * Provides the base classes for product plugins, which record a product's scan state in the
 * database and pick out which of its licenses to report. ProductWrite.Load opens a database and
 * begins a transaction. Inside it, it calls CollectProduct, then Write (recognized versions,
 * advisories, the product row, a status ping and every scan), then FindLicenses.
 * LicensedProductWrite adds license handling: licenses are grouped by serial number and each group
 * gets one type from GetLicenseType, built on the subclass's ClassifyKey. The production and
 * non-production selectors then drop future keys and prefer active ones. Its CollectLicenses ends
 * the open transaction around each license-file command and begins a new one afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using Alvovio.Help;
using Alvovio.Help.DC;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;
using Win = Alvovio.Diag.Framework.Win;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag
{
    /// <summary>
    /// Subclasses supply ClassifyKey, LicenseFeatures and GetMeterCounts; everything else here is
    /// built from those and from the License helpers.
    /// </summary>
    abstract public class LicensedProductWrite : ProductWrite, ILicensedProduct
    {
        public abstract Dictionary<string, Framework.SdVersion> LicenseFeatures { get; }
        /// <summary>
        /// Copies the input into a new list and drops every license whose IsFor check against
        /// LicenseFeatures fails, so the caller's sequence is left unchanged.
        /// </summary>
        public List<License> GetApplicableLicenses(IEnumerable<License> licenses)
        {
            List<License> returns = new List<License>(licenses);
            returns.RemoveAll((license) => !license.IsFor(this.LicenseFeatures));
            return returns;
        }

        public List<License> GetApplicableProductionLicenses(IEnumerable<License> licenses)
        {
            List<License> production = new List<License>();
            List<License> offline = new List<License>();
            // Each serial number's keys are classified as one group, so all keys of a serial land
            // in the same bucket; groups typed Eval, DemoProd or None are dropped here.
            DictionaryList<string, License> licenseKeysBySerial = License.GroupBySerialNumber(this.GetApplicableLicenses(licenses));
            foreach (List<License> keys in licenseKeysBySerial.Values)
            {
                switch (this.GetLicenseType(keys))
                {
                    case Alvovio.Diag.Database.LicenseType.Maintenance:
                        production.AddRange(keys);
                        break;
                    case Alvovio.Diag.Database.LicenseType.Offline:
                        offline.AddRange(keys);
                        break;
                }
            }

            // DateTime.Today has no time part, so a key starting today is kept and only keys
            // starting tomorrow or later are removed.
            DateTime dToday = DateTime.Today;
            // Don't report future licenses
            production.RemoveAll(key => key.StartDate > dToday);
            offline.RemoveAll(key => key.StartDate > dToday);

            // prefer to return active licenses over expired licenses
            List<License> activeProudctionKeys = production.FindAll(license => license.IsActive);
            // Splits production and offline keys by IsActive; acceptableProductionKeys holds the
            // production keys for which GraceEndedEarlierThan(today) is true.
            List<License> graceOnlyProductionKeys = production.FindAll(license => !license.IsActive);
            List<License> activeOfflineKeys = offline.FindAll(license => license.IsActive);
            List<License> graceOnlyOfflineKeys = offline.FindAll(license => !license.IsActive);
            List<License> acceptableProductionKeys = production.FindAll(license => license.GraceEndedEarlierThan(dToday));

            // Any active key of either kind, or any inactive production key, means inactive
            // offline keys are never shown.
            if ((activeProudctionKeys.Count + activeOfflineKeys.Count) > 0 || graceOnlyProductionKeys.Count > 0)
            {
                // display Active licenses or Expired Licenses, but not any grace or expired offline licenses to avoid confusion
                // for Feature/Product specific licenses, only production licenses will be collected.
                graceOnlyOfflineKeys.Clear();
            }

            // getting the expired licenses that we wish to show
            License latest_temp = null;
            // Folds the remaining inactive offline keys down to the one with the later expiration;
            // latest_temp stays null when that list is empty.
            graceOnlyOfflineKeys.ForEach(temp => latest_temp = License.LaterExpirationOf(temp, latest_temp));

            // don't display expired production grace keys if there is an active or expired key of another status, or if there are any expired offline keys
            if (activeProudctionKeys.Count > 0 || latest_temp != null || graceOnlyProductionKeys.Count != acceptableProductionKeys.Count)
            {
                production.RemoveAll(license => license.GraceEndedEarlierThan(dToday));
            }

            // Result order is production keys, then active offline keys, then at most one inactive
            // offline key.
            production.AddRange(activeOfflineKeys);
            if (latest_temp != null)
            {
                production.Add(latest_temp);
            }
            return production;
        }

        /// <summary>
        /// Eval groups feed nonprod and DemoProd groups feed prod; every other type is ignored.
        /// </summary>
        public List<License> GetApplicableNonprodLicenses(IEnumerable<License> licenses)
        {
            List<License> nonprod = new List<License>();
            List<License> prod = new List<License>();
            DictionaryList<string, License> licenseKeysBySerial = License.GroupBySerialNumber(this.GetApplicableLicenses(licenses));
            foreach (List<License> keys in licenseKeysBySerial.Values)
            {
                switch (this.GetLicenseType(keys))
                {
                    case Alvovio.Diag.Database.LicenseType.Eval:
                        nonprod.AddRange(keys);
                        break;
                    case Alvovio.Diag.Database.LicenseType.DemoProd:
                        prod.AddRange(keys);
                        break;
                }
            }

            DateTime dToday = DateTime.Today;
            // Don't report future licenses
            nonprod.RemoveAll(key => key.StartDate > dToday);
            prod.RemoveAll(key => key.StartDate > dToday);

            List<License> working = new List<License>(prod);
            // One active DemoProd key is enough to discard every Eval key.
            if(working.TrueForAny(license => license.IsActive))
            {
                nonprod.Clear();
            }
      
            working.AddRange(nonprod);

            License latest = null;
            // Picks the key with the later expiration across both kinds, then keeps only keys
            // sharing its serial number. Example: a DemoProd serial A expiring later than an Eval
            // serial B leaves only A's keys. Empty input returns an empty list.
            working.ForEach(lic => latest = License.LaterExpirationOf(lic, latest));
            if(latest != null)
            {
                working.RemoveAll(lic => lic.SerialNumber != latest.SerialNumber);
            }
             
            return working;
        }

        #region ILicensedProduct Members

        // Null has a special meaning - no license directories allowed. Empty list means the same as {}.
        public virtual List<string> LicenseDirectories { get { return null; } }

        // Whether it makes sense for us to scan for a related license at all. 
        // (if the product is identified by a license file, that license is by definition what we seek)
        public virtual bool IsLicensable { get { return true; } }

        /// <summary>
        /// Same classification, with the day count discarded.
        /// </summary>
        public LicenseType GetLicenseType(IEnumerable<License> license_keys)
        {
            int days;
            return this.GetLicenseType(license_keys, out days);
        }

        /// <summary>
        /// A group is None unless a key classifies as one of the four types. Priority is Eval, then
        /// Offline, then DemoProd, then Maintenance. days is TotalDays of the latest-expiring key
        /// of the winning type and stays 0 for Maintenance.
        /// </summary>
        public virtual LicenseType GetLicenseType(IEnumerable<License> license_keys, out int days)
        {

            bool bIsValid = false;
            License latest_key_eval_prod = null;
            License latest_key_eval = null;
            License latest_key_demo_prod = null;
            days = 0;
            foreach (License key in license_keys)
            {
                switch (this.ClassifyKey(key))
                {
                    case LicenseType.Maintenance: bIsValid = true; break;
                    case LicenseType.Eval:
                        bIsValid = true;
                        latest_key_eval_prod = License.LaterExpirationOf(latest_key_eval_prod, key); break;
                    case LicenseType.Offline:
                        bIsValid = true;
                        latest_key_eval = License.LaterExpirationOf(latest_key_eval, key); break;
                    case LicenseType.DemoProd:
                        bIsValid = true;
                        latest_key_demo_prod = License.LaterExpirationOf(latest_key_demo_prod, key); break;
                }
            }
            if (!bIsValid)
                return LicenseType.None;

            if (latest_key_eval_prod != null)
            {
                days = latest_key_eval_prod.TotalDays;
                return LicenseType.Eval;
            }
            else if (latest_key_eval != null)
            {
                days = latest_key_eval.TotalDays;
                return LicenseType.Offline;
            }
            else if (latest_key_demo_prod != null)
            {
                days = latest_key_demo_prod.TotalDays;
                return LicenseType.DemoProd;
            }
            return LicenseType.Maintenance;
        }

        protected abstract LicenseType ClassifyKey(License license);

        public LicenseType GetOverallLicenseType(IEnumerable<License> licenses)
        {
            int days;
            return GetOverallLicenseType(licenses, out days);
        }

        /// <summary>
        /// An empty input is None. If any serial group is Maintenance, the result is Maintenance
        /// whatever else is present. Otherwise the result and days come from the group owning the
        /// latest expiry, where a perpetual key counts as the maximum date. Ties keep the earlier
        /// group because the comparison is strict. Non-perpetual keys without an expiry are
        /// skipped, so groups made only of such keys never set the result.
        /// </summary>
        public LicenseType GetOverallLicenseType(IEnumerable<License> licenses, out int days)
        {
            days = 0;
            Dictionary<string, List<License>> keysBySerial = License.GroupBySerialNumber(licenses);
            if (keysBySerial.Count == 0)
                return LicenseType.None;
            DateTime? latest = DateTime.MinValue;
            LicenseType ret_licensestatus = LicenseType.None;
            bool bInvalid = false;
            foreach (List<License> keys in keysBySerial.Values)
            {
                int ndays = 0;
                LicenseType licensestatus = GetLicenseType(keys, out ndays);
                if (licensestatus != LicenseType.None)
                {
                    if (licensestatus == LicenseType.Maintenance)
                    {
                        bInvalid = true;
                    }
                    foreach (License key in keys)
                    {
                        // Every perpetual key overwrites the result, so the last perpetual key
                        // seen wins, and no dated key can beat it afterwards.
                        if (key.IsPerpetual)
                        {
                            latest = DateTime.MaxValue;
                            ret_licensestatus = licensestatus;
                            days = ndays;
                        }
                        else
                        {
                            if (!key.Expiry.HasValue)
                                continue;
                            if (latest.HasValue)
                            {
                                if (latest.Value < key.Expiry.Value)
                                {
                                    latest = key.Expiry.Value;
                                    ret_licensestatus = licensestatus;
                                    days = ndays;
                                }
                            }
                            else
                            {
                                latest = key.Expiry.Value;
                                ret_licensestatus = licensestatus;
                                days = ndays;
                            }
                        }
                    }
                }
            }
            if (bInvalid)
            {
                return LicenseType.Maintenance;
            }

            return ret_licensestatus;
        }

        public abstract List<MeterCount> GetMeterCounts(List<License> licenses);

        /// <summary>
        /// Shared by all instances and pre-incremented, so the first command issued uses the suffix
        /// 2 and each later call a new number.
        /// </summary>
        static private int _CollectLicenseCount = 1;
        /// <summary>
        /// Does nothing unless the product is installed. Scans the default license directory first,
        /// then each directory in LicenseDirectories, where null counts as none. The Set drops
        /// duplicate entries, and an exception while enumerating the list keeps the directories
        /// gathered so far.
        /// </summary>
        public void CollectLicenses(Db db)
        {
            Set<string> dirs = new Set<string>();
            if (this.IsInstalled)
            {
                CollectLicenses(db, Win.Slic.GetDefaultDir());
                try
                {
                    foreach (string dir in this.LicenseDirectories ?? new List<string>())
                    {
                        dirs.Add(dir);
                    }
                }
                catch
                { }
            }
            foreach (string dir in dirs)
            {
                CollectLicenses(db, dir);
            }
        }

        /// <summary>
        /// A null directory is ignored. Any failure is logged rather than rethrown, so one bad
        /// directory does not stop the others.
        /// </summary>
        private void CollectLicenses(Db db, string dir)
        {
            if (dir == null)
                return;

            try
            {
                ScLicenseFiles license_files = new ScLicenseFiles();
                // Requests every .slf file directly inside dir, for any product.
                license_files.Items.Add(new ScLicenseFile
                {
                    SystemView = SystemView.SoftwarePlatform,
                    ExpandBy = ExpandBy.C_D_N_and_V,
                    Path = dir + "\\*.slf"
                });
                license_files.SetForProduct("*");

                // The open transaction is ended before the command runs. The finally block begins
                // a new one even if the command throws, so the caller still has a transaction to
                // end.
                Sql.TransactionEnd(db);
                try
                {
                    license_files.DirectCmd(new ObjectName(), "*-" + (++_CollectLicenseCount), null);
                }
                finally
                {
                    Sql.TransactionBegin(db);
                }
            }
            catch (Exception x) { x.ReportTo(ReportException.To.Log, db); }
        }

        #endregion
    }

    /// <summary>
    /// Holds the product row fields, mapped to SdProdTbl columns by FieldProperty. Db and
    /// FileInfoCollector are only set while Load or Reload is running.
    /// </summary>
    abstract public class ProductWrite : IProductPlugin
    {
        #region _object
        private ReportSortMethod _Sortby;
        public List<ProductScan> ScanList { get; private set; }
        public IFileInfoCollector FileInfoCollector { get; private set; }
        public Db Db { get; set; }
        /// <summary>
        /// The enum's default value means "unset" and reads back as StatusOnly, so setting SortBy
        /// to the default has the same effect.
        /// </summary>
        public ReportSortMethod SortBy
        {
            get
            {
                if (_Sortby != default(ReportSortMethod))
                    return _Sortby;
                return ReportSortMethod.StatusOnly;
            }
            set { _Sortby = value; }
        }
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RowId)]
        public long RowId { get; set; }
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.TypeI, SdProdTbl.Fields.Type_LTH)]
        abstract public ProductType Type { get; set; }
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.IsDisplayed)]
        abstract public bool IsDisplayed { get; set; }
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.Name_LTHD)]
        abstract public string Name { get; set; }
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.ShortName)]
        abstract public string ShortName { get; set; }
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.Source)]
        abstract public ObjectName Source { get; set; }
        abstract public Assembly Assembly { get; }
        abstract public List<string> ProductFileXml { get; }

        protected SdVersion _InstalledVersion = null;
        string _Version = null;
        /// <summary>
        /// Changes only through the Version setter or subclasses writing the protected field.
        /// </summary>
        public virtual SdVersion InstalledVersion
        {
            get { return this._InstalledVersion; }
        }
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.Version_LTH)]
        public string Version
        {
            get { return this._Version; }
            // The raw string is always stored. InstalledVersion becomes null for a null or empty
            // value and also when parsing throws, which makes IsInstalled false.
            set
            {
                this._Version = value;
                try
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        // queried, but not found or wrong version
                        this._InstalledVersion = null;
                    }
                    else
                    {
                        this._InstalledVersion = new SdVersion(SdVersion.Type.Auto, value);
                    }
                }
                catch
                { this._InstalledVersion = null; }
            }
        }

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RVersion, MinDbVersion = "2.1.22")]
        public int? RVersion { get; set; }	   //BuildID (R in repair release)
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.RId, MinDbVersion = "2.1.22")]
        public int? RId { set; get; }		   // BuildID (ID number)

        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.StatusI, SdProdTbl.Fields.Status_LTHD)]
        public ProductStatus Status { get; set; }
        
        [FieldProperty(typeof(SdProdTbl), SdProdTbl.Fields.VarClassUID)]
        public long VarClassUID { get; set; }
        #endregion

        /// <summary>
        /// A new product starts as not installed with no build numbers.
        /// </summary>
        public ProductWrite()
        {
            ScanList = new List<ProductScan>();
            Status = ProductStatus.NotInstalled;
            RVersion = null;
            RId = null;
        }

        #region IProductPlugin Members

        virtual public void OnInit() { }

        virtual public void CollectProduct() { }

        /// <summary>
        /// Needs both an Installed status and a version that parsed; an Installed status with an
        /// unparsable version still reads as not installed.
        /// </summary>
        virtual public bool IsInstalled
        {
            get { return this.Status == ProductStatus.Installed && this._InstalledVersion != null; }
        }

        virtual public bool QuickIsInstalled()
        {
            return this.IsInstalled;
        }

        virtual public void ReadProduct() { }

        virtual public ProductBrand Brand { get { return ProductBrand.Any; } }
        virtual public string DisplayName { get { return this.Name ?? this.ShortName; } }
        virtual public string FamilyName { get { return this.DisplayName; } }
        virtual public string ShortDisplayName { get { return this.DisplayName; } }

        virtual public IEnumerable<Type> Extensions { get { return new Type[] { }; } }

        virtual public ProductDataCollectionType DataCollectionDefault { get { return ProductDataCollectionType.Full; } }

        private bool _inited = false;
        /// <summary>
        /// The flag is set before OnInit runs, so an OnInit that throws is reported to the user
        /// once and never retried.
        /// </summary>
        public void Init(ObjectName source)
        {
            if (!_inited)
            {
                _inited = true; // so that we won't run this twice                
                try
                {
                    OnInit();
                }
                catch (Exception x)
                {
                    x.ReportToUser(null, true);
                }
            }
        }
        /// <param name="assemblyname"> Friendly name of the assembly </param>
        /// <param name="fqtype"> Fuly qualified name of the type that is to be created </param>
        protected T CreateUi<T>(string assemblyname, string fqtype) where T : class
        {
            try
            {
                // Loads the named assembly from the application's execution directory. An unknown
                // type, or any failure to load, construct or cast, returns null instead of
                // throwing.
                Assembly asm = VerifiedAssembly.LoadFrom(Path.Combine(App.Current.ExecutionDir, assemblyname));
                Type t = asm.GetType(fqtype);
                if (t != null)
                {
                    return (T)Activator.CreateInstance(t);
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Same as the overload above, but passes parameters to the matching constructor; a failed
        /// match also yields null.
        /// </summary>
        protected T CreateUi<T>(string assemblyname, string fqtype, params object[] parameters) where T : class
        {
            try
            {
                Assembly asm = VerifiedAssembly.LoadFrom(Path.Combine(App.Current.ExecutionDir, assemblyname));
                Type t = asm.GetType(fqtype);
                if (t != null)
                {
                    return (T)Activator.CreateInstance(t, parameters);
                }
            }
            catch
            {

            }
            return null;
        }
		virtual public IEnumerable<CategoryType> CategoriesWithAdvancedScanOptions { get { return new CategoryType[] { }; } }
        virtual public bool HasAdvancedDebugOptions { get { return false; } }
        virtual public bool HasDebugLogging { get { return false; } }
        virtual public IAdvancedScanOptionsUi CreateAdvancedScanOptionsUi()
        {
            return null;
        }

        virtual public IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi()
        {
            return null;
        }
		
		 virtual public DebugModel CurrentDebugSettings { get { return null; } }

        virtual public void DisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories)
        {

        }
        virtual public void ScanDone(UiDotNetType dotNet, IEnumerable<CategoryType> categories)
        {
        }

        /// <summary>
        /// Creates a new instance of the first Extensions type assignable to T, through its
        /// parameterless constructor, on every call. With no match it returns default(T), which is
        /// null for reference types.
        /// </summary>
        virtual public T GetExtension<T>()
        {
            foreach (Type type in this.Extensions)
            {
                if (typeof(T).IsAssignableFrom(type))
                {
                    return (T)Activator.CreateInstance(type);
                }
            }
            return default(T);
        }
        /// <summary>
        /// Skipped when there is no current database source. Db is the using variable, so
        /// CollectProduct, Write and FindLicenses all see the open database. Errors are reported to
        /// the user, and the transaction is ended in finally. Db is disposed at the end of the
        /// using block and cleared afterwards.
        /// </summary>
        public virtual void Load(ObjectName source)
        {
            if (BrileRo.Current != null && BrileRo.Current.Sdb != null)
                using (Db = BrileRo.Current.Sdb.OpenDb(this.Source))
                {
                    this.FileInfoCollector = SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Database, Db);

                    Sql.TransactionBegin(Db);
                    try
                    {
                        CollectProduct();
                        this.Write();

                        FindLicenses();
                    }
                    catch (Exception x)
                    {
                        x.ReportToUser(null, true);
                    }
                    finally
                    {
                        Sql.TransactionEnd(Db);
                    }
                }
                Db = null;

        }

        /// <summary>
        /// Only products implementing ILicensedProduct collect licenses; the call runs inside
        /// Load's open transaction.
        /// </summary>
        private void FindLicenses()
        {
            if (this is ILicensedProduct)
            {
                ((ILicensedProduct)this).CollectLicenses(this.Db);
            }
        }

        /// <summary>
        /// Restores Status and Version from the stored row found by ShortName; setting Version also
        /// re-parses InstalledVersion. A failed lookup leaves the current values. ReadProduct then
        /// runs, a DbException is swallowed, and other exceptions propagate after the transaction
        /// ends.
        /// </summary>
        public virtual void Reload(ObjectName source)
        {
            using (Db = BrileRo.Current.Sdb.OpenDb(this.Source))
            {
                this.FileInfoCollector = SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Database, Db);

                Sql.TransactionBegin(Db);
                try
                {
                    try
                    {
                        // Query the last scan results from database
                        SdProd dbProdRow = SdProd.Lookup(Db, this.ShortName);

                        this.Status = dbProdRow.Status;
                        this.Version = dbProdRow.Version;
                    }
                    catch
                    { }
                    ReadProduct();
                }
                catch (DbException)
                {

                }
                finally
                {
                    Sql.TransactionEnd(Db);
                }
            }
            Db = null;

            return;
        }

        virtual public void OnSavedReportOpened() { }

        /// <summary> Update the UI after scan completes </summary>
        virtual public void OnScanCompleted(Set<CategoryType> categories) { }

        /// <summary>
        /// The defaults are empty, so Write stores no versions or advisories unless a subclass
        /// overrides these.
        /// </summary>
        virtual protected ICollection<SdProdVersion> RecognizedVersions { get { return new SdProdVersion[] { }; } }
        virtual protected ICollection<SdSecurityAdvisory> SecurityAdvisories { get { return new SdSecurityAdvisory[] { }; } }

        /// <summary>
        /// Needs FileInfoCollector and Db, so it only works during Load or Reload. It stores the
        /// directory's file info, then writes a map row linking name to that file-info id for this
        /// product.
        /// </summary>
        public void MapDir(SystemView view, string dir, string name)
        {
            long fileinfo_id = this.FileInfoCollector.CollectDirectoryInfo(dir, view);   // Not DB-specfic

            (new FsRegMap(name, fileinfo_id, FsRegMapTbl.LinkType.FileInfo, view, this.ShortName)).Write(Db);
        }

        /// <summary>
        /// Returns the first scan whose title matches exactly, or null when none does.
        /// </summary>
        public ProductScan FindScan(string scanTitle)
        {
            return ScanList.Find(p => p.Title.Equals(scanTitle));
        }

        /// <summary>
        /// Each version and advisory is written separately, and a failure in one is skipped without
        /// stopping the rest.
        /// </summary>
        protected void Write()
        {
            foreach (SdProdVersion ver in RecognizedVersions)
            {
                try
                {
                    ver.Write(Db);
                }
                catch { }
            }

            foreach (SdSecurityAdvisory adv in SecurityAdvisories)
            {
                try
                {
                    adv.Write(Db);
                }
                catch { }
            }
            
            // Runs before the row is built, so anything it sets on this object is included in the
            // written row.
            ProductFromXml.Parse( this );
            SdProd prod = new SdProd()
            {
                RowId = this.RowId,
                IsDisplayed = this.IsDisplayed,
                Name = this.Name,
                ShortName = this.ShortName,
                Status = this.Status,
                ProductType = this.Type,
                Version = this.Version,
                RVersion = this.RVersion,
                RId = RId,
                VarClassUID = this.VarClassUID,
                Source = this.Source
            };

            prod.Write(this.Db);


            // Scans below are written against this RowId, so they must follow prod.Write.
            this.RowId = prod.RowId;  // Get the MyRowID value that was assigned

            // Copies this product's properties into a status ping and queues it with the current
            // ping collection.
            Reporting.ProductStatus ps = Help.Pings.JsonPing.Copy< Reporting.ProductStatus, ProductWrite >( this );
            ps.ProdType = this.Type;
            Help.DC.ProductStatusPings.Current.Add( ps );

            foreach (ProductScan scan in ScanList)
            {
                scan.Write(this.Db, this.RowId, ShortName);
            }
        }

        #endregion
    }
}
