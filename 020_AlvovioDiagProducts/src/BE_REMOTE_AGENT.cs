/*
 * Defines one product for the diagnostic scan framework: an agent whose presence is detected
 * through a registry entry for an accelerator service. During collection it sends a dynamic-disk
 * ping and records the product's long name. It then checks the service's image file to set the
 * install status. Only when the product is installed does it map its folders into the database,
 * write a summary document and set the reference IDs. Those last steps depend on the Version that
 * the status check fills in. QuickIsInstalled tests the same registry value without the database.
 * OnInit hooks a UI event so that an extra scan UI library is loaded when data categories are
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using System.Data;
using System.Xml.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using Alvovio.Help;
using Alvovio.Diag.Database;
using static Alvovio.Help.UiProperties;
using FileInfo = Alvovio.Diag.Os.FileInfo;
using DirectoryInfo = Alvovio.Diag.Os.DirectoryInfo;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The identity properties return constants and their setters discard whatever is assigned, so
    /// Name, ShortName, Type and IsDisplayed cannot be changed at run time.
    /// </summary>
    public class BE_REMOTE_AGENT : ProductWrite
    {
        //Vars to pass dynamically instead of declaring in scriptscan
        public const string ProductNameLong = "Backup Exec Agent for Windows";
        /// <summary>
        /// ProductName is also the name given to every recognized version entry, while
        /// ProductShortName keys the product variables; the flow document uses the enum member with
        /// the same name.
        /// </summary>
        public const string ProductName = "BE_RA_LT";
        public const string ProductShortName = "BE_RA";
        

        public override ProductBrand Brand { get { return ProductBrand.Alvovio; } }
        public override string Name { get { return ProductName; } set { } }
        public override string ShortName { get { return ProductShortName; } set { } }
        public string _ProductNameLong { get { return ProductNameLong; } set { } }
        public override ProductType Type { get { return ProductType.BackupExec; } set { } }
        public override bool IsDisplayed { get { return true; } set { } }

        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                // A new list is built on every read; each entry pairs a version prefix with a
                // support status, and the optional last argument is a display label for that
                // version.
                return new List<SdProdVersion> {
                    new SdProdVersion(ProductShortName, "12.5", ProductName, SdProdVersionTbl.VersionStatus.Supported),	
                    new SdProdVersion(ProductShortName, "13.0", ProductName, SdProdVersionTbl.VersionStatus.Supported, "2010"),	
                    new SdProdVersion(ProductShortName, "14.0.1798", ProductName, SdProdVersionTbl.VersionStatus.Supported, "2012 SP4"),
                    new SdProdVersion(ProductShortName, "14.1", ProductName, SdProdVersionTbl.VersionStatus.Tracked, "2014")
                };
            }
        }
        
        public override List<string> ProductFileXml
        {
            get
            {
                return new List<string>() { "Product_Remote_Agent.xml" };
            }
        }

        public override Assembly Assembly { get { return Assembly.GetExecutingAssembly(); } }

        /// <summary>
        /// Shared by every instance and returned as is by CategoriesWithAdvancedScanOptions;
        /// DisplayUiExt and BE_DisplayUiExt test these same three categories before loading the
        /// data scan UI.
        /// </summary>
        private static CategoryType[] AdvScanCategories = new CategoryType[] 
                                                                {CategoryType.Storage, 
                                                                CategoryType.FileCat,
                                                                CategoryType.SystemRecovery };
        public override ObjectName Source { get { return new ObjectName(this); } set { } }

        public override void OnInit()
        {
            // Each call to OnInit adds one more subscription; the handler itself filters by
            // checked categories and product selection, so it stays idle for scans that do not
            // involve this product.
            AppUi.Current.DisplayUiExt +=new AppUi.DisplayUiExtEventHandler(BE_DisplayUiExt);
        }

        public override void CollectProduct()
        {
            // The ping is sent before the install check, so it goes out even when the agent turns
            // out not to be installed.
            SendDynamicDisk_CEDPing();
            // The long name is stored twice under the short name: once as a product variable row
            // and once as a Db variable tagged with this product as source.
            new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.String, _ProductNameLong).Write(this.Db);
            DbVar.Set(Db, ShortName, _ProductNameLong, new ObjectName(this));
             //Check for BE_RA Agent Accelator
            if( SetStatus() == ProductStatus.Installed)
            {                
                WriteInstallDir();
                // The summary layout is read from a resource embedded in this assembly and stored
                // against an empty object name.
                new FlowDoc("BE_RASummary", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.BE_RA_Summary.xaml"), new ObjectName(), SdProd.ProductShortName.BE_RA.ToString()).Write(this.Db);
                SetRIDs(Version);
            }
        }

        // These are hard-coded RefIDs from all other active installs of the RA products, so LiveUpdate can update their Readme.htm
        internal void SetRIDs(string Version)
        {
            // RId is the same for every version, while RVersion is picked by the first matching
            // prefix and keeps its earlier value when no prefix matches. Example: Version
            // "14.0.1798" fails the 11.0, 12.x and 13.0 tests and sets RVersion to 60963. A
            // Version starting "11.0" is mapped here even though RecognizedVersions does not list
            // it.
            RId = 15049; // Defaults to Remote Agent Ver. 12.5
            if (Version.StartsWith("11.0"))
                RVersion = 53118;
            else if (Version.StartsWith("12.0") || Version.StartsWith("12.5"))
                RVersion = 55334;
            else if (Version.StartsWith("13.0"))
                RVersion = 58259;
            else if (Version.StartsWith("14.0"))
                RVersion = 60963;
            else if (Version.StartsWith("14.1"))
                RVersion = 63172;
        }

        public override IEnumerable<Type> Extensions
        {
            // The one extended scan options type listed here is offered to the framework as this
            // product's extension.
            get { return new Type[] { typeof(Alvovio.Diag.Products.BE_RAExtendedScanOptions) }; }
        }

        public override bool HasDebugLogging { get { return false; } }
        public override bool HasAdvancedDebugOptions { get { return false; } }
        public override IEnumerable<CategoryType> CategoriesWithAdvancedScanOptions { get { return BE_REMOTE_AGENT.AdvScanCategories; } }

        public override void DisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> scan_categories)
        {
            // Any runtime type other than Dotnet4 loads nothing, and a failed load of either UI is
            // swallowed so the rest of the scan UI still opens.
            if (dotNet == UiDotNetType.Dotnet4)
            {
                List<CategoryType> cats = new List<CategoryType>(scan_categories);
                if (cats.Contains(CategoryType.Storage) || cats.Contains(CategoryType.FileCat) || cats.Contains(CategoryType.SystemRecovery))
                {
                    try
                    {
                        ScanUiExt.Load("BackupExecUi3.dll", "Alvovio.Diag.Products.BackupExecUi3", this, scan_categories);
                    }
                    catch
                    {
                    }
                }
                // This check does not depend on the data categories, so both UIs are loaded when
                // Storage and Debug are both present; the debug UI gets the copied list rather
                // than the original sequence.
                if (cats.Contains(CategoryType.Debug))
                {
                    try
                    {
                        ScanUiExt.Load("BackupExecUi3.dll", "Alvovio.Diag.Products.BEDebugUI3", this, cats);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private ProductStatus SetStatus()
        {
            // Status is reset first so that a missing value or a thrown lookup leaves Unknown
            // rather than the result of an earlier call; Version changes only when the file is
            // found.
            Status = ProductStatus.Unknown;
            try
            {
                // The service's ImagePath value, read through the Native64On32 view, names the
                // file whose presence decides the status.
                FileInfo accelerator_file = (Alvovio.Diag.Os.FileInfo)FileInfo.CollectFromPathInRegistry(Db, "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\BackupExecAgentAccelerator", "ImagePath", SystemView.Native64On32);
                if (FsObject.IsPresent(accelerator_file))
                {
                    Status = ProductStatus.Installed;
                    // The version comes from the accelerator file itself, not from any registry
                    // value.
                    Version = accelerator_file.Version.Version;
                }
            }
            catch (Exception)
            {
                // probably not installed
            }
            return Status;
        }

        public override bool QuickIsInstalled()
        {
            try
            {
                // Only the registry and the file system are used, not Db, so this check can run
                // before any collection; any exception, including a missing key, yields false.
                using (RegKey key = RegKey.Open("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\BackupExecAgentAccelerator", SystemView.Native64On32))
                {
                    string file = key.GetStringValue("ImagePath", null);
                    if (file != null)
                    {
                        file = Alvovio.Diag.Framework.WinApi.Path.UnquoteSpaces(file);
                        // The length test rejects values of three characters or fewer, such as
                        // "C:\", before the file system is touched.
                        if (file.Length > 3 && File.Exists(file))
                            return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
 

        private void WriteInstallDir()
        {
            // usually install path is in "2010" and not in "13.0" so must write "2010" to InPathVersion
            string v_path = SdVersion.TrimVersion(Version, 1);
            // The trimmed version is also used as the registry subkey for the install path lookup
            // below, so the variable and the lookup stay consistent.
            new SdProdVar(ShortName, ShortName + ".InPathVersion", SdProdVarTbl.ValueType.String, v_path).Write(Db);

            // Every path starts as an empty string, so each MapDir call below receives a non-null
            // value even when its lookup failed.
            string installPath = "";
            string debugPath = "";
            string dataPath = "";
            string catalogPath = "";
            string jobLogsPath = "";
            string pddePath = "";
            // Each lookup has its own try, so a value that is absent leaves only its own path "".
            try
            {
                // Only the install key depends on the version; the debug, data, catalog, job log
                // and PDDE lookups use fixed keys.
                DirectoryInfo di = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\" + v_path + @"\Install", "Path", SystemView.Native64On32);
                installPath = di.NativePath;
            }
            catch (Exception) { }
            try
            {
                DirectoryInfo di = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Debug", "Path", SystemView.Native64On32);
                debugPath = di.NativePath;
            }
            catch (Exception) { }
            try
            {
                DirectoryInfo di = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Data Path", SystemView.Native64On32);
                dataPath = di.NativePath;
            }
            catch (Exception) { }
            try
            {
                DirectoryInfo di = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Catalog Path", SystemView.Native64On32);
                catalogPath = di.NativePath;
            }
            catch (Exception) { }
            try
            {
                DirectoryInfo di = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Job Log Path", SystemView.Native64On32);
                jobLogsPath = di.NativePath;
            }
            catch (Exception) { }
            try
            {
                // Can't seem to find a key for BE so getting the PDDE path instead
                DirectoryInfo di = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PureDisk\Agent", "EtcPath", SystemView.Native64On32);
                // The parent folder of EtcPath is mapped, not EtcPath itself; for example
                // "D:\PDDE\etc" gives "D:\PDDE".
                string dd = Path.GetDirectoryName(di.NativePath);
                pddePath = dd;
            }
            catch (Exception) { }
            // The install folder is mapped twice: under the BE_RA key in the native view and under
            // the shared BE key in the Backup32 view. The catalog and job log keys are the ones
            // R_APP_EVNTID_34305 reads back.
            MapDir(SystemView.Native, installPath, "BE_RA.Folder.Install");
            MapDir(SystemView.Backup32, installPath, "BE.Folder.Install");
            MapDir(SystemView.Backup32, debugPath, "BE.Folder.Debug");
            MapDir(SystemView.Backup32, dataPath, "BE.Folder.Data");
            MapDir(SystemView.Backup32, catalogPath, "BE.Folder.Catalog");
            MapDir(SystemView.Backup32, jobLogsPath, "BE.Folder.JobLogs");            
            MapDir(SystemView.Backup32, pddePath, "BE.Folder.PDDE");
        }

        internal void SendDynamicDisk_CEDPing()
        {
            try
            {
                // Selects only the drive rows whose dynamic flag is true.
                SqlWhere where = new SqlWhere();
                where.And(FsDriveTbl.IsDynamic_LTH, SqlWhere.Operator.Equal, true);
                List<FsDrive> fsDrives = new List<FsDrive>(FsDrive.LookupList(this.Db, where));
                // A ping is sent only when at least one dynamic drive exists; with three, the
                // detail reads "Total Number of Dynamic Disks: 3". It is tagged BE_MS, not this
                // product's short name, and any query failure is swallowed so collection
                // continues.
                if (fsDrives.Count > 0)
                    TestStatus.SendPing(SdRptTbl.StatusType.Informational, "BE_MS",
                        "Dynamic Disk Found", string.Format("Total Number of Dynamic Disks: {0}", fsDrives.Count));
            }
            catch (Exception) { }
        }

        void BE_DisplayUiExt(Help.UiProperties.UiDotNetType dotNet, UiProductScans uiProductScan)
        {
            // Data is true when any of the same three categories held in AdvScanCategories is
            // checked.
            bool Data = uiProductScan.Checked.Contains(CategoryType.Storage) || uiProductScan.Checked.Contains(CategoryType.FileCat) || uiProductScan.Checked.Contains(CategoryType.SystemRecovery);
            // The load happens only when this product is selected and BE_MS is not; selecting both
            // leaves this handler idle.
            bool ValidSelection = AppUi.Current.SelectedProductsShortName.Contains(ProductShortName) && !AppUi.Current.SelectedProductsShortName.Contains("BE_MS");
            if (!Data || !ValidSelection)
                return;
            switch (dotNet)
            {
                // Dotnet2 returns at once, and any value not listed falls out of the switch
                // without loading anything.
                case Help.UiProperties.UiDotNetType.Dotnet2: return;
                case Help.UiProperties.UiDotNetType.Dotnet4:
                    try
                    {
                        ScanUiExt.Load("BackupExecUi3.dll", "Alvovio.Diag.Products.BackupExecUi3", this, uiProductScan);
                    }
                    catch (Exception) { }
                    return;
            }
        }
    }
}
