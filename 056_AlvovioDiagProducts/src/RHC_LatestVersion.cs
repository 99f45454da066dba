/*
 * Works out where an installed product's version stands against a versions table and reports it.
 * The RHC_LatestVersion report reuses a cached ScLatestVersion.Data item or runs an
 * ScLatestVersion collector to build one. That collector looks the product up, and the Data
 * constructor works out the installed version's status, the report status and the current versions
 * to show. Run must fetch that data first. It then adds one test for the installed version, one
 * numbered test per current version, and KB lists chosen by comparing entry versions with the
 * chosen latest version and with the installed version.
 */
using System.Collections.Generic;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Checks whether the latest version is installed.
    /// </summary>
    public class RHC_LatestVersion : ParameterizedReporter
    {
        private string _UpgradeProductShortName;
        protected string SfdcVersion;
        private ScLatestVersion.Data LatestVersionStatus;
		#region enums
		/// <summary>
		/// Chooses how GetDisplayVersionText renders a version: as the dotted string, as the SFDC
		/// number looked up for it, or as "sfdc (dotted)".
		/// </summary>
		public enum DisplayVersionType {
			DottedVersion,
			SFDCVersion,
			SFDCDottedVersion,
		}

        /// <summary>
        /// Values 0 to 5 are reached by casting SdProdVersionTbl.VersionStatus in
        /// CheckProductVersion, so their numbers must equal that enum's. NotInstalled and Newer are
        /// assigned directly in Data, not through the cast.
        /// </summary>
        public enum VersionStatus {
            Current = 0,
            Supported = 1,
            EndOfLife = 2,
            NotSupported = 3,
            Unknown = 4,
			EndOfLimitedSupport = 5,

			NotTested = 1000,
			NotInstalled,
			Newer,
        }
		#endregion enums

	    /// <summary>
	    /// Returns whatever was last given to TitleForReportingSet, or null if nothing was set.
	    /// </summary>
	    public override string TitleForReporting
	    {
		    get { return TitleForReportingSet; }
	    }

	    /// <summary>
	    /// The getter is private, so outside code can only write this value and reads it back
	    /// through TitleForReporting.
	    /// </summary>
	    public string TitleForReportingSet
	    {
		    private get;
		    set;
	    }

        /// <summary>
        /// Set to true if the Source property holds a valid source; otherwise the report's name is used.
        /// </summary>
        public bool IsSourcePropertyValid { get; set; }

        /// <summary>
        /// Defines the product for which to check for the latest version.
        /// Default is ShortName. For instance,
        /// - a report with ShortName NAV2022 would set UpgradeProductShortName = "SNAC".
        /// - a report with ShortName SSSXP->2012 would set UpgradeProductShortName = "SDcS-D"
        /// </summary>
        public string UpgradeProductShortName
        {
            // An unset or null value falls back to ShortName, so assigning null restores the
            // default.
            get { return _UpgradeProductShortName ?? ShortName; }
            set { _UpgradeProductShortName = value; }
        }

        /// <summary>
        /// Determines how to display version numbers on output.
        /// Defaults to the way it has always been.
        /// Allows customer version to be displayed.
        /// </summary>
        public DisplayVersionType DisplayVersion { get; set; }
        /// <summary>
        /// Reports a newer installed version as current.
        /// For example, 12.5 RUx is considered more recent than the 12.5 Current version.
        /// </summary>
        public bool TreatNewerAsLatest { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public RHC_LatestVersion()
        {

            // The category and both KB lists are set here so callers can fill RptKbListByVersion
            // and RptKbListByInstalledVersion before Run reads them.
            SetCategory = ProdScan.CategoryType.ProductStatus;

            RptKbListByVersion = new List<VersionKbList>();
            RptKbListByInstalledVersion = new List<VersionKbList>();

            // DottedVersion makes GetDisplayVersionText return the version unchanged unless a
            // caller picks another type.
            DisplayVersion = DisplayVersionType.DottedVersion;
            SfdcVersion = "Unknown";
        }

	    protected override string ReportName
        {
            get { return "RptLatestVersion"; }
        }

        public override string Overview
        {
            // Before the data is collected, the overview text is built with an empty product name.
            get { return BuildLT("Overview", (LatestVersionStatus != null) ? LatestVersionStatus.FullName : ""); }
        }

        #region Properties

        
           /// <summary>
        /// list of VersionKbLists, one for each version of the product.
        /// VersionKbList: List of version entries with additional KBs.
        /// </summary>
        public List<VersionKbList> RptKbListByVersion { get; private set; }
        /// <summary>
        /// Entries here are matched only against the exact installed version, in
        /// AddKbsForInstalledVersion.
        /// </summary>
        public List<VersionKbList> RptKbListByInstalledVersion { get; private set; }


        #endregion Properties

        /// <summary>
        /// Only changes the title for the Unknown status: true gives Title_Unknown, false gives
        /// Title_NotLatest.
        /// </summary>
        public bool ReportUnrecognizedVersions { get; set; }

        /// <summary>
        /// local helper: get report title.
        /// </summary>
        public override string Title
        {
            get
            {
                // Without collected data this returns the bare key string, not a BuildLT result.
                if (LatestVersionStatus == null) return "Title_NotInstalled";
                VersionStatus Status = LatestVersionStatus.VersionStatus;

                string title;
                switch (Status)
                {
                    case VersionStatus.NotInstalled:
                        title = BuildLT("Title_NotInstalled", LatestVersionStatus.FullName);
                        break;
                    case VersionStatus.NotSupported:
                        title = BuildLT("Title_NotSupported", LatestVersionStatus.InstalledName);
                        break;
                    case VersionStatus.EndOfLife:
                        title = BuildLT("Title_EndOfLife", LatestVersionStatus.InstalledName);
                        break;
                    case VersionStatus.EndOfLimitedSupport:
                        title = BuildLT("Title_EndOfLimitedSupport", LatestVersionStatus.InstalledName);
                        break;
                    case VersionStatus.Supported:
                        title = BuildLT("Title_Supported", LatestVersionStatus.InstalledName);
                        break;
                    case VersionStatus.Current:
                        title = BuildLT("Title_Current", LatestVersionStatus.InstalledName);
                        break;
                    case VersionStatus.Newer:
                        title = BuildLT("Title_Newer", LatestVersionStatus.InstalledName);
                        break;
                    // Unknown means that no table row equalled the installed version and some row
                    // was higher, so GetVersionStatus found no exact match.
                    case VersionStatus.Unknown:
                        if (ReportUnrecognizedVersions)
                            title = BuildLT("Title_Unknown", LatestVersionStatus.InstalledName);
                        else
                            title = BuildLT("Title_NotLatest", LatestVersionStatus.InstalledName);
                        break;
				// Covers NotTested and any other value, using the full product name rather than
				// the installed name.
				default:
					title = BuildLT("Title", LatestVersionStatus.FullName);
					break;
                }
                return title;
            }
        }

        /// <summary>
        /// Run the report.
        /// </summary>
        /// <returns>Completion status</returns>
        public override SdCmdTbl.Status Run()
    	{
            // Data must exist before either test step, because both read LatestVersionStatus
            // without checking it for null.
            GetOrCollectLatestVersionData();
            if (LatestVersionStatus == null)
            {
                return SdCmdTbl.Status.Error;
            }
            // The installed-version test is added before the latest-version tests, so it comes
            // first in the report.
            AddInstalledVersionTest();
            AddLatestVersionTests();

            return SdCmdTbl.Status.Done;
        }

        private void GetOrCollectLatestVersionData()
        {
            ScriptItem data;
            // The key is "LatestVersion" followed by ShortName. An item of another type turns into
            // null through the as cast, which then triggers a fresh collection.
            if (ScriptItemList.TryGetValue("LatestVersion" + ShortName, out data))
            {
                LatestVersionStatus = data as ScLatestVersion.Data;
            }

            if (LatestVersionStatus == null)
            {
                // The collector copies this report's display, upgrade-product and newer-handling
                // settings, because Data reads them back from the collector.
                ScLatestVersion sc_latest = new ScLatestVersion()
                                         {
                                             DisplayVersion = DisplayVersion,
                                             UpgradeProductShortName = UpgradeProductShortName,
                                             TreatNewerAsLatest = TreatNewerAsLatest,
                                             ShortName = ShortName
                                         };
                // When the Source property is not flagged valid, the report's Name is used as the
                // source.
                string source = (IsSourcePropertyValid) ? Source.ToString() : this.Name;
                sc_latest.DirectCmd(new ObjectName(), source, this);
                // The collector's ReportData is read only after DirectCmd has been run with this
                // report.
                LatestVersionStatus = (ScLatestVersion.Data) sc_latest.ReportData;
            }
        }

        private void AddInstalledVersionTest()
        {
            // An installed product takes its status from Data.ReportStatus. Otherwise the test is
            // NotApplicable and uses the full product name.
            if (LatestVersionStatus.IsInstalled)
            {
              AddTest(new RptTestSingleCol("Version", LatestVersionStatus.ReportStatus,
                    BuildLT("InstalledVersion", LatestVersionStatus.InstalledName, LatestVersionStatus.InstalledVersionText))); 
            }
            else
            {
                AddTest(new RptTestSingleCol("Version", SdRptTbl.StatusType.NotApplicable,
                    BuildLT("NotInstalled", LatestVersionStatus.FullName)));
            }
        }

        private void AddLatestVersionTests()
        {
            {
                // Test ids are numbered from 1 in list order, for example "LatestVersion1" and
                // "LatestVersion2".
                int test_num = 0;
                foreach (LatestVersion version in LatestVersionStatus.LatestVersions)
                {
                    test_num++;
                    AddTest(new RptTestSingleCol("LatestVersion" + test_num, SdRptTbl.StatusType.NotApplicable,
                        BuildLT("LatestVersion", version.Name, version.DisplayVersionString)));
                }
            }

            // LowestLatestVersion is null when no Current rows exist, and then no by-version KBs
            // are added.
            if (LatestVersionStatus.LowestLatestVersion != null)
            {
                foreach (VersionKbList version_kbs in RptKbListByVersion)
                {
                    // Adds a list when the chosen latest version is the same as or higher than its
                    // version. With a latest version of 14.0, entries for 12.5 and 14.0 are added
                    // and 15.0 is skipped.
                    if (LatestVersionStatus.LowestLatestVersion.CompareTo(version_kbs.Version) != SdVersion.Result.Lower)
                    {
                        RptKbList.AddRange(version_kbs.RptKbList);
                    }
                }
            }

            AddKbsForInstalledVersion();
        }

        private void AddKbsForInstalledVersion()
        {
            // Uninstalled products get no installed-version KBs, since InstalledVersion is never
            // set for them.
            if (!LatestVersionStatus.IsInstalled) return;

            SdVersion installed_version = LatestVersionStatus.InstalledVersion;
            foreach (VersionKbList version_kbs in RptKbListByInstalledVersion)
            {
                // Every entry whose version equals the installed one is added, so duplicate
                // entries add their KBs more than once.
                if (installed_version.CompareTo(version_kbs.Version) == SdVersion.Result.Same)
                {
                    RptKbList.AddRange(version_kbs.RptKbList);
                }
            }
        }
    }

    /// <summary>
    /// Pairs a version row's name with its already formatted display text. Both values are fixed at
    /// construction.
    /// </summary>
    public class LatestVersion
    {
        public string Name { get; private set; }
        public string DisplayVersionString { get; private set; }
        public LatestVersion(string name, string display_text)
        {
            Name = name;
            DisplayVersionString = display_text;
        }
    }

    /// <summary>
    /// Looks up the product named by ShortName and wraps the result in a Data item. Version
    /// comparisons use UpgradeProductShortName instead.
    /// </summary>
    public class ScLatestVersion : Collector
    {
        private string _UpgradeProductShortName;
        #region Properties
        public Data ReportData { get; private set; }
        public string UpgradeProductShortName
        {
            // Falls back to this collector's ShortName, which RHC_LatestVersion sets from its own
            // ShortName.
            get { return _UpgradeProductShortName ?? ShortName; }
            set { _UpgradeProductShortName = value; }
        }
        public RHC_LatestVersion.DisplayVersionType DisplayVersion { get; set; }
        public bool TreatNewerAsLatest { get; set; }
        public string ShortName { get; set; }
        private SdProd InstalledProduct { get; set; }
        #endregion Properties

        public override SdCmdTbl.Status Run()
        {
            LookupProduct();

            return SdCmdTbl.Status.Done;
        }

        private void LookupProduct()
        {
            // The lookup result is passed into Data without a null check.
            InstalledProduct = SdProd.Lookup(Db, ShortName);
            ReportData = new Data(this, InstalledProduct);
        }

		protected override bool AddNameToSource
		{
			get { return true; }
		}

        public class Data : ScriptItem
        {
            public bool IsInstalled
            {
                // Installed means that a product record exists and its status is Installed. Any
                // other status counts as not installed.
                get { return (_InstalledProduct != null) && (_InstalledProduct.Status == ProductStatus.Installed); }
            }
            public RHC_LatestVersion.VersionStatus VersionStatus { get; private set; }
            public string FullName { get; private set; }
            public string InstalledName { get; private set; }
            /// <summary>
            /// The getter hands out this same list, and GetLatestVersion fills it in place.
            /// </summary>
            private List<LatestVersion> _LatestVersions = new List<LatestVersion>();
            public List<LatestVersion> LatestVersions
            {
                get { return _LatestVersions; }
            }
            public SdRptTbl.StatusType ReportStatus { get; private set; }
            public SdVersion LowestLatestVersion { get; set; }
            public SdVersion InstalledVersion { get; private set; }
            public string InstalledVersionText { get; private set; }

            private SdProd _InstalledProduct;
            private ScLatestVersion _Collector;
            #region Constructors
            /// <summary>
            /// Order matters: CheckProductVersion sets InstalledName and the statuses, then
            /// GetLatestVersion fills the version list, and Register runs last with everything
            /// filled.
            /// </summary>
            public Data(ScLatestVersion collector, SdProd installed_product)
            {
                _InstalledProduct = installed_product;
                _Collector = collector;
                FullName = installed_product.Name;

                // Version status, InstalledName and ReportStatus are filled only on the installed
                // path. Otherwise VersionStatus is set to NotInstalled.
                if (IsInstalled)
                {
                    CheckProductVersion();
                }
                else
                {
                    VersionStatus = RHC_LatestVersion.VersionStatus.NotInstalled;
                }
                GetLatestVersion();

                
				Register(collector, new ObjectName(), SdCmdTbl.Status.Done);
            }
            #endregion Constructors

            private void CheckProductVersion()
            {
                bool is_newer = false;

                // Worked case: installed 15.0 with table rows 12.5 and 14.0. Both rows compare
                // Higher, so is_newer stays true and Unknown is returned. The status then becomes
                // Newer, or Current when TreatNewerAsLatest is set.
                InstalledVersion = new SdVersion(SdVersion.Type.Windows, _InstalledProduct.Version);
                SdProdVersionTbl.VersionStatus status =
                    GetVersionStatus(_InstalledProduct.Version, out is_newer);

                // is_newer is true only when no table version is at or above the installed one, so
                // it overrides the status returned by the lookup.
                VersionStatus = (RHC_LatestVersion.VersionStatus)status;
                if (is_newer)
                {
                    if (_Collector.TreatNewerAsLatest)
                    {
                        VersionStatus = RHC_LatestVersion.VersionStatus.Current;
                    }
                    else
                    {
                        VersionStatus = RHC_LatestVersion.VersionStatus.Newer;
                    }
                }

                // Must run after the newer override, so that Newer maps to Error and Current maps
                // to Done.
                ReportStatus = InterpretVersionStatus();
                
                InstalledVersionText = GetDisplayVersionText(_InstalledProduct.Version);
            }

            private void GetLatestVersion()
            {

                List<SdProdVersion> list = new List<SdProdVersion>();

                list.AddRange(SdProdVersion.Lookup(_Collector.Db, _Collector.UpgradeProductShortName));
                // Keeps only rows whose status is Current. Only those rows can become
                // LowestLatestVersion or appear in LatestVersions.
                list.RemoveAll(delegate(SdProdVersion version)
                {
                    return (version.Status != SdProdVersionTbl.VersionStatus.Current);
                }
                    );

                // Find the version that is greater than or equal to the installed version and 
                // closest to it.
                SdVersion installed_version
                    = new SdVersion(SdVersion.Type.Windows, _InstalledProduct.Version);

                // An empty list leaves LowestLatestVersion null and LatestVersions empty.
                if (list.Count > 0)
                {
                    LowestLatestVersion = new SdVersion(SdVersion.Type.Windows,
                                                        GetBestLowestLatestVersion(list, installed_version) ?? "0.0.0.0");
                    string display_txt;
                            foreach (SdProdVersion version in list) {
                                // Lists every Current row at or below the chosen version. A row's
                                // DisplayVersionString is preferred over its VersionString, and
                                // the chosen text is then formatted by GetDisplayVersionText.
                                if (LowestLatestVersion.CompareTo(version.VersionString) != SdVersion.Result.Lower)
                                {
                                    display_txt = GetDisplayVersionText(!string.IsNullOrEmpty(version.DisplayVersionString) ? version.DisplayVersionString : version.VersionString);
                                    LatestVersions.Add(new LatestVersion(version.Name, display_txt));
                                }
                            }
                }
            }

            private SdProdVersionTbl.VersionStatus GetVersionStatus(string installed_version, out bool is_newer)
            {
                // InstalledName defaults to the product name and changes only when a row matches
                // exactly.
                InstalledName = FullName;
                // Starts out true and is cleared as soon as any table version is at or above the
                // installed one. It stays true only when every version is lower, or the table is
                // empty.
                is_newer = true;

                SdVersion installed_comp_version = new SdVersion(SdVersion.Type.Windows, installed_version);

                // Unlike GetLatestVersion, this scan includes rows of every status. The first
                // exact match in lookup order decides the status.
                foreach (SdProdVersion version in SdProdVersion.Lookup(_Collector.Db, _Collector.UpgradeProductShortName))
                {
                    switch (installed_comp_version.CompareTo(version.VersionString))
                    {
                        case SdVersion.Result.Higher:
                            break;
                        case SdVersion.Result.Same:
                            is_newer = false;
                            InstalledName = version.Name; // Install name may differ from product name if, for example, Alvovio Protection Suite, vs. Endpoint Protection
                            return version.Status;
                        // Installed 12.5 with rows 12.0 and 14.0: the row 12.0 compares Higher,
                        // and the row 14.0 compares Lower and clears is_newer, so the result is
                        // Unknown and not newer.
                        case SdVersion.Result.Lower:
                            is_newer = false;
                            break;
                        default:
                            break;
                    }
                }

                return SdProdVersionTbl.VersionStatus.Unknown;
            }

            /// <summary>
            /// Bug 1874654 - Report should display "SFDC numbers" 
            ///  instead of decimal numbers that look like actual version numbers
            /// </summary>
            /// <param name="version">
            /// product's dotted version
            /// </param>
            /// <returns>
            /// appropriate display version based on RHC_LatestVersion.DisplayVersion property
            /// </returns>
            private string GetDisplayVersionText(string version)
            {
                string display;
                switch (_Collector.DisplayVersion)
                {
                    case RHC_LatestVersion.DisplayVersionType.DottedVersion:
                        display = version;
                        break;
                    case RHC_LatestVersion.DisplayVersionType.SFDCVersion:
                        display = GetSfdcVersionFromDottedVersion(version);
                        break;
                    case RHC_LatestVersion.DisplayVersionType.SFDCDottedVersion:
                        // When no SFDC number is found, the lookup returns the dotted text, giving
                        // for example "12.5 (12.5)".
                        display = GetSfdcVersionFromDottedVersion(version) + " (" + version + ")";
                        break;
                    default:
                        display = version;
                        break;
                }
                
                return display;
            }

            /// <summary>
            /// Bug 1874654 - Report should display "SFDC numbers" 
            ///  instead of decimal numbers that look like actual version numbers
            /// </summary>
            /// <param name="dottedVersion">
            /// The dotted version number to find the Sfdc version number in the database
            /// </param>
            /// <returns>
            /// appropriate dotted version's SFDC version number
            /// </returns>
            /// <remarks>
            /// If an SFDC number is not found, returns the dotted version number
            /// </remarks>
            private string GetSfdcVersionFromDottedVersion(string dottedVersion)
            {
                string sfdcVersion = string.Empty;
                
                Sql<SdProdVersionTbl> sqltbl = new Sql<SdProdVersionTbl>(_Collector.Db);
                sqltbl.AddField(SdProdVersionTbl.SfdcVersion);

                // Matches on the installed product's ShortName, not on UpgradeProductShortName,
                // using the IEqual operator on both fields.
                sqltbl.Where.And(SdProdVersionTbl.ShortName, SqlWhere.Operator.IEqual, _InstalledProduct.ShortName);
                sqltbl.Where.And(SdProdVersionTbl.Version, SqlWhere.Operator.IEqual, dottedVersion);

                try
                {
                    sfdcVersion = sqltbl.ExecuteScalar<string>();
                    // A null or empty result from ExecuteScalar falls back to the dotted version.
                    if (string.IsNullOrEmpty(sfdcVersion))
                    {
                        sfdcVersion = dottedVersion;
                    }
                }
                catch (System.Exception)
                {
                    sfdcVersion = dottedVersion;
                }
                return sfdcVersion;

            }

            private string GetBestLowestLatestVersion(ICollection<SdProdVersion> list, SdVersion installed_version)
            {
                // Returns whichever candidate exists when the other is null. When both exist and
                // differ, the one below the installed version wins unless GetMatchLength gives the
                // one above it a strictly greater match. With installed 12.5.2 and rows 12.5.0 and
                // 14.0, 12.5.0 is returned unless 14.0's match length is higher.
                string ceiling = GetCeilingVersion(list, installed_version);
                string floor = GetFloorVersion(list, installed_version);
                if (ceiling == null) return floor;
                if (floor == null) return ceiling;
                if (ceiling.Equals(floor)) return ceiling;

                if (installed_version.GetMatchLength(floor) > installed_version.GetMatchLength(ceiling))
                    return floor;
                return ceiling;
            }

            private string GetCeilingVersion(ICollection<SdProdVersion> list, SdVersion installed_version)
            {
                SdProdVersion ceiling = null;
                foreach (SdProdVersion test_version in list)
                {
                    // Picks the highest row that the installed version is not lower than, which is
                    // the nearest row at or below it.
                    if (installed_version.CompareTo(test_version.VersionString) != SdVersion.Result.Lower)
                    {
                        if (ceiling == null || (
                            test_version.Version.CompareTo(ceiling.VersionString) == SdVersion.Result.Higher))
                            ceiling = test_version;
                    }
                }
                if (ceiling != null) return ceiling.VersionString;
                return null;
            }

            private string GetFloorVersion(ICollection<SdProdVersion> list, SdVersion installed_version)
            {
                SdProdVersion floor = null;
                foreach (SdProdVersion test_version in list)
                {
                    // Picks the lowest row that the installed version is not higher than, which is
                    // the nearest row at or above it.
                    if (installed_version.CompareTo(test_version.VersionString) != SdVersion.Result.Higher)
                    {
                        if (floor == null || (
                            test_version.Version.CompareTo(floor.VersionString) == SdVersion.Result.Lower))
                            floor = test_version;
                    }
                }
                if (floor != null) return floor.VersionString;
                return null;
            }

            private SdRptTbl.StatusType InterpretVersionStatus()
            {
                // Current is the only status that passes. NotInstalled and anything unlisted, such
                // as NotTested, give NotSet.
                switch (VersionStatus)
                {
                    case RHC_LatestVersion.VersionStatus.Current:
                        return SdRptTbl.StatusType.Done;
                    case RHC_LatestVersion.VersionStatus.EndOfLife:
                    case RHC_LatestVersion.VersionStatus.Newer:
                    case RHC_LatestVersion.VersionStatus.Supported:
                    case RHC_LatestVersion.VersionStatus.EndOfLimitedSupport:
                    case RHC_LatestVersion.VersionStatus.NotSupported:
                    case RHC_LatestVersion.VersionStatus.Unknown:
                        return SdRptTbl.StatusType.Error;
                    case RHC_LatestVersion.VersionStatus.NotInstalled:
                    default:
                        return SdRptTbl.StatusType.NotSet;
                }
            }
        }
    }
}
