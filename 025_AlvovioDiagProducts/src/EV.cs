/*
 * Describes the Enterprise Vault server product to the diagnostics framework: fixed identity
 * properties, a table of recognized versions, installation detection and collection, and the
 * choice of UI extensions to load. QuickIsInstalled and CollectProduct both read KitType under the
 * same Install registry key, and treat the product as installed only when that value contains
 * "Server". CollectProduct then records the version, maps the install directory, and writes a
 * product variable and a summary document to Db. Along the way, SetRIDs turns the version string
 * into RId and RVersion. DisplayUiExt reads the installed state back from its own database handle
 * and sets FromSupport as a side effect of the extensions it picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The identity overrides below return constants and their setters discard the assigned value,
    /// so assigning Name, ShortName, Type, IsDisplayed or Source has no effect.
    /// </summary>
    public class EV : ProductWrite
    {
        public const string ProductName = "EV_LT";
        public const string ProductShortName = "EV";
        /// <summary>
        /// Cleared at the start of every DisplayUiExt call. It is set true only when the server is
        /// installed and a logs or vault-store scan category was requested.
        /// </summary>
        public bool FromSupport { get; set; }

        public override ProductBrand Brand { get { return ProductBrand.EnterpriseVault; } }

        public override string Name
        {
            get { return ProductName;}
            set {}
        }

        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }

        public override ProductType Type { get { return ProductType.Application; } set {} }

        public override bool IsDisplayed { get { return true; } set {} }

        /// <summary>
        /// Builds a new single-entry list on each read, so a caller changing the list does not
        /// affect later reads.
        /// </summary>
        public override List<string> ProductFileXml { get { return new List<string>(new string[] { "EV.xml" }); } }

        /// <summary>
        /// Returns the assembly holding this code; CollectProduct loads its summary XAML resource
        /// from the same assembly.
        /// </summary>
        public override Assembly Assembly { get { return Assembly.GetExecutingAssembly();} }

        public override ObjectName Source
        {
            // A new ObjectName for this instance is created on every read.
            get { return new ObjectName(this); }
            set {}
        }

        #region ReportsDisplay
        /// <summary>
        /// Only the ForSupport category offers advanced scan options; the array is static and
        /// shared by all instances.
        /// </summary>
        static CategoryType[] AdvScanCategories = new[] { CategoryType.ForSupport };
        public override IEnumerable<CategoryType> CategoriesWithAdvancedScanOptions { get { return AdvScanCategories; } }

        /// <summary>
        /// Rebuilt on every access and ordered newest first. CollectProduct depends on that order:
        /// when the server is not found, it takes the first entry (11.0.0.1351, Current) as the
        /// EVVersion value. Entries from 7.5 down are built without the trailing complete version
        /// string.
        /// </summary>
        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                return new List<SdProdVersion> {
                    new SdProdVersion(ProductShortName, "11.0.0.1351", ProductName, SdProdVersionTbl.VersionStatus.Current, "11.0.0.1351"),
                    new SdProdVersion(ProductShortName, "10.0.4.1354", ProductName, SdProdVersionTbl.VersionStatus.Supported, "10.0.4.1354"),
                    new SdProdVersion(ProductShortName, "10.0.4.1333", ProductName, SdProdVersionTbl.VersionStatus.Supported, "10.0.4.1333"),
                    new SdProdVersion(ProductShortName, "10.0.4.1293", ProductName, SdProdVersionTbl.VersionStatus.Supported, "10.0.4.1293"),
                    new SdProdVersion(ProductShortName, "10.0.4.1189", ProductName, SdProdVersionTbl.VersionStatus.Supported, "10.0.4.1189"),
                    new SdProdVersion(ProductShortName, "10.0.3.1090", ProductName, SdProdVersionTbl.VersionStatus.Supported, "10.0.3.1090"),
                    new SdProdVersion(ProductShortName, "10.0.2.1112", ProductName, SdProdVersionTbl.VersionStatus.Supported, "10.0.2.1112"),
                    new SdProdVersion(ProductShortName, "10.0.1.1171", ProductName, SdProdVersionTbl.VersionStatus.Supported, "10.0.1.1171"),
                    new SdProdVersion(ProductShortName, "10.0.0.1307", ProductName, SdProdVersionTbl.VersionStatus.Supported, "10.0.0.1307"),
                    new SdProdVersion(ProductShortName, "9.0.5.1067", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "9.0.5.1067"),
                    new SdProdVersion(ProductShortName, "9.0.4.1097", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "9.0.4.1097"),
                    new SdProdVersion(ProductShortName, "9.0.3.1164", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "9.0.3.1164"),
                    new SdProdVersion(ProductShortName, "9.0.2.1061", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "9.0.2.1061"),
                    new SdProdVersion(ProductShortName, "9.0.1.1073", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "9.0.1.1073"),
                    new SdProdVersion(ProductShortName, "9.0.0.1193", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "9.0.0.1193"),
                    new SdProdVersion(ProductShortName, "8.0.5.1048", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "8.0.5.1048"),
                    new SdProdVersion(ProductShortName, "8.0.4.1991", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "8.0.4.1991"),
                    new SdProdVersion(ProductShortName, "8.0.3.1845", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "8.0.3.1845"),
                    new SdProdVersion(ProductShortName, "8.0.2.1693", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "8.0.2.1693"),
                    new SdProdVersion(ProductShortName, "8.0.1.1560", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "8.0.1.1560"),
                    new SdProdVersion(ProductShortName, "8.0.0.1405", ProductName, SdProdVersionTbl.VersionStatus.Discontinued, "8.0.0.1405"),
                    new SdProdVersion(ProductShortName, "7.5", ProductName, SdProdVersionTbl.VersionStatus.Discontinued),
                    new SdProdVersion(ProductShortName, "7.0", ProductName, SdProdVersionTbl.VersionStatus.Discontinued),
                    new SdProdVersion(ProductShortName, "7.0", ProductName, SdProdVersionTbl.VersionStatus.Discontinued),
                    new SdProdVersion(ProductShortName, "6.0", ProductName, SdProdVersionTbl.VersionStatus.Unrecognized),
                    new SdProdVersion(ProductShortName, "5.0", ProductName, SdProdVersionTbl.VersionStatus.Unrecognized),
                    new SdProdVersion(ProductShortName, "4.0", ProductName, SdProdVersionTbl.VersionStatus.Unrecognized)
                };
            }
        }

        /// <summary>
        /// Check with no database writes: opens the native-view Install key and returns true only
        /// if KitType contains "Server", compared case-sensitively. A missing value yields the
        /// empty default and so false. Any exception, such as an absent key, is swallowed and also
        /// yields false.
        /// </summary>
        public override bool QuickIsInstalled()
        {
            try
            {
                const String KeyInstallInfo = @"HKEY_LOCAL_MACHINE\SOFTWARE\KVS\Enterprise Vault\Install";
                using (RegKey regKey = RegKey.Open(KeyInstallInfo, SystemView.NativePlatform))
                {
                    string kitType = regKey.GetStringValue("KitType", String.Empty);
                    if (kitType.Contains("Server"))
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        public override void CollectProduct()
        {
            // Same KitType test as QuickIsInstalled, but read through StRegValue.CollectValueOf
            // against Db. An empty or missing value leaves Status as it was.
            StRegValue reg = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\KVS\Enterprise Vault\Install", "KitType", SystemView.NativePlatform);
            if (!string.IsNullOrEmpty(reg.Value) && reg.Value.Contains("Server"))
            {
                Status = ProductStatus.Installed;
                StRegValue regVer = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\KVS\Enterprise Vault\Install", "Version", SystemView.NativePlatform);
                if (!string.IsNullOrEmpty(regVer.Value))
                {
                    // Version and the parsed _InstalledVersion are set only when the Version value
                    // is non-empty. SetRIDs must run after Version is assigned, because it matches
                    // on Version's prefix.
                    Version = regVer.Value;
                    _InstalledVersion = new SdVersion(SdVersion.Type.Complete, Version);
                    SetRIDs();
                }

                StRegValue regDir = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\KVS\Enterprise Vault\Install", "InstallPath", SystemView.NativePlatform);
                if (!string.IsNullOrEmpty(regDir.Value))
                {
                    // Registers the install directory under the name EV.InstallPath for the native
                    // platform view; this is skipped when InstallPath is empty.
                    MapDir(SystemView.NativePlatform, regDir.Value, "EV.InstallPath");
                }
            }
            // Tests Status as it stands after the block above, so a Status already set to
            // Installed before this call also takes this branch.
            if (Status == ProductStatus.Installed)
            {
                // If the Version registry value was empty, Version keeps whatever value it already
                // had when it is written here.
                new SdProdVar(ShortName, "EVVersion", SdProdVarTbl.ValueType.String, Version).Write(Db);

                // Writes the summary flow document, whose content is the embedded INFO_EV.xaml
                // resource, keyed to the EV short name.
                new FlowDoc("EVSummary",
                            SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.Information.INFO_EV.xaml"),
                            new ObjectName(),
                            SdProd.ProductShortName.EV.ToString()).Write(Db);
            }
            else
            {
                // Not installed: EVVersion is written with the first RecognizedVersions entry's
                // version string, which is 11.0.0.1351 with the current list. With an empty list
                // MoveNext returns false and nothing is written.
                IEnumerator<SdProdVersion> versions = RecognizedVersions.GetEnumerator();
                if (versions != null && versions.MoveNext())
                {
                    new SdProdVar(ShortName, "EVVersion", SdProdVarTbl.ValueType.String, versions.Current.VersionString).Write(Db);
                }
            }

        }

        /// <summary>
        /// Chooses which UI extensions from EVUi3.dll to load. The support health-check extension
        /// loads only when the server is installed and its logs (BasicLogs) or vault-store scans (ExtendedForSupport) are requested.
        /// Every other requested case loads just the configuration extension.
        /// </summary>
        public override void DisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories)
        {
            // Cleared on every call so that a true left by an earlier call does not carry over.
            FromSupport = false;
            switch (dotNet)
            {
                // Only the Loaded value does anything; any other UiDotNetType leaves the method
                // after FromSupport is reset.
                case UiDotNetType.Loaded:
                    // Opens a separate database handle, disposed at the end of the block, only to
                    // read whether the server is installed.
                    using (Db sdb = App.Current.Sdb.OpenDb())
                    {
                        //Is EV Server Installed
                        bool productInstalled = SdProd.IsInstalled(sdb, ProductShortName);

                        bool includesSupportEVHealthCheck = false;
                        bool includesConfigProblemDetector = false;
                        foreach (CategoryType category in categories)
                        {
                            // The logs and vault-store scans take precedence over the configuration problem detector's (ForSupport) when both
                            // are present, because of the if/else chain below.
                            if (category == CategoryType.BasicLogs || category == CategoryType.ExtendedForSupport)
                                includesSupportEVHealthCheck = true;
                            else if (category == CategoryType.ForSupport)
                                includesConfigProblemDetector = true;
                        }

                        // Example: installed with categories {BasicLogs, ForSupport} loads the
                        // support and configuration extensions and sets FromSupport. Installed
                        // with only {ForSupport} loads just the configuration extension. With none
                        // of BasicLogs, ExtendedForSupport or ForSupport, nothing is loaded.
                        if (productInstalled)
                        {
                            if (includesSupportEVHealthCheck)
                            {
                                FromSupport = true;
                                ScanUiExt.Load("EVUi3.dll", "Alvovio.Diag.Products.EVForSupportUiExt", this, categories);
                                ScanUiExt.Load("EVUi3.dll", "Alvovio.Diag.Products.EVConfigurationUiExt", this, categories);
                            }
                            else if (includesConfigProblemDetector)
                            {
                                ScanUiExt.Load("EVUi3.dll", "Alvovio.Diag.Products.EVConfigurationUiExt", this, categories);
                            }
                        } else if (includesSupportEVHealthCheck)
                        {
                            // Without an installed server, a logs or vault-store request loads
                            // only the configuration extension and FromSupport stays false.
                            ScanUiExt.Load("EVUi3.dll", "Alvovio.Diag.Products.EVConfigurationUiExt", this, categories);
                        } else if (includesConfigProblemDetector) 
                        { 
                            ScanUiExt.Load("EVUi3.dll", "Alvovio.Diag.Products.EVConfigurationUiExt", this, categories);        
                        }
                    }
                    break;
            }
        }

        private void Current_DisplayUiExt(UiDotNetType dotNet, UiProductScans uiProductScan)
        {
        }

        #region RIds
        /// <summary>
        /// Sets RId unconditionally, then picks RVersion from the first matching version prefix,
        /// checked from newest to oldest. Example: Version "10.0.4.1354" fails "11.0", matches
        /// "10", and takes the second value. A version matching no prefix, such as "1.5", leaves
        /// RVersion unchanged. Version must be non-null, since StartsWith is called on it directly.
        /// </summary>
        private void SetRIDs()
        {
            RId = 0xC734;

            if (this.Version.StartsWith("11.0"))
            {
                RVersion = 0xF5E5;
                return;
            }

            // The prefix here is just "10", without ".0", so any version string beginning with 10
            // matches.
            if (this.Version.StartsWith("10"))
            {
                RVersion = 0xEB77;
                return;
            }

            if (this.Version.StartsWith("9.0"))
            {
                RVersion = 0xE8A1;
                return;
            }

            if (this.Version.StartsWith("8.0"))
            {
                RVersion = 0xDF23;
                return;
            }

            if (this.Version.StartsWith("7.0"))
            {
                RVersion = 0xD384;
                return;
            }

            if (this.Version.StartsWith("6.0"))
            {
                RVersion = 0xC8B6;
                return;
            }

            if (this.Version.StartsWith("5.0"))
            {
                RVersion = 0xC735;
                return;
            }

            if (this.Version.StartsWith("4.0"))
            {
                RVersion = 0xC78A;
                return;
            }

            if (this.Version.StartsWith("3.7"))
            {
                RVersion = 0xC77E;
                return;
            }

            if (this.Version.StartsWith("3.6"))
            {
                RVersion = 0xC77D;
                return;
            }

            if (this.Version.StartsWith("3.5"))
            {
                RVersion = 0xC77C;
                return;
            }

            if (this.Version.StartsWith("3.0"))
            {
                RVersion = 0xC77B;
                return;
            }

            if (this.Version.StartsWith("2.0"))
            {
                RVersion = 0xC77A;
                return;
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Builds per-product variable names by suffixing the product name; for example, "EV" gives
    /// "EV.SQLServer" and "EV.DBInstance".
    /// </summary>
    public static class EVCommonVar
    {
        public static string SQLServer(string productname) { return productname + ".SQLServer"; }
        public static string DBInstance(string productname) { return productname + ".DBInstance"; }
    }
}
