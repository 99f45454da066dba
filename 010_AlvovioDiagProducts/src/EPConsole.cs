/*
 * Describes a locally installed endpoint protection management console to the diagnostic
 * framework. OnInit probes the "SEPM" and then the "SPC" registry key to set Status and Version,
 * and records each probed key so CollectProduct can store it later. When the product is installed,
 * CollectProduct works out the major release from the version string, then the edition, then the
 * target and data directories. It keeps these in the static Local holder and persists them to the
 * database, and ReadProduct restores them from a saved report. SetRIdandRVersion chooses rule
 * identifiers from the major release and edition, so it must run after those are known. Optional
 * UI pieces are loaded from EPConsoleUi3.dll, except in LIT mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Xsl;
using System.Reflection;
using System.Windows.Forms;
using System.Data.SqlClient;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.SdProdScanTbl;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Os;
using static Alvovio.Diag.FileSystem;
using static Alvovio.Diag.Tables.SdProdVersionTbl;
using static Alvovio.Diag.Tables.FsRegMapTbl;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Alvovio.Help.UI;
using Factory = Alvovio.Help.Factory;
using static Alvovio.Help.UiProperties;
    
namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Inherited state such as Status, Version, Db, RId and RVersion is set by this class's
    /// methods, while release, edition and folders live in the static Local holder.
    /// </summary>
    public class EPConsole : LicensedProductWrite, ISfdcProduct, IAutofixProductPlugin
    {
		/// <summary>
		/// Returns the same internal constant that FamilyName returns, so both report one family
		/// string.
		/// </summary>
		public string SfdcName { get { return _SfdcName; } }
		public string SfdcFamily { get { return "Core"; } }
		public string SfdcFamilyLTID { get { return "SfdcFamilyCore_LT"; } }

		public override ProductBrand Brand { get { return ProductBrand.Alvovio; } }

        public const string ProductName = "EPConsole_LT";
        public const string ProductName1 = "Endpoint Protection Manager";
        public const string ProductShortName = "EPConsole";
        internal const string _SfdcName = "Endpoint Protection";

        #region Public variables

		public static readonly string ProtectionOverviewPageName = LtString.Format("{1}: {2}", "ProtectionOverview_LT", ProductName1);

        /// <summary>
        /// Static, so every EPConsole instance shares it. CollectProduct fills it and writes it
        /// out, ReadProduct reloads it, and SetTargetDir, SetDataDir, SetEdition and
        /// SetRIdandRVersion read MajorRelease, Edition and TargetDir from it.
        /// </summary>
        public static EPConsoleInfo Local = new EPConsoleInfo();

        #endregion

        /// <summary>
        /// Registry path and value-name pairs, filled by DiscoverProduct before it opens the key.
        /// CollectProductInfo records every pair in the database, including keys that were missing.
        /// </summary>
        private List<KeyValuePair<string, string>> _installcheck_values = new List<KeyValuePair<string, string>>();

        #region IProduct implementation

        /// <summary>
        /// The empty setter discards assignments, so the name is always the constant; ShortName,
        /// Type, IsDisplayed and Source follow the same pattern.
        /// </summary>
        public override string Name
        {
            get
            {
                return EPConsole.ProductName;
            }
            set
            {
            }
        }
        public override string ShortName
        {
            get
            {
                return EPConsole.ProductShortName;
            }
            set
            {
            }
        }
        public override string FamilyName
        {
            get
            {
                return _SfdcName;
            }
        }
        public override string ShortDisplayName
        {
            get
            {
                return "Console_LT";
            }
        }

        public override ProductType Type
        {
            get
            {
                return ProductType.LOCAL;
            }
            set
            {
            }
        }
        public override bool IsDisplayed
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        public override System.Collections.Generic.List<string> ProductFileXml
        {
            get
            {
                // A new list is built on each read, so a caller that changes it does not affect
                // later reads.
                List<string> files = new List<string>();
                files.Add("EPConsole.xml");
                return files;
            }
        }
        public override System.Reflection.Assembly Assembly
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly();
            }
        }
        public override ObjectName Source
        {
            get
            {
                return new ObjectName(this);
            }
            set
            {
            }
        }

        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                // The same version table is searched by exact version string in SetRIdandRVersion
                // to pick RVersion.
                return EpConsoleRecognizedVersions.Versions;
            }
        }

        protected override ICollection<SdSecurityAdvisory> SecurityAdvisories
        {
            get
            {
                // Each entry passes the short name, two version strings, an advisory identifier,
                // an integer and a reference link. The list is rebuilt on every read. One
                // identifier appears twice, with different version strings and a different
                // integer.
                List<SdSecurityAdvisory> advisories = new List<SdSecurityAdvisory>();
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "11.0.0.0", "11.0.3001.2224", "SYM09-007", 0, "http://www.alvovio.com/business/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2009&suid=20090428_02"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "11.0.0.0", "11.0.2000.1567", "SYM09-008", 0, "http://www.alvovio.com/business/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2009&suid=20090428_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "11.0.0.0", "11.0.6200.754", "SYM10-013", 0, "http://www.alvovio.com/business/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2010&suid=20101215_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "11.0.6000.0", "11.0.7000.975", "SYM11-009", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2011&suid=20110810_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "11.0.0.0", "11.0.7405.1424", "SYM14-004", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20140213_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.1000.157", "SYM12-001", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2012&suid=20120116_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "11.0.6000.0", "11.0.7200.1147", "SYM12-007", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2012&suid=20120522_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "11.0.6000.0", "11.0.7200.1147", "SYM12-008", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2012&suid=20120522_01"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.1101.401", "SYM12-008", 1, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2012&suid=20120522_01"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.0.0.0", "12.1.4023.4080", "SYM14-004", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20140213_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.2015.2015", "12.1.4104.4130", "CVE-2014-0160", 0, "http://www.alvovio.com/business/support/index?page=content&id=TECH216558"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.5337.5000", "SYM14-015", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20141105_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.6168.6000", "SYM15-005", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20150617_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.6306.6100", "SYM15-007", 0, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20150730_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.6608.6300", "SYM15-011", 0, "https://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20151109_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.6860.6400", "SYM16-003", 0, "https://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20160317_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.7004.6500", "SYM16-010", 0, "https://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20160628_00"));
                advisories.Add(new SdSecurityAdvisory(ProductShortName, "12.1.0.0", "12.1.7004.6500", "SYM16-011", 0, "https://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20160628_01"));
                return advisories;
            }
        }

        public override ProductDataCollectionType DataCollectionDefault
        {
            get
            {
                return ProductDataCollectionType.ALL;
            }
        }

        #endregion
        
        #region IOnEvents implementation
        
        public override void OnInit()
        {
			// check for SEPM 12.1 first,
			// if not SEPM, check for SEP 12.0 
            AppUi.Current.DisplayUiExt += new AppUi.DisplayUiExtEventHandler(Current_DisplayUiExt);
            // The "SPC" key is probed only when "SEPM" is not found. A machine that has both
            // reports the "SEPM" version, and the recorded-keys list then holds just that one
            // entry.
            if (! DiscoverProduct("SEPM"))
            {
                DiscoverProduct("SPC");
            }

			// Place the Tools menu
			if (SdFactory.Return<IUiProperties>().UiDotNet == UiDotNet.LIT)
			{
				return;
			}
			// IsInstalled is read here, after discovery, and its value at this moment is passed to
			// the menu.
			AppUi.Current.ProactiveServiceMenuItems.Add(EpConsoleToolsMenu.Create(IsInstalled));
        }

        /// <summary>
        /// Returns true only when the key opens in the X86ON64 view and its Version value is
        /// non-empty; on success it sets Status to INSTALLED and stores the version. For
        /// productname "SPC" the path ends in "\SPC" and the value read is "Version". Any exception
        /// is swallowed and treated as not found.
        /// </summary>
        private bool DiscoverProduct(string productname)
        {
            try
            {
                // Need to determine manual installation
                string path = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\" + productname;
                string field = "Version";
                // The pair is recorded before the key is opened, so CollectProductInfo stores it
                // even when the key does not exist.
                _installcheck_values.Add(new KeyValuePair<string, string>(path, field));
                using (RegKey regkey = RegKey.Open(path, SystemView.X86ON64))
                {
                    if (regkey != null)
                    {
                        string version = regkey.GetStringValue(field, "");
                        if (version != "")
                        {
                            Status = ProductStatus.INSTALLED;
                            Version = version;
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }
        
        public override void CollectProduct()
        {
			// =====================
			// Collect from Database
			// =====================
			
            CollectProductInfo();
			// Registry values are collected whether or not the product was found; everything below
			// runs only when it is installed.
			if (IsInstalled)
			{
                // The order matters: SetEdition switches on the release set by SetMR, and
                // SetTargetDir picks its registry key from that release.
                SetMR();
                SetEdition();
				// The folders must be found before Local.Write, which maps only the directories
				// that are non-empty.
				FindLocalProduct();
				
				// Write stores MajorRelease and the folder mappings. Edition has already been
				// stored by SetDbVarEdition inside SetEdition.
				Local.Write(this);
				
				SetUiMode();
                
				// Loads the summary XAML embedded in this assembly and writes it to the database
				// as a flow document.
				FlowDoc doc = new FlowDoc("EPConsoleSummary", SdResource.GetString(Assembly.GetExecutingAssembly(),
					"Alvovio.Diag.Products.Scripts.INFO_EPConsole.xaml"), new ObjectName(), SdProd.ProductShortName.EPConsole.ToString());
				doc.Write(Db);

                // Detect SEPM Database
                // Needs to be collected for Advanced Debug Options
                SEPMDBUtil.DetectSEPMDatabase(Db);

                // Runs last because it reads the MajorRelease and Edition just set in Local.
                SetRIdandRVersion();
			}
        }

        public override void ReadProduct()
        {
            // Restores release, edition and folders from the report database, then derives RId and
            // RVersion from them exactly as collection does.
            Local.Read(this);
            SetRIdandRVersion();

            // Pick up the Security Advisory report, if there is one
            UiProperties.Current.InvokeUiThread(AddProactiveServiceReport, true);
        }

        /// <summary>
        /// Adds the same report whenever a saved report is opened, as ReadProduct and
        /// OnScanCompleted also do.
        /// </summary>
        public override void OnSavedReportOpened()
        {
            // Pick up the Security Advisory report, if there is one
            AddProactiveServiceReport();
        }

        public override void OnScanCompleted(System.Collections.Generic.Set<ProdScan.CategoryType> categories)
        {
            // Pick up the Security Advisory report, if there is one
            AddProactiveServiceReport();
        }

        #endregion

        #region ISymProduct implementation

        public override IAdvancedScanOptionsUi CreateAdvancedScanOptionsUi()
        {
            try
            {
                // Returns null in LIT mode, when the view-model type is absent from the DLL, or
                // when loading or construction throws.
                if (SdFactory.Return<IUiProperties>().UiDotNet == UiDotNet.LIT)
                {
                    return null;
                }

                string EXECUTION_PATH = App.Current.ExecutionDir;
                string path = System.IO.Path.Combine(EXECUTION_PATH, "EPConsoleUi3.dll");
                // The DLL is resolved against the application's execution directory and loaded
                // through VerifiedAssembly rather than a plain assembly load.
                Assembly assem = VerifiedAssembly.LoadFrom(path);
                System.Type type = assem.GetType("Alvovio.Diag.Products.EPConsoleAdvScanOptsVM");
                if (type != null)
                {
                    return Activator.CreateInstance(type) as IAdvancedScanOptionsUi;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public override IEnumerable<ProdScan.CategoryType> CategoriesWithAdvancedScanOptions
        {
            get 
            {
                // The PERFORMANCE category is offered only when the console is installed; CONTENT
                // is always offered.
                if (this.IsInstalled)
                {
                    return new [] { ProdScan.CategoryType.CONTENT, ProdScan.CategoryType.PERFORMANCE };
                }
                else
                {
                    return new [] { ProdScan.CategoryType.CONTENT };
                }
            }
        }

        public override IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi()
        {
            if (SdFactory.Return<IUiProperties>().UiDotNet == UiDotNet.LIT)
            {
                return null;
            }

			// Uses the same DLL as the scan options but a different type name, built through the
			// inherited CreateUi helper.
			return CreateUi<IAdvancedDebugOptionsUi>("EPConsoleUi3.dll",
															"Alvovio.Diag.Products.EPConsoleAdvDebugOptsVM");
        }

        public override bool HasDebugLogging
        {
            get
            {
                return this.IsInstalled;
            }
        }

        public override bool HasAdvancedDebugOptions
        {
            get
            {
                return this.IsInstalled;
            }
        }

        public override DebugModel CurrentDebugSettings
        {
            get
            {
                // A new model is built and read from the system on every access, so each read
                // reflects current settings.
                DebugModel model = new EPConsoleDebugModel();
                model.ReadFromSystem();
                return model;
            }
        }

        #endregion

        #region ILicensed implementation

        public override bool IsLicensable
        {
            get
            {
                // Requires both an installed console and a release of at least 12.1; for example,
                // an installed 12.0 console is not licensable.
                return IsInstalled && InstalledVersion >= new SdVersion(SdVersion.Type.RELEASE, "12.1");
            }
        }

        public override System.Collections.Generic.List<String> LicenseDirectories
        {
            get
            {
                List<String> directories = new List<string>();
                // The placeholder uses the name EPConsole.TargetDir, the same name SetTargetDir
                // passes to MapDir.
                directories.Add(@"%EPConsole.TargetDir%\Inetpub\license");
                return directories;
            }
        }

        // Map feature Name to Release Version
        public override System.Collections.Generic.Dictionary<String, SdVersion> LicenseFeatures
        {
            get
            {
                Dictionary<String, SdVersion> map = new Dictionary<string, SdVersion>();
                // "scs_content" is also the only license name that GetMeterCounts counts.
                map["scs_content"] = new SdVersion(SdVersion.Type.RELEASE, "12.1");
                return map;
            }
        }

        #endregion
        
        #region Licensable implementation

        protected override LicenseType ClassifyKey(License license)
        {
            // The checks run in order and the first match wins. A trial license whose name
            // contains "NFR" is classified NFR, and "Temporary" yields SUBSCRIPTION only for
            // licenses that are not trials. String.Contains is case-sensitive.
            if (license.LicenseName.Contains("Inbuilt Overdeployed"))
                return LicenseType.OVERDEPLOYED;    // No SKU
			
			if (license.LicenseName.Contains("NFR") || license.LicenseName.Contains("Not for Resale"))
				return LicenseType.NFR;				// No SKU
			
			if (license.IsTrial)
				return LicenseType.TRIAL;
			
			if (license.LicenseName.Contains("Temporary"))
				return LicenseType.SUBSCRIPTION;		
			
			return LicenseType.ACTIVE;
        }

        public override List<MeterCount> GetMeterCounts(List<License> licenses)
        {
            // The overall type is computed before the empty check, so it is evaluated even for an
            // empty list.
            LicenseType type = GetOverallLicenseType(licenses);
            List<MeterCount> retval = new List<MeterCount>();

			// An empty list yields one "0" users entry.
			if (licenses.Count == 0)
			{
                retval.Add(new MeterCount("0", "Users_LT"));
				return retval;
			}

            int av_count = 0;
            int combined_count = 0;
            // Only licenses named "scs_content" are counted; all others are ignored.
            List<License> cutting_edge = licenses.FindAll(license => 
                                    license.Name == "scs_content");

            if (type == LicenseType.TRIAL ||
                type == LicenseType.SUBSCRIPTION ||
                cutting_edge.TrueForAny(license => license.IsUnlimited))
            {
                // -1 marks unlimited and is detected by the negative test below.
                av_count = -1;
                combined_count = -1;
            }
            else
            {
                // A null count adds zero. For example, counts 50 and null sum to 50, which gives
                // "50" with "Users_LT"; a total of 1 uses "User_LT".
                cutting_edge.ForEach(license => av_count += license.Count??0);
                combined_count = av_count;
            }

            // A zero total, such as a non-empty list with no "scs_content" license, falls through
            // both branches and returns an empty list.
            if (combined_count < 0)
            {
				retval.Add(new MeterCount("Unlimited_LT", "Users_LT"));
            }
            else if (combined_count > 0)
            {
				retval.Add(new MeterCount(combined_count.ToString(),
                        combined_count == 1 ? "User_LT" : "Users_LT"));
            }
            return retval;
		}

        #endregion

        // ====================
        // IAutofixProductPlugin
        // ====================

        public IAutofixHandler LookupFix(string id)
        {
            // Only "RHC_SystemDateTime" has a handler; any other id returns null.
            switch (id)
            {
                case "RHC_SystemDateTime":
                    return new RHC_SystemDateTime.Autofix(false);
            }

            return null;
        }
        #region Private methods

        private void AddSEPAnalyzerButton()
        {
            try
            {
                // Same loading pattern as AddProactiveServiceReport. The action is created by type
                // name from EPConsoleUi3.dll, and failures are handed to the exception's reporting
                // extension instead of being thrown.
                if (SdFactory.Return<IUiProperties>().UiDotNet == UiDotNet.LIT)
                {
                    return;
                }
                IAction action = Factory.ObjectFactory.CreateFromFile<IAction>(
                        System.IO.Path.Combine(App.Current.ExecutionDir, @"EPConsoleUi3.dll"),
                        @"Alvovio.Diag.Products.SEPAnalyzerAddReport");
                if (action != null) action.Run();
            }
            catch (Exception x)
            {
                x.ReportToAlvovio();
            }
        }

        // Pick up the Proactive Service report, if there is one
        private void AddProactiveServiceReport()
        {
            // Does nothing in LIT mode or when the DLL does not supply the action type. Any
            // exception while creating or running the action is reported, not rethrown.
            try
            {
                if (SdFactory.Return<IUiProperties>().UiDotNet == UiDotNet.LIT)
                {
                    return;
                }
                IAction action = Factory.ObjectFactory.CreateFromFile<IAction>(
                    System.IO.Path.Combine(App.Current.ExecutionDir, @"EPConsoleUi3.dll"),
                    @"Alvovio.Diag.Products.ShowEpConsoleProactiveServiceReport");
                if (action != null)
                {
                    action.Run();
                }
            }
            catch (Exception x)
            {
                x.ReportToAlvovio();
            }
        }

		// ===============================
		// Get specific data to local class
		// ===============================

        private void FindLocalProduct()
        {
            // SetDataDir builds the conf.properties path from Local.TargetDir.
            SetTargetDir();     // note target dir must be set first
            SetDataDir();
        }

		// ========================
		// Get specific data to DB
		// ========================

        private void CollectProductInfo()
        {
            // Each pair is collected on its own, so a failure on one key does not stop the rest.
            RegistryCollector regCollector = new RegistryCollector(Db);
            foreach (KeyValuePair<string, string> i in _installcheck_values)
            {
                try
                {
                    regCollector.CollectValue(i.Key, i.Value, SystemView.X86ON64);
                }
                catch
                {
                    // Ignore
                }
            }
            // Copies the status found in OnInit, so Local matches the plugin whether or not the
            // product is installed.
            Local.Status = Status;
        }

        // Before running SetDataDir, TargetDir must be set
        private void SetTargetDir()
        {
            string targetDir = "";
            try
            {
                IDirectoryInfo dirinfo;
                // SEP_12_0 reads TargetDir from the "SPC" key and every other release reads it
                // from "SEPM", so SetMR must run before this.
                if (Local.MajorRelease == MajorRelease.SEP_12_0)
                {
                    dirinfo = DirectoryInfo.LookupFromRegistryValue(Db,
                                @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SPC",
                                @"TargetDir", SystemView.X86ON64);
                }
                else
                {
                    dirinfo = DirectoryInfo.LookupFromRegistryValue(Db,
                                @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SEPM",
                                @"TargetDir", SystemView.X86ON64);
                }
                    // A null lookup result throws here; the catch leaves targetDir empty and
                    // nothing is mapped.
                    targetDir = dirinfo.NativePath;
                // Mapped under the name LicenseDirectories expands. EPConsoleInfo.Write maps the
                // same folder again under "EPConsole.Folder.TargetDir".
                MapDir(SystemView.X64, targetDir, @"EPConsole.TargetDir");
            }
            catch (Exception)
            {
            }
            // Assigned even when empty; SetDataDir tests for that and retries once.
            Local.TargetDir = targetDir;
        }


		// ===============================
		// Set runtime details
		// ===============================

        private void SetDataDir()
        {
            string datadir = "";
            string targetDir = Local.TargetDir;
            // One retry only. If the target is still empty, the path below becomes a root-relative
            // "\tomcat\etc\conf.properties" and collection will most likely fall into the catch.
            if (String.IsNullOrEmpty(targetDir))
            {
                SetTargetDir();
                targetDir = Local.TargetDir;
            }
            
            // find the conf.properties file
            TextFileCollector collector = new TextFileCollector(targetDir + @"\tomcat\etc\conf.properties");
            try
            {
                // This file is small, collect all at once, also gets ID
                long fileId = collector.Collect(Db, null);

                // The data folder is the scm.agent.root property of the collected file.
                datadir = ConfigFileInfo.LookupProperty(Db, fileId, @"scm.agent.root");

                // Always write the data dir, reinstalling it will be the same
                MapDir(SystemView.X86ON64, datadir, "EPConsole.Folder.DataDir");
                Local.DataDir = datadir;
            }
            catch
            {
                // Fall back to the data folder under the target dir
                Local.DataDir = Local.TargetDir + "\\data";
            }
        }

        private void SetUiMode()
        {
            App.Current.CmdLine.IsCmdLineOption(CmdLineOption.ReportForLicensingOnlyMode);
        }

        // This will change the RId number depending on the major version of the console
        // We need to do this because the data collection rules are very different for different versions
        private void SetRIdandRVersion()
        {
            // RVersion first comes from an exact version match, when there is one. The switch
            // below can overwrite it: for SEP_11_0, for SEP_12_0, and for small-business editions
            // of SEP_12_1, SEP_12_1_2 and SEP_12_1_5.
            SdProdVersion matchedVersion = EpConsoleRecognizedVersions.Versions.Find(x => x.VersionString.Equals(this.Version));
            if (matchedVersion != null)
            {
                this.RVersion = matchedVersion.RVersion;
            }

            // Setting plugin rid for new version
            switch (Local.MajorRelease)
            {
                case MajorRelease.SEP_11_0:
                    this.RId = 54619; // SEP & SMB 11.0 rid
                    this.RVersion = 54620;
                    break;
                case MajorRelease.SEP_12_0:
                    this.RId = 55357; // SMB 12.0 rid
                    this.RVersion = 57368;
                    break;
                case MajorRelease.SEP_12_1:
                case MajorRelease.SEP_12_1_2:
                    // Traced example: SEP_12_1_5 with SMALL_BUSINESS gives RId 55357 and RVersion
                    // 63593; as ENTERPRISE it gives RId 54619 and keeps the table RVersion.
                    if (Local.Edition == Edition.SMALL_BUSINESS)
                    {
                        this.RId = 55357; // SMB 12.0 rid
                        this.RVersion = 60465;
                    }
                    else
                    {
                        this.RId = 54619; // Enterprise rid
                    }
                    break;
                case MajorRelease.SEP_12_1_5:
                    if (Local.Edition == Edition.SMALL_BUSINESS)
                    {
                        this.RId = 55357; // SMB 12.0 rid
                        this.RVersion = 63593;
                    }
                    else
                    {
                        this.RId = 54619; // Enterprise rid
                    }
                    break;
            case MajorRelease.SEP_12_1_6:
                    this.RId = 54619; // Enterprise rid
                    break;
                case MajorRelease.SEP_14:
                // Any release not listed, including SEP_14, gets the enterprise rid, and RVersion
                // stays as set from the table.
                default:
                    this.RId = 54619; // Enterprise rid
                    break;
            }
        }

        // Use the version number to determine the major release the EP console is.
        private void SetMR()
        {
            // Prefixes are tested in order and the first match wins. "12.1.671.4971" is tested
            // before the "12.1.6" branch, so it maps to SEP_12_1 rather than SEP_12_1_6. Matching
            // is by prefix, so "12.1.1000.157" matches "12.1.1", and "12.1.5337.5000" becomes
            // SEP_12_1_5.
            if (this.Version.StartsWith("11.0"))
            {
                Local.MajorRelease = MajorRelease.SEP_11_0;
            }
            else if (this.Version.StartsWith("12.0"))
            {
                Local.MajorRelease = MajorRelease.SEP_12_0;
            }
            else if (this.Version.StartsWith("12.1.671.4971"))
            {
                Local.MajorRelease = MajorRelease.SEP_12_1;
            }
            else if (this.Version.StartsWith("12.1.0") || this.Version.StartsWith("12.1.1"))
            {
                Local.MajorRelease = MajorRelease.SEP_12_1;
            }
            else if (this.Version.StartsWith("12.1.2") || this.Version.StartsWith("12.1.3") ||this.Version.StartsWith("12.1.4"))
            {
                Local.MajorRelease = MajorRelease.SEP_12_1_2;
            }
            else if (this.Version.StartsWith("12.1.5"))
            {
                Local.MajorRelease = MajorRelease.SEP_12_1_5;
            }
            else if (this.Version.StartsWith("12.1.6") || this.Version.StartsWith("12.1.7"))
            {
                Local.MajorRelease = MajorRelease.SEP_12_1_6;
            }
            else
            {
                // Any version that matches none of the prefixes, such as one beginning "14", is
                // treated as SEP_14.
                Local.MajorRelease = MajorRelease.SEP_14;
            }
        }

        // Use the ProductType String of SEPM to determine the edition of the product.
        private void SetEdition()
        {
            // Releases not reading the registry get a fixed edition. For SEP_12_1, SEP_12_1_2 and
            // SEP_12_1_5 the edition comes from the "SEPM" ProductType value.
            switch (Local.MajorRelease)
            {
                case MajorRelease.SEP_11_0:
                    Local.Edition = Edition.ENTERPRISE;
                    break;
                case MajorRelease.SEP_12_0:
                    Local.Edition = Edition.SMALL_BUSINESS;
                    break;
                case MajorRelease.SEP_12_1:
                case MajorRelease.SEP_12_1_2:
                case MajorRelease.SEP_12_1_5:
                    // collect string ProductType of SEPM at "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SEPM" with value TYPE
                    RegistryCollector regCollector = new RegistryCollector(Db);
                    Alvovio.Diag.Os.StRegValue stReg;
                    string prod_type = string.Empty;
                    try
                    {
                        // The value is first stored in the database; the returned id is then used
                        // to read it back through StRegValue.Lookup.
                        long id = regCollector.CollectValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SEPM", "ProductType", SystemView.X86ON64);
                        stReg = StRegValue.Lookup(Db, id);
                        if (stReg.IsPresent())
                        {
                            prod_type = stReg.Value;
                        }
                    }
                    catch (Exception)
                    {
                        Local.Edition = Edition.UNKNOWN;
                    }
                    // A failed lookup also leaves prod_type empty, so this branch sets UNKNOWN
                    // again in that case.
                    if (string.IsNullOrEmpty(prod_type))
                    {
                        Local.Edition = Edition.UNKNOWN;
                    }
                    else if (prod_type.Contains("sepe"))
                    {
                        Local.Edition = Edition.ENTERPRISE;
                    }
                    else if (prod_type.Contains("sepsb"))
                    {
                        Local.Edition = Edition.SMALL_BUSINESS;
                    }
                    else
                    {
                        Local.Edition = Edition.UNKNOWN;
                    }
                    break;
                case MajorRelease.SEP_12_1_6:
                case MajorRelease.SEP_14:
                    Local.Edition = Edition.ENTERPRISE;
                    break;
            }
            SetDbVarEdition();
        }
        /// <summary>
        /// These three strings are exactly the ones EPConsoleInfo.Read compares against, so both
        /// places must change together.
        /// </summary>
        private void SetDbVarEdition()
        {
            switch (Local.Edition)
            {
                case Edition.ENTERPRISE:
                    DbVar.Set<string>(Db, @"EPConsole.Edition", "EPConsole_EnterpriseEdition_LT");
                    break;
                case Edition.SMALL_BUSINESS:
                    DbVar.Set<string>(Db, @"EPConsole.Edition", "EPConsole_SmallBusinessEdition_LT");
                    break;
                case Edition.UNKNOWN:
                default:
                    DbVar.Set<string>(Db, @"EPConsole.Edition", "EPConsole_UnknownEdition_LT");
                    break;
            }
        }
        #endregion

		private void Current_DisplayUiExt(UiDotNetType dotNet, UiProductScans uiProductScan)
		{
			// Only the SDUX UI type loads the scan extension; other types do nothing.
			switch (dotNet)
			{
				case UiDotNetType.SDUX:	// Cannot be Enum.Switch as it is v1.1 compatible
					// The checked categories are copied into a new list before being passed to
					// ScanTest.
					ScanUiExt.Load(@"EPConsoleUi3.dll",
							@"Alvovio.Diag.Products.ScanTest", this, new List<ProdScan.CategoryType>(uiProductScan.Checked));
					break;
			}
		}

        /// <summary>
        /// Plain holder for the values a saved report needs. Write persists MajorRelease and the
        /// folders; Edition goes through SetDbVarEdition and Status is not stored, so Read takes
        /// Status from the plugin.
        /// </summary>
        public class EPConsoleInfo
        {
            public ProductStatus Status { get; set; }
            public EPConsole.MajorRelease MajorRelease { get; set; }
            public EPConsole.Edition Edition { get; set; }
            public string TargetDir { get; set; }
            public string DataDir { get; set; }

            public void Read(EPConsole plugin)
            {
                Status = plugin.Status;
                // When no value was stored, the release defaults to SEP_12_1.
                this.MajorRelease = (EPConsole.MajorRelease)DbVar.Get<int>(plugin.Db, "EPConsole.MajorRelease", (int)EPConsole.MajorRelease.SEP_12_1);
                string edition = DbVar.Get<string>(plugin.Db, "EPConsole.Edition", "");
                // Any stored string other than the two known keys, including an empty one, becomes
                // UNKNOWN.
                this.Edition = edition == "EPConsole_SmallBusinessEdition_LT" ? EPConsole.Edition.SMALL_BUSINESS : (edition == "EPConsole_EnterpriseEdition_LT" ? EPConsole.Edition.ENTERPRISE : EPConsole.Edition.UNKNOWN);
                // Either folder may come back null when it was never mapped.
                TargetDir = ReadMappedDir(plugin, SystemView.X86ON64, "EPConsole.Folder.TargetDir");
                DataDir = ReadMappedDir(plugin, SystemView.X86ON64, "EPConsole.Folder.DataDir");
            }

            public void Write(EPConsole plugin)
            {
                ObjectName owner = new ObjectName();
                DbVar.Set<int>(plugin.Db, "EPConsole.MajorRelease", (int)this.MajorRelease, owner);
                // Empty folders are skipped, so only discovered directories are mapped.
                if (!string.IsNullOrEmpty(TargetDir))
                {
                    plugin.MapDir(SystemView.X86ON64, TargetDir, "EPConsole.Folder.TargetDir");
                }
                if (!string.IsNullOrEmpty(DataDir))
                {
                    plugin.MapDir(SystemView.X86ON64, DataDir, "EPConsole.Folder.DataDir");
                }
            }

            /// <summary>
            /// Returns null when there is no mapping, when the mapping has DirId 0, when no file
            /// record exists, or when any lookup throws.
            /// </summary>
            private string ReadMappedDir(EPConsole plugin, SystemView view, string name)
            {
                try
                {
                    FsRegMap map = FsRegMap.Lookup(plugin.Db, name, LinkType.DIR, null);
                    if (map == null || map.DirId == 0)
                    {
                        return null;
                    }
                    IFileInfo info = FileInfo.Lookup(plugin.Db, map.DirId);
                    if (info != null)
                    {
                        return info.NativePath;
                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// UNKNOWN is 0, so it is the default value of an unassigned Edition.
        /// </summary>
        public enum Edition
        {
            UNKNOWN = 0,
            SMALL_BUSINESS = 1,
            ENTERPRISE = 2,
        }

        /// <summary>
        /// Saved as an int under "EPConsole.MajorRelease" and cast back on read, so these numeric
        /// values must stay fixed for reports that were already saved.
        /// </summary>
        public enum MajorRelease
        {
            SEP_11_0 = 0,
            SEP_12_0 = 1,
            SEP_12_1 = 2,
            SEP_12_1_2 = 3,
            SEP_12_1_5 = 4,
            SEP_12_1_6 = 5,
            SEP_14 = 6,
        }
    }
}
