/*
 * Detects, describes and meters one licensed server product for the diagnostic engine. OnInit
 * hooks the UI event and reads the service's ImagePath from the 32-bit registry view; if that file
 * exists, it sets Version and marks the product installed. CollectProduct later writes product
 * variables, file details, directory mappings, a summary document and help links to Db.
 * ReadProduct only rebuilds the release IDs and debug mode. GetMeterCounts turns the license list
 * into one display entry, and PELVEZORecognizedVersions supplies the static version table. OnInit
 * has to run before CollectProduct, because Version and the installed status drive nearly every
 * later step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Products;
using Alvovio.Help;
using Alvovio.Help.DC;
using static Alvovio.Help.UiProperties;



namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Product plug-in whose installed state and Version come only from OnInit. MajorReleaseVersion
    /// and the directory mappings are derived from that Version later.
    /// </summary>
    public class PELVEZO : LicensedProductWrite, Alvovio.Diag.Database.ISfdcProduct
    {
        public string SfdcName { get { return _SfdcName; } }
        /// <summary>
        /// Internal so that the PELVEZOProdVersion constructor can reuse the same name for every
        /// recognized-version row.
        /// </summary>
        internal const string _SfdcName = "Mail Security for Microsoft Exchange";
        public string SfdcFamily { get { return "Core"; } }
        public string SfdcFamilyLTID { get { return "SfdcFamilyCore_LT"; } }

        public override Alvovio.Help.ProductBrand Brand { get { return ProductBrand.Selsarex; } }

        public const string ProductName = "PELVEZO_LT";
        public const string ProductShortName = "PELVEZO";
        public const string PELVEZOClientDisplayUiExt = "PELVEZOClientDisplayUiExt";

        /// <summary>
        /// The setters are empty, so any assignment is dropped and these four values never change.
        /// </summary>
        public override string Name { get { return ProductName; } set { } }
        public override string ShortName { get { return ProductShortName; } set { } }
        public override ProductType Type { get { return ProductType.Server; } set { } }
        public override bool IsDisplayed { get { return true; } set { } }

        public override List<string> ProductFileXml
        {
            get { return new List<string>() { "PELVEZO.xml" }; }
        }


        public override System.Reflection.Assembly Assembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }

        public override ObjectName Source { get { return new ObjectName(this); } set { } }

        /// <summary>
        /// MajorReleaseVersion is static and is set only in CollectProductInfo. Until a collection
        /// has run, this is false even when the product is installed.
        /// </summary>
        public override bool HasDebugLogging { get { return IsInstalled && !String.IsNullOrEmpty(MajorReleaseVersion); } }
        public override bool HasAdvancedDebugOptions { get { return IsInstalled; } }
        public override DebugModel CurrentDebugSettings
        {
            get
            {
                DebugModel DebugSettings;
                // A new model is built and filled from the system on every read, so callers always
                // get current settings rather than a cached copy.
                DebugSettings = new MSMSEDebugModel();
                DebugSettings.ReadFromSystem();
                return DebugSettings;
            }
        }

        /// <summary>
        /// Loads the extra debug UI only for the three-pane shell and only when the Basic category
        /// is among the scan categories. A load failure is swallowed, so the host UI carries on
        /// without the extension.
        /// </summary>
        public override void DisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> scan_categories)
        {
            if (dotNet == UiDotNetType.Shell3Pane)
            {
                List<CategoryType> categories = new List<CategoryType>(scan_categories);
                if (categories.Contains(CategoryType.Basic))
                {
                    try
                    {
                        ScanUiExt.Load("PELVEZOUi3.dll", "Alvovio.Diag.Products.PELVEZODebugUI3", this, scan_categories);
                    }
                    catch
                    {
                    }
                }
            }

        }
        /// <summary>
        /// Builds the advanced debug options object from the named type in the separate UI
        /// assembly, so this assembly needs no direct reference to it.
        /// </summary>
        public override IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi()
        {
            return CreateUi<IAdvancedDebugOptionsUi>("PELVEZOUi3.dll", "Alvovio.Diag.Products.AdvDebugOptsVM");
        }

        /// <summary>
        /// Shared by every instance, because it is static; only this class can write it.
        /// </summary>
        public static string MajorReleaseVersion { get; private set; }

        protected override ICollection<SdProdVersion> RecognizedVersions { get { return PELVEZORecognizedVersions.Versions; } }

        /// <summary>
        /// Subscribes the UI handler first, so it is attached even when detection fails. Any
        /// exception while reading the registry leaves Status and Version as they were. The product
        /// only counts as installed when the service image file exists and its version can be read.
        /// </summary>
        public override void OnInit()
        {
            AppUi.Current.DisplayUiExt += new AppUi.DisplayUiExtEventHandler(PELVEZODebugUiExt);

            try
            {
                using (RegKey subKey = RegKey.Open(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\PELVEZO", SystemView.Explicit_32bit))
                {
                    string image_path = subKey.GetStringValue("ImagePath", null);
                    if (image_path != null)
                    {
                        image_path = Alvovio.Diag.Framework.WinApi.Path.UnquoteSpaces(image_path);
                        // The length test rejects values of three characters or fewer, such as a
                        // bare drive root like "C:\", before the file is checked.
                        if (image_path.Length > 3 && File.Exists(image_path))
                        {
                            try
                            {
                                this.Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(image_path).FileVersion;
                                this.Status = ProductStatus.Installed;
                                return;
                            }
                            catch { this.Version = null; }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Always writes the product variable and the three help links. The directory, summary and
        /// debug steps run only when installed, because WriteServerDir takes the first three
        /// characters of Version. CollectProductInfo runs before SetRIDs, and both run before those
        /// installed-only steps.
        /// </summary>
        public override void CollectProduct()
        {
            new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.Product, "Alvovio Mail Security for Microsoft Exchange").Write(this.Db);
            DbVar.Set(this.Db, ShortName, "Alvovio Mail Security for Microsoft Exchange", new ObjectName(this));
            CollectProductInfo();
            SetRIDs();
            if (this.IsInstalled)
            {
                WriteServerDir();
                WriteLicenseDir();
                WriteCmfDir();
                WriteDebugLogDir();
                // Loads the summary XAML as an embedded resource from this assembly and stores it
                // in Db as the PELVEZOSummary document.
                new FlowDoc("PELVEZOSummary", SdResource.GetString(System.Reflection.Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_PELVEZO.xaml"), new ObjectName(), SdProd.ProductShortName.PELVEZO.ToString()).Write(this.Db);
                SetDebugMode();
            }

            // All three links use the same product name and the key ShortName + ".0", which is
            // "PELVEZO.0", plus the brand as an int. Only the link key differs.
            new BrileRoLink(BrileRoLink.Key.AppName, ProductName, ProductShortName + ".0", (int)Brand).Write(Db);
            new BrileRoLink(BrileRoLink.Key.ProductName, ProductName, ProductShortName + ".0", (int)Brand).Write(Db);
            new BrileRoLink(BrileRoLink.Key.HelpFile, ProductName, ProductShortName + ".0", (int)Brand).Write(Db);
        }

        /// <summary>
        /// Used instead of CollectProduct when data is only read back. It rebuilds the in-memory
        /// IDs and debug mode and writes no directories.
        /// </summary>
        public override void ReadProduct()
        {
            SetRIDs();
            SetDebugMode();
        }

        public override bool IsLicensable
        {
            // Installed versions below retail 7.0, such as the 6.5.x releases, are reported as not
            // licensable.
            get { return IsInstalled && this.InstalledVersion >= new SdVersion(SdVersion.Type.Retail, "7.0"); }
        }

        /// <summary>
        /// A new dictionary on each access. Its keys are the same license names that GetMeterCounts
        /// matches on.
        /// </summary>
        public override Dictionary<String, SdVersion> LicenseFeatures
        {
            get
            {
                return new Dictionary<String, SdVersion>
                {
                    { "SAVFMSE Virus Definitions", new SdVersion(SdVersion.Type.Retail, "7.0") },
                    { "Brightmail AntiSpam Content", new SdVersion(SdVersion.Type.Retail, "1.0") },
                };
            }
        }

        /// <summary>
        /// Always returns exactly one MeterCount: one for an empty list, otherwise one from the
        /// if/else chain. The antispam-content licenses decide the result. The SAVFMSE Virus
        /// Definitions license matters only when there are none of those, or when none are active
        /// or recently expired.
        /// </summary>
        public override List<MeterCount> GetMeterCounts(List<License> licenses)
        {
            List<MeterCount> mcs = new List<MeterCount>();

            if (licenses.Count == 0)
            {
                mcs.Add(new MeterCount("NotLicensed_LT", "", null));
                return mcs;
            }

            // Expired licenses for which ExpiredEarlierThan(d60DaysAgo) is false count as recently
            // expired. Older expired licenses are ignored everywhere below.
            DateTime d60DaysAgo = DateTime.Today.AddDays(-60);

            bool SAVFMSEValid = licenses.TrueForAny(license => license.Name == "SAVFMSE Virus Definitions" && license.IsActive);
            bool SAVFMSEExpired = licenses.TrueForAny(license => license.Name == "SAVFMSE Virus Definitions" && !license.IsActive && !license.ExpiredEarlierThan(d60DaysAgo));

            List<License> brightmailLicenses = licenses.FindAll(license => license.Name == "Brightmail AntiSpam Content");
            // Both totals use -1 to mean unlimited. Once a total is -1, the >= 0 test stops
            // further additions. For example, counts 10, then an unlimited license, then 5 leave
            // the total at -1.
            long brightmailValidCount = 0;
            long brightmailExpiredCount = 0;
            foreach (License brightmailLicense in brightmailLicenses)
            {
                // XLPD are 1-year licenses for 10 seats (previously they were EXEC for 30 days)
                // EVAL are 10-day evaluation license for 10 seats
                // PARTNER are special evaluation licenses for partners that do not expire
                if (ClassifyKey(brightmailLicense) == LicenseType.Eval)
                {
                    // Eval licenses are lifted to int.MaxValue seats. This sets Count on the
                    // License objects the caller passed in, so the change is visible after the
                    // call. The totals are long, so adding two such licenses gives 4294967294 and
                    // does not overflow.
                    brightmailLicense.Count = int.MaxValue;
                }

                if (brightmailLicense.IsActive)
                {
                    // IsUnlimited is tested before Count, so an unlimited license never adds its
                    // own Count. A null Count adds 0.
                    if (brightmailLicense.IsUnlimited) brightmailValidCount = -1;
                    else if (brightmailValidCount >= 0) brightmailValidCount += (brightmailLicense.Count ?? 0);
                }
                else if (!brightmailLicense.ExpiredEarlierThan(d60DaysAgo))
                {
                    if (brightmailLicense.IsUnlimited) brightmailExpiredCount = -1;
                    else if (brightmailExpiredCount >= 0) brightmailExpiredCount += (brightmailLicense.Count ?? 0);
                }
            }

            // The active and expired lists split the same licenses by IsActive, and the recent
            // list is the expired list cut down by the 60-day window.
            List<License> validBrightmailLicenses = brightmailLicenses.FindAll(license => license.IsActive);
            List<License> expiredBrightmailLicenses = brightmailLicenses.FindAll(license => !license.IsActive);
            List<License> recentlyExpiredBrightmailLicenses = expiredBrightmailLicenses.FindAll(license => !license.ExpiredEarlierThan(d60DaysAgo));

            //from here, write all meter count stuff
            if (brightmailLicenses.Count == 0)
            {
                // With no antispam-content licenses the label is always Valid_LT. It gets the
                // Expired_LT note unless a SAVFMSE license is active.
                if (SAVFMSEValid) mcs.Add(new MeterCount("Valid_LT", "", null));
                else mcs.Add(new MeterCount("Valid_LT", "", "Expired_LT"));
            }
            else if (validBrightmailLicenses.TrueForAny(license => license.IsUnlimited))
            {
                // Any active unlimited antispam license outranks every other case.
                mcs.Add(new MeterCount("Unlimited_LT", "", null));
            }
            else if (validBrightmailLicenses.Count > 0)
            {
                // No active license is unlimited here, so brightmailValidCount is a plain number.
                // If a recently expired license is unlimited, no "+" extra is shown.
                if (recentlyExpiredBrightmailLicenses.TrueForAny(license => license.IsUnlimited && !license.IsActive))
                {
                    // The singular label is used only when the total is exactly 1.
                    mcs.Add(new MeterCount(ToCountString(brightmailValidCount), brightmailValidCount == 1 ? "User_LT" : "Users_LT", null));
                }
                else if (recentlyExpiredBrightmailLicenses.Count > 0)
                {
                    // For example, 10 active seats and 5 recently expired seats give "10",
                    // "Users_LT" and "+ 5".
                    mcs.Add(new MeterCount(ToCountString(brightmailValidCount), brightmailValidCount == 1 ? "User_LT" : "Users_LT", "+ " + brightmailExpiredCount));
                }
                else
                {
                    mcs.Add(new MeterCount(ToCountString(brightmailValidCount), brightmailValidCount == 1 ? "User_LT" : "Users_LT", null));
                }
            }
            else if (recentlyExpiredBrightmailLicenses.TrueForAny(license => license.IsUnlimited))
            {
                // No antispam license is active from here on. A recently expired unlimited one
                // shows as Unlimited_LT with Expired_LT.
                mcs.Add(new MeterCount("Unlimited_LT", "", "Expired_LT"));
            }
            else if (recentlyExpiredBrightmailLicenses.Count > 0)
            {
                // Only limited recently expired licenses remain, so the expired total is shown.
                // The third argument is an empty string here, not null.
                mcs.Add(new MeterCount(ToCountString(brightmailExpiredCount), brightmailExpiredCount == 1 ? "User_LT" : "Users_LT", ""));
            }
            else if (SAVFMSEValid)
            {
                // Antispam licenses exist, but all of them expired before the window, so the
                // SAVFMSE license status is used instead.
                mcs.Add(new MeterCount("Valid_LT", "", null));
            }
            else if (SAVFMSEExpired)
            {
                mcs.Add(new MeterCount("Valid_LT", "", "Expired_LT"));
            }
            else
            {
                mcs.Add(new MeterCount("Expired_LT", "", null));
            }
            return mcs;
        }

        /// <summary>
        /// Turns the -1 unlimited marker into the Unlimited_LT token; any other value is printed as
        /// a number.
        /// </summary>
        private string ToCountString(long count)
        {
            return count < 0 ? "Unlimited_LT" : count.ToString();
        }


        /// <summary>
        /// The first matching test wins, so the order matters. A trial named "... 10 Day License"
        /// is Eval, not Exec. A "Not For Resale" license with GracePeriod 0 is Eval, not Xlpd.
        /// </summary>
        protected override LicenseType ClassifyKey(Alvovio.Diag.Tables.License license)
        {
            // XLPD are 1-year licenses for 10 seats (previously they were EXEC for 30 days)
            // EVAL are 10-day evaluation license for 10 seats
            // PARTNER are special evaluation licenses for partners that do not expire
            if (license.LicenseName.EndsWith("1 Year License")) return LicenseType.Xlpd;
            // Eval is the only type that GetMeterCounts treats specially, by lifting its seat
            // count.
            if (license.LicenseName.EndsWith("10 Day License")) return LicenseType.Eval;
            if (license.LicenseName.EndsWith("Partner Program Evaluation License")) return LicenseType.Exec;
            if (license.IsTrial) return LicenseType.Exec;
            if (license.GracePeriod <= 0) return LicenseType.Eval;
            if (license.LicenseName.Contains("Not For Resale")) return LicenseType.Xlpd;
            return LicenseType.Full;
        }

        /// <summary>
        /// Called from ReadProduct every time, but from CollectProduct only when the product is
        /// installed.
        /// </summary>
        void SetDebugMode()
        {
            // This only takes effect in debug-wizard mode. It keeps the UI handler that OnInit
            // attached attached once, not a second time, and switches the UI to the wizard.
            if (App.Current.CmdLine.IsDebugWizardMode())
            {
                // Delegates made from the same instance method compare equal, so this removal
                // drops the handler that OnInit added before it is added again.
                AppUi.Current.DisplayUiExt -= new AppUi.DisplayUiExtEventHandler(PELVEZODebugUiExt);
                AppUi.Current.DisplayUiExt += new AppUi.DisplayUiExtEventHandler(PELVEZODebugUiExt);
                // Stores a true flag in Db under the PELVEZOClientDisplayUiExt name, so the client
                // UI extension choice is recorded with the collected data.
                DbVar.Set(Db, PELVEZOClientDisplayUiExt, true, new ObjectName());
                AppUi.Current.Displayed = AppUi.UiType.Wizard;
            }
        }

        /// <summary>
        /// Event adapter that passes on the checked categories of the scan as the category list.
        /// </summary>
        private void PELVEZODebugUiExt(UiDotNetType dotNet, UiProductScans uiProductScan)
        {
            PELVEZO_DisplayUiExt(dotNet, uiProductScan.Checked, uiProductScan);
        }
        /// <summary>
        /// Acts only when the Basic category is present. WizardCategory and any other UI type do
        /// nothing, and only the three-pane shell loads the debug UI.
        /// </summary>
        public void PELVEZO_DisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories, UiProductScans scans)
        {
            List<CategoryType> categoryList = new List<CategoryType>(categories);
            bool bBasicCategory = categoryList.Contains(CategoryType.Basic);
            if (bBasicCategory)
            {
                switch (dotNet)
                {
                    case UiDotNetType.WizardCategory:
                        // Nothing in Wizard Category
                        break;
                    case UiDotNetType.Shell3Pane:
                        try
                        {
                            ScanUiExt.Load("PELVEZOUi3.dll", "Alvovio.Diag.Products.PELVEZODebugUI3", this, categories);
                        }
                        catch (Exception ex)
                        {

                        }

                        break;
                }

            }
        }

        private void CollectProductInfo()
        {
            try
            {
                Alvovio.Diag.Os.FileInfo.CollectFromPathInRegistry(Db, @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\PELVEZO", @"ImagePath", SystemView.Explicit_32bit);

                if (this.Version != null && this.Version.Length >= 3)
                {
                    MajorReleaseVersion = this.Version.Substring(0, 3);
                }
            }
            catch (Exception e)
            {
            }
        }

        private void SetRIDs()
        {
            this.RId = 51980;

            if (null != this.Version)
            {
                if (this.Version.StartsWith("7.5")) this.RVersion = 63594; // 7.5
                else if (this.Version.StartsWith("7.0")) this.RVersion = 61969; // 7.0
                else if (this.Version.StartsWith("6.5")) this.RVersion = 58662; // 6.5
                else if (this.Version.StartsWith("6.0")) this.RVersion = 54345; // 6.0
                else if (this.Version.StartsWith("5.0")) this.RVersion = 51984; // 5.0
                else if (this.Version.StartsWith("4.6")) this.RVersion = 51983; // 4.6
                else if (this.Version.StartsWith("4.5")) this.RVersion = 51982; // 4.5
                else if (this.Version.StartsWith("4.0")) this.RVersion = 51981; // 4.0
            }

        }

        /// <summary>
        /// Assumes Version has at least three characters; it is called only when IsInstalled is
        /// true.
        /// </summary>
        private void WriteServerDir()
        {
            String mainVersion = this.Version.Substring(0, 3);

            // Stores the major.minor text, such as "7.5", as the InPathVersion product variable.
            new SdProdVar(ShortName, ShortName + ".InPathVersion", SdProdVarTbl.ValueType.Product, mainVersion).Write(Db);
            string installdir = "";
            try
            {
                // The value name joins the short name and the major.minor version, for example
                // "PELVEZO7.5". If the lookup fails, installdir stays empty and an empty path is
                // still mapped.
                IDirectoryInfo reg = Alvovio.Diag.Os.DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\InstalledApps", ProductShortName + mainVersion, SystemView.Explicit_64bit);
                installdir = reg.NativePath;
            }
            catch (Exception ex)
            {

            }
            MapDir(SystemView.Explicit_64bit, installdir, "PELVEZO.Folder.Install");
        }
        /// <summary>
        /// No mapping is written when the default license directory is null.
        /// </summary>
        private void WriteLicenseDir()
        {
            String licenseDir = Slic.GetDefaultDir();
            if (licenseDir != null)
            {
                MapDir(SystemView.Explicit_64bit, licenseDir, "PELVEZO.Folder.License");
            }
        }


        /// <summary>
        /// If GetCmafDir throws, an empty path is still mapped under the Cmaf folder name.
        /// </summary>
        private void WriteCmfDir()
        {
            string cmfDir = string.Empty;
            try
            {
                cmfDir = GetCmafDir();
            }
            catch (Exception e)
            {
            }
            MapDir(SystemView.Explicit_64bit, cmfDir, "PELVEZO.Folder.Cmaf");
        }

        /// <summary>
        /// Reads the UI InstallDir and treats the text after its last backslash as the component
        /// version. It then looks up that version's own InstallDir. When the two paths match
        /// ignoring case, that spelling is returned; otherwise the UI path is. The registry key
        /// variable is written in both cases, but not when no version was found or a lookup threw.
        /// </summary>
        private string GetCmafDir()
        {
            string szCmafDir = string.Empty;

            try
            {
                IDirectoryInfo oRegObj = Alvovio.Diag.Os.DirectoryInfo.LookupFromRegistryValue(Db, string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PELVEZO\{0}\UI", SdVersion.TrimVersion(Version, 1)), @"InstallDir", SystemView.Explicit_64bit);
                string sCmafDir = oRegObj.NativePath;

                //Obtain Cmaf version number.
                string sCmafVersion = string.Empty;
                sCmafDir.BisectAtLast('\\', out sCmafVersion);

                // With no version text, an empty string is returned and nothing is written.
                if (string.IsNullOrEmpty(sCmafVersion))
                    return szCmafDir;

                string sInstallDirByVersion = GetCmafDirByVersion(sCmafVersion);
                // Both sides are lowercased, so two paths that differ only in letter case count as
                // the same.
                if (sCmafDir.ToLower() == sInstallDirByVersion.ToLower())
                {
                    szCmafDir = sInstallDirByVersion;
                }
                else
                    szCmafDir = sCmafDir;

                WriteCmafRegToProdVar(sCmafVersion);
            }
            catch (Exception ex)
            {
            }

            return szCmafDir;
        }

        /// <summary>
        /// Returns an empty string when the versioned key or its InstallDir cannot be read.
        /// </summary>
        private string GetCmafDirByVersion(string sVersion)
        {
            string szCmafInstallDir = string.Empty;

            try
            {
                IDirectoryInfo oRegObj = Alvovio.Diag.Os.DirectoryInfo.LookupFromRegistryValue(Db, string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Cmaf\{0}", sVersion), @"InstallDir", SystemView.Explicit_64bit);
                szCmafInstallDir = oRegObj.NativePath;
            }
            catch
            {
            }

            return szCmafInstallDir;
        }

        /// <summary>
        /// Stores the versioned registry key path as a Path-type product variable, so later steps
        /// can find that key.
        /// </summary>
        private void WriteCmafRegToProdVar(string CmafVersion)
        {
            new SdProdVar()
            {
                ShortNameFK = this.ShortName,
                LookupName = "PELVEZO.CMaF.RegKey",
                Value = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Cmaf\{0}", CmafVersion),
                ValueType = SdProdVarTbl.ValueType.Path
            }
            .Write(this.Db);
        }

        /// <summary>
        /// The debug log folder is the application's private temp directory, mapped with the 64-bit
        /// view.
        /// </summary>
        private void WriteDebugLogDir()
        {
            MapDir(SystemView.Explicit_64bit, App.Current.PrivateTempDir, "PELVEZO.Folder.SH_DebugLog");
        }

        /// <summary>
        /// A new list on each access. Both advisories use the same product short name and the same
        /// two version values.
        /// </summary>
        protected override ICollection<SdSecurityAdvisory> SecurityAdvisories
        {
            get
            {
                return new List<SdSecurityAdvisory> {
                    new SdSecurityAdvisory (PELVEZO.ProductShortName,"6.5.0", "7.5.1", "ALERT1950", 0, "http://www.alvovio.com/docs/ALERT1950"),
                    new SdSecurityAdvisory (PELVEZO.ProductShortName,"6.5.0", "7.5.1", "ALERT1898", 0, "http://www.alvovio.com/docs/ALERT1898"),
                };
            }
        }

    }


    /// <summary>
    /// Builds a new list on every access, so callers can change it without affecting later reads.
    /// Each subclass sets Status in its constructor. An object initializer runs after the
    /// constructor, so a Status given there, as in the first four rows, takes effect.
    /// </summary>
    internal static class PELVEZORecognizedVersions
    {
        public static List<SdProdVersion> Versions
        {
            get
            {
                return new List<SdProdVersion>
			{
				new PELVEZOProdVersion { VersionString = "7.5.4.109", Status = SdProdVersionTbl.VersionStatus.Current, SfdcVersion = "7.5.4", HasSfdcEntry = true},
				new PELVEZOProdVersion { VersionString = "7.5.3.100", Status = SdProdVersionTbl.VersionStatus.Supported, SfdcVersion = "7.5.3", HasSfdcEntry = true},
				new PELVEZOProdVersion { VersionString = "7.5.1.83", Status = SdProdVersionTbl.VersionStatus.Supported, SfdcVersion = "7.5.1", HasSfdcEntry = true},
				new PELVEZOProdVersion { VersionString = "7.5.0.56", Status = SdProdVersionTbl.VersionStatus.Supported, SfdcVersion = "7.5", HasSfdcEntry = true},
				new PELVEZOProdVersionSupported { VersionString = "7.0.3.89", SfdcVersion = "7.0.3", HasSfdcEntry = true},
				new PELVEZOProdVersionSupported { VersionString = "7.0.2.73", SfdcVersion = "7.0.2", HasSfdcEntry = true },
				new PELVEZOProdVersionSupported { VersionString = "7.0.0.63", SfdcVersion = "7.0", HasSfdcEntry = true },
				new PELVEZOProdVersionSupported { VersionString = "6.5.7.279", SfdcVersion = "6.5.6", HasSfdcEntry = true },
				new PELVEZOProdVersionSupported { VersionString = "6.5.6.0", SfdcVersion = "6.5.6", HasSfdcEntry = true},
				new PELVEZOProdVersionSupported { VersionString = "6.5.5.255", SfdcVersion = "6.5.5", HasSfdcEntry = true },
				new PELVEZOProdVersionSupported { VersionString = "6.5.1.0", SfdcVersion = "6.5.1", HasSfdcEntry = true },
				new PELVEZOProdVersionSupported { VersionString = "6.5.0.57", SfdcVersion = "6.5", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.10", SfdcVersion = "6.0.10", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.9", SfdcVersion = "6.0.9", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.8", SfdcVersion = "6.0.8", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.7", SfdcVersion = "6.0.7", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.6", SfdcVersion = "6.0.6", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.5", SfdcVersion = "6.0.5", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.3", SfdcVersion = "6.0.3", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.2", SfdcVersion = "6.0.2", HasSfdcEntry = true },
				new PELVEZOProdVersionEol { VersionString = "6.0.1", SfdcVersion = "6.0.1", HasSfdcEntry = true},
				new PELVEZOProdVersionEol {VersionString = "6.0.0", SfdcVersion = "6.0", HasSfdcEntry = true },
				new PELVEZOProdVersionEol {VersionString = "5.0", SfdcVersion = "5.0", HasSfdcEntry = true },
				new PELVEZOProdVersionNotSupported { VersionString = "4.6", SfdcVersion = "4.6.x", HasSfdcEntry = true },
				new PELVEZOProdVersionNotSupported { VersionString = "4.5", SfdcVersion = "4.5.x", HasSfdcEntry = true },
				new PELVEZOProdVersionNotSupported { VersionString = "4.0", SfdcVersion = "4.0.x", HasSfdcEntry = true },	
			};
            }
        }

        /// <summary>
        /// Fills in the product's short name, display name and sales name from the PELVEZO
        /// constants for every row.
        /// </summary>
        class PELVEZOProdVersion : SdProdVersion
        {
            public PELVEZOProdVersion()
            {
                this.ShortName = PELVEZO.ProductShortName;
                this.Name = PELVEZO.ProductName;
                this.SfdcProduct = PELVEZO._SfdcName;
            }
        }

        /// <summary>
        /// Each subclass only fixes Status, so one table row needs just its version strings.
        /// </summary>
        class PELVEZOProdVersionNotSupported : PELVEZOProdVersion
        {
            public PELVEZOProdVersionNotSupported()
            {
                this.Status = SdProdVersionTbl.VersionStatus.NotSupported;
            }
        }
        class PELVEZOProdVersionSupported: PELVEZOProdVersion
        {
            public PELVEZOProdVersionSupported()
            {
                this.Status = SdProdVersionTbl.VersionStatus.Supported;
            }
        }
        class PELVEZOProdVersionEol : PELVEZOProdVersion
        {
            public PELVEZOProdVersionEol()
            {
                this.Status = SdProdVersionTbl.VersionStatus.Eol;
            }
        }
    }
}
