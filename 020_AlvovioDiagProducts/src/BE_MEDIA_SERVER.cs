/*
 * Detects whether the backup product's job engine service is installed and records the product,
 * its version, its folders and a summary document in the diagnostic database. CollectProduct is
 * the main path. SetStatus reads the service's ImagePath and the file version behind it, and the
 * later steps depend on that result. When the product is installed, WriteInstallDir, SetDebugMode
 * and SetRIDs follow, and the configuration pings run last. A separate set of handlers loads
 * Windows Forms scan and debug extensions from a UI DLL when matching scan categories are chosen;
 * OnInit subscribes one of them to the application's display event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Win = Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Products
{
    using FileInfo = Alvovio.Diag.Os.FileInfo;
    using DirectoryInfo = Alvovio.Diag.Os.DirectoryInfo;
    using WinApi = Alvovio.Diag.Framework.WinApi;

    //
    // This class describes how to locate BackupExec.
    //
    public class BE_MEDIA_SERVER : ProductWrite
    {
        /// <summary>
        /// Fixed product identity. Name, ShortName and _ProductNameLong return these values, and
        /// ProductShortName also labels every version entry and ping.
        /// </summary>
        public const string ProductNameLong = "Backup Exec Server";
        public const string ProductName = "BE_MS_LT";
        public const string ProductShortName = "BE_MS";
        /// <summary>
        /// Name of the database flag that SetDebugMode stores as true when it re-subscribes the
        /// display handler in debug wizard mode.
        /// </summary>
        public const string BEClientDisplayUiExt = "BEClientDisplayUiExt";

        public override Help.ProductBrand Brand
        {
            get
            {
                return Alvovio.Help.ProductBrand.backup_exec;
            }
        }

        /// <summary>
        /// The three scan categories that count as this product's advanced scans.
        /// CategoriesWithAdvancedScanOptions returns this shared array, and both display handlers
        /// test for the same three values.
        /// </summary>
        private static Diag.Database.ProdScan.CategoryType[] AdvScanCategories = { 
            Diag.Database.ProdScan.CategoryType.backup_exec,
            Diag.Database.ProdScan.CategoryType.backup_exec2,
            Diag.Database.ProdScan.CategoryType.backup_exec_11d };

        #region Product Description
        /*
         * Product Id
         */

        public override string Name
        {
            // The setter discards any assigned value, so Name always reads back as the constant.
            set {  }
            get { return ProductName; }
        }

        public override string ShortName
        {
            set {  }
            get { return ProductShortName; }
        }

        /// <summary>
        /// Public property with an underscore name; it returns the long product name that
        /// CollectProduct stores as the existence marker.
        /// </summary>
        public string _ProductNameLong 
        {
            set {  }
            get { return ProductNameLong; }
        }

        /// <summary>
        /// Like the other setters in this region, assignment is ignored and the getter returns a
        /// fixed value.
        /// </summary>
        public override Diag.Database.ProductType Type
        {
            set {  }
            get { return Diag.Database.ProductType.single; }
        }

        /// <summary>
        /// Always reports the product as displayed, whatever is assigned.
        /// </summary>
        public override bool IsDisplayed
        {
            set { }
            get { return true; }
        }
        #endregion

        #region Versions
        /// <summary>
        /// Each get builds a new list, so a caller that changes the returned collection does not
        /// affect later reads.
        /// </summary>
        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                // Each entry pairs the short name with a version string, the product name and a
                // status; the last three entries also carry a display label.
                List<SdProdVersion> versions = new List<SdProdVersion>(
                    new SdProdVersion[]
                    {
                        new SdProdVersion(ProductShortName, "12.5", ProductName, SdProdVersionTbl.VersionStatus.bash),
                        new SdProdVersion(ProductShortName, "13.0", ProductName, SdProdVersionTbl.VersionStatus.bash, "2010"),
                        new SdProdVersion(ProductShortName, "14.0.1798", ProductName, SdProdVersionTbl.VersionStatus.bash, "2012 SP4"),
                        new SdProdVersion(ProductShortName, "14.1", ProductName, SdProdVersionTbl.VersionStatus.dash, "2014"),
                    }
                );
                return versions;
            }
        }
        #endregion Versions

        #region Data Files
        /// <summary>
        /// Names the single XML data file for this product; a new list is returned on every get.
        /// </summary>
        public override List<string> ProductFileXml
        {
            get
            {
                return new List<string>(new string[] { "Product_Media_Server.xml" });
            }
        }
        #endregion Datafiles

        #region Product Description
        /// <summary>
        /// Returns the assembly that holds this class, which is also where CollectProduct reads its
        /// embedded XAML resource from.
        /// </summary>
        public override System.Reflection.Assembly Assembly
        {
            get
            {
                return Assembly.GetExecutingAssembly();
            }
        }

        public override ObjectName Source
        {
            set { }
            // A new ObjectName referring to this product is built on each read; assignments are
            // ignored.
            get { return new ObjectName(this); }
        }
        #endregion Product Description

        #region Discovery
        #region Startup
        //
        // Handles startup
        //
        public override void OnInit()
        {
            // Subscribes the private two-argument handler. SetDebugMode later unsubscribes and
            // re-subscribes the same handler, so this subscription must exist before it runs.
            Ui.AppUi.Current.DisplayUiExt += BE_DisplayUiExt;
        }

        //
        // Determines if Backup exec is on the current system.
        // 
        public override void CollectProduct()
        {
            //
            // Mark product as existent/non-existent
            //
            new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.single, _ProductNameLong).Write(Db);
            // The same long name is stored twice: as a product variable row and as a typed
            // database variable keyed by the short name. This happens whether or not the product
            // is found.
            Alvovio.Diag.Framework.DbVar.Set<string>(Db, ShortName, _ProductNameLong, new ObjectName(this));

            // SetStatus resets Status and Version from the service file, so every step inside this
            // block depends on that lookup having succeeded.
            if (SetStatus() == Diag.Database.ProductStatus.installed)
            {
                // Runs before the summary is written and uses the Version that SetStatus has just
                // set.
                WriteInstallDir();

                // Writes a flow document named for the summary, whose content is the XAML text
                // read from the embedded resource in this assembly, tagged with the BE_MS short
                // name.
                new FlowDoc(
                    "BE_MSSummary",
                    SdResource.GetString(
                            Assembly.GetExecutingAssembly(),
                            "Alvovio.Diag.Products.Scripts.BE_Summary.xaml"),
                        new ObjectName(),
                        SdProd.ProductShortName.BE_MS.ToString()
                ).Write(Db);

                SetDebugMode();
                // Version is the file version that SetStatus read; SetRIDs matches it by text
                // prefix.
                SetRIDs(Version);

            }

            // Both links are written on every run, installed or not, with the same names and the
            // brand as an integer; only the key differs.
            new BrileRoLink(BrileRoLink.Key.first, "BE_LT", "BE.0", (int)Brand).Write(Db);
            new BrileRoLink(BrileRoLink.Key.db0, "BE_LT", "BE.0", (int)Brand).Write(Db);

            //
            // PING
            //
            if (Status == Diag.Database.ProductStatus.installed && Version.CompareTo("13.0") >= 0)
            {
                // The DIO ping reads values from the collected registry table, so it is sent only
                // when the key collection succeeds; after a failed collection no DIO ping is
                // sent.
                if (GetBEKeys() == SdCmdTbl.Status.success)
                {
                    // Reached only for an installed product whose version is not below "13.0" in a
                    // text comparison, so 12.5 never gets here while 13.0, 14.0.1798 and 14.1 do.
                    SendDIO_CEDPing();
                }
            }
            // Runs on every call, including when the product is not installed.
            SendDynamicDisk_CEDPing();
        }

        /// <summary>
        /// Sets RId to one fixed value and then picks RVersion from the start of the version text.
        /// For example, "14.0.1798" starts with "14.0", so RVersion becomes 60942. A version that
        /// matches no prefix leaves RVersion as it was.
        /// </summary>
        internal void SetRIDs(string Version)
        {
            RId = 15047; //BE11.x
            if (Version.StartsWith("11.0"))
            {
                RVersion = 53082;
            }
            else if (Version.StartsWith("11.5"))
            {
                RVersion = 54526;
            }
            else if (Version.StartsWith("12.0"))
            {
                RVersion = 55316;
            }
            else if (Version.StartsWith("12.5"))
            {
                // 12.0 and 12.5 map to the same RVersion value.
                RVersion = 55316;
            }
            else if (Version.StartsWith("13.0"))
            {
                RVersion = 58236;
            }
            else if (Version.StartsWith("14.0"))
            {
                RVersion = 60942;
            }
            else if (Version.StartsWith("14.1"))
            {
                RVersion = 63137;
            }

        }

        #endregion

        #region Extensions

        /// <summary>
        /// The only extension type this product supplies.
        /// </summary>
        public override IEnumerable<Type> Extensions
        {
            get {
                return new Type[]{ typeof(BE_MSExtendedScanOptions)};
            }
        }

        /// <summary>
        /// Debug logging and advanced debug options are offered only when the product is installed.
        /// </summary>
        public override bool HasDebugLogging
        {
            get { return IsInstalled; }
        }

        public override bool HasAdvancedDebugOptions
        {
            get { return IsInstalled; }
        }

        /// <summary>
        /// Creates the debug options UI by loading the named type from the UI DLL, so nothing from
        /// that DLL is loaded until this is called.
        /// </summary>
        public override Help.IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi()
        {
            return CreateUi<Help.IAdvancedDebugOptionsUi>("BackupExecUi3.dll", "Alvovio.Diag.Products.BE_DebugViewModel");
        }

        public override Help.DebugModel CurrentDebugSettings
        {
            get {
                BEDebugModel2 c = new BEDebugModel2();
                // Each get builds a new model and fills it from the current system settings, so
                // every read reflects the live state rather than a cached copy.
                c.ReadFromSystem();
                return c;
            }
        }

        public override IEnumerable<Diag.Database.ProdScan.CategoryType> CategoriesWithAdvancedScanOptions
        {
            get { return AdvScanCategories; }
        }

        /// <summary>
        /// Windows Forms only. The scan extension loads when any of the three product categories is
        /// present, and the debug UI loads when debug_logging is present. Neither check looks at
        /// whether the product is selected. A failed load is swallowed, so one extension failing
        /// does not stop the other.
        /// </summary>
        public override void DisplayUiExt(Help.UiProperties.UiDotNetType dotNet, IEnumerable<Diag.Database.ProdScan.CategoryType> scan_categories)
        {

            if (dotNet == Alvovio.Help.UiProperties.UiDotNetType.win_forms)
            {
                // The categories are copied into a list so that Contains can be called several
                // times. The scan extension still receives the original enumerable, while the
                // debug UI receives the copy.
                List<Diag.Database.ProdScan.CategoryType> categories = new List<Diag.Database.ProdScan.CategoryType>(scan_categories);

                // scan extensions
                if (
                    categories.Contains(Alvovio.Diag.Database.ProdScan.CategoryType.backup_exec) ||
                    categories.Contains(Alvovio.Diag.Database.ProdScan.CategoryType.backup_exec2) ||
                    categories.Contains(Alvovio.Diag.Database.ProdScan.CategoryType.backup_exec_11d)
                    )
                {
                    try
                    {
                        Ui.ScanUiExt.Load(
                           "BackupExecUi3.dll",
                           "Alvovio.Diag.Products.BackupExecUi3",
                           this,
                           scan_categories);
                    }
                    catch { }
                }

                if (categories.Contains(Alvovio.Diag.Database.ProdScan.CategoryType.debug_logging))
                {
                    try
                    {
                        Ui.ScanUiExt.Load(
                           "BackupExecUi3.dll",
                           "Alvovio.Diag.Products.BEDebugUI3",
                           this,
                           categories);
                    }
                    catch { }
                }
            }
        }

        #endregion Extensions

        /// <summary>
        /// Collects the registry key recursively in both registry views and returns the command
        /// status, which CollectProduct checks before sending the DIO ping.
        /// </summary>
        internal SdCmdTbl.Status GetBEKeys()
        {
            // Collect BE_REG Keys
            ScRegKeys c = new ScRegKeys();
            c.Keys.Add(new ScRegKey
            {
                ExpandBy = Expand.By.none,
                Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\adamm",
                Collect = ScRegKey.CollectType.recurse,
                SystemView = Framework.SystemView.both
            });

            // The collection command runs with the current transaction closed. The finally block
            // reopens one even if DirectCmd throws, so the database is back in a transaction for
            // the writes that follow.
            Sql.TransactionEnd(Db);
            try
            {
                c.DirectCmd(
                        new ObjectName(this),
                        Name,
                        null);
            }
            finally
            {
                Sql.TransactionBegin(Db);
            }
            // The status is read after the transaction has been reopened; an exception from
            // DirectCmd propagates instead of returning a status.
            return c.CmdStatus;
        }

        /// <summary>
        /// Reads three values from the registry table that GetBEKeys filled and sends a
        /// misconfigured ping for each one that differs from its expected text. For example, a
        /// DioLogAll value of "1" produces a single ping named DioLogAll.
        /// </summary>
        internal void SendDIO_CEDPing()
        {
            try
            {
                // Any exception from one of these lookups or reads lands in the empty catch, so no
                // checks run and no pings are sent.
                StRegValue dioDriverValue = StRegValue.LookupByPath(Db, @"HKLM\SOFTWARE\Alvovio\Backup Exec for Windows\adamm", "DioDrivers", SystemView.both);
                string DioDrivers = dioDriverValue.Value;
                StRegValue DioLogAll = StRegValue.LookupByPath(Db, @"HKLM\SOFTWARE\Alvovio\Backup Exec for Windows\adamm", "DioLogAll", SystemView.both);
                string DioLogAllValue = DioLogAll.Value;
                StRegValue DioAllLtoValue = StRegValue.LookupByPath(Db, @"HKLM\SOFTWARE\Alvovio\Backup Exec for Windows\adamm", "DioAllLto", SystemView.both);
                string DioAllLto  = DioAllLtoValue.Value;

                // The comparisons are exact string matches, so a value stored as " 2" or "02" is
                // reported as well.
                if (DioDrivers != "2")
                {
                    TestStatus.SendPing(SdRptTbl.StatusType.misconfigured, ProductShortName, "DioDrivers", String.Format("DioDrivers is not default value of \"2\". Set to : {0}", DioDrivers));
                }

                if (DioLogAllValue != "0")
                {
                    TestStatus.SendPing(SdRptTbl.StatusType.misconfigured, ProductShortName, "DioLogAll", String.Format("DioLogAll is enabled. Default value \"0\" Set to : {0}", DioLogAllValue));
                }

                if (DioAllLto != "1")
                {
                    TestStatus.SendPing(SdRptTbl.StatusType.misconfigured, ProductShortName, "DioAllLto", String.Format("DioAllLto is not default value of \"1\". Set to : {0}", DioAllLto));
                }
            }
            catch (Exception) { }
        }
        // Send Dynamic Disk in Server CED ping
        internal void SendDynamicDisk_CEDPing()
        {
            // Pings at most once per run, however many dynamic drives are found.
            try
            {
                SqlWhere t = new SqlWhere();
                // Filters the drive table to rows flagged as dynamic.
                t.And(FsDriveTbl.IsDynamic_LTH, SqlWhere.Operator.eq, true);
                List<FsDrive> Drives = new List<FsDrive>(FsDrive.LookupList(Db, t));
                if (Drives.Count > 0)
                {
                    // The count goes into the message, so three dynamic drives give "Total Number
                    // of Dynamic Disks: 3". The unary plus does not change the value.
                    TestStatus.SendPing(SdRptTbl.StatusType.misconfigured, ProductShortName, "Dynamic Disk Found", String.Format("Total Number of Dynamic Disks: {0}", +Drives.Count));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Acts only in debug wizard mode, and CollectProduct calls it only when the product is
        /// installed.
        /// </summary>
        private void SetDebugMode()
        {
            // In debug wizard mode the handler that OnInit attaches is attached once, not a second
            // time. The flag is stored in Db and the app is switched to dialog display.
            if (App.Current.CmdLine.IsDebugWizardMode())
            {
                Ui.AppUi.Current.DisplayUiExt -= BE_DisplayUiExt;
                Ui.AppUi.Current.DisplayUiExt += BE_DisplayUiExt;
                Alvovio.Diag.Framework.DbVar.Set<bool>(Db, BEClientDisplayUiExt, true, new ObjectName());
                Ui.AppUi.Current.Displayed = Ui.AppUi.UiType.dialog;
            }
        }
        /// <summary>
        /// Sets Status and, on success, Version, then returns the status so the caller can branch
        /// on it directly.
        /// </summary>
        private Diag.Database.ProductStatus SetStatus()
        {
            // Status is reset first, so a failed registry lookup or a missing file reports the
            // product as not installed rather than keeping an earlier value.
            Status = Diag.Database.ProductStatus.not_installed;

            try
            {
                FileInfo fi = (Alvovio.Diag.Os.FileInfo)FileInfo.CollectFromPathInRegistry(
                    Db,
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\BackupExecJobEngine",
                    "ImagePath", SystemView.both);

                // The service entry alone is not enough; the file that ImagePath points to must
                // also be present.
                if (FsObject.IsPresent(fi))
                {
                    Status = Diag.Database.ProductStatus.installed;
                    // The version comes from the file's version information, not from the
                    // registry.
                    Version = fi.Version.Version;
                }
            }
            catch (Exception)
            {
            }

            return Status;
        }

        /// <summary>
        /// A lighter check that reads the service's ImagePath straight from the registry and tests
        /// the file on disk, without writing anything to the database.
        /// </summary>
        public override bool QuickIsInstalled()
        {
            try
            {
                using (Win.RegKey rk = Win.RegKey.Open(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\BackupExecJobEngine",
                    SystemView.both))
                {
                    // A missing value returns null, and the method then falls through to false.
                    string path = rk.GetStringValue("ImagePath", null);
                    if (path != null)
                    {
                        // Removes quoting around a path that contains spaces so that File.Exists
                        // receives a plain path.
                        path = WinApi.Path.UnquoteSpaces(path);
                        // Paths of three characters or fewer, such as a bare drive root like
                        // "C:\", are rejected before the file check.
                        if (path.Length > 3 && System.IO.File.Exists(path))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
                // default to false
            }
            // Reached for a missing key or value, a short path, a missing file or any exception.
            return false;
        }

        //
        // Stuff for indivdual folder paths
        //
        private void WriteInstallDir()
        {
            // Get the "short" version and truncate the patch level
            string v = SdVersion.TrimVersion(Version, 1);
            // The trimmed version is stored as a product variable and is also used in the registry
            // path for the install key below.
            new SdProdVar(ShortName, ShortName + ".InPathVersion", SdProdVarTbl.ValueType.single, v).Write(Db);

            // Each path starts empty and keeps that value when its lookup throws; MapDir is then
            // called with the empty value.
            string InstallPath = "";
            string LogsDebugPath = string.Empty;
            string DataPath = string.Empty;
            string CatDataPath = string.Empty;
            string JobLogsPath = string.Empty;
            string PDDEPath = string.Empty;
            string DR_AltPath = string.Empty;
            string DRDataPath = string.Empty;
            string DRInstallPath = string.Empty;
            string DRPath = string.Empty;

            // Get the path as per the BE version. Each lookup has its own try, so a value that is
            // absent leaves only its own path empty.
            DirectoryInfo d;
            try
            {
                // The install key is read from a subkey named after the trimmed version, so a
                // version that differs in the kept part points to a different key.
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\" + v + "\\Install", "Path", SystemView.both);
                InstallPath = d.NativePath;
            }
            catch (Exception) { }
            // 12.5
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Debug", "Path", SystemView.both);
                LogsDebugPath = d.NativePath;
            }
            catch (Exception) { }
            // 12.0
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Data Path", SystemView.both);
                DataPath = d.NativePath;
            }
            catch (Exception) { }
            // 12.0
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Catalog Path", SystemView.both);
                CatDataPath = d.NativePath;
            }
            catch (Exception) { }
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Job Log Path", SystemView.both);
                JobLogsPath = d.NativePath;
            }
            catch (Exception) { }
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PureDisk\Agent", "EtcPath", SystemView.both);
                // GetDirectoryName keeps the parent folder of the path that was read. For example,
                // a value of D:\X\etc gives D:\X. The four disaster recovery paths below are
                // handled the same way.
                PDDEPath = System.IO.Path.GetDirectoryName(d.NativePath);
            }
            catch (Exception) { }
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Disaster Recovery Alternate Data Path", SystemView.both);
                DR_AltPath = System.IO.Path.GetDirectoryName(d.NativePath);
            }
            catch (Exception) { }
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Disaster Recovery Data Path", SystemView.both);
                DRDataPath = System.IO.Path.GetDirectoryName(d.NativePath);
            }
            catch (Exception) { }
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Disaster Recovery Installed", SystemView.both);
                DRInstallPath = System.IO.Path.GetDirectoryName(d.NativePath);
            }
            catch (Exception) { }
            try
            {
                d = (Alvovio.Diag.Os.DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Backup Exec For Windows\Backup Exec\Engine\Misc", "Disaster Recovery Path", SystemView.both);
                // The result of ToString is discarded, so this catch behaves like the others.
                DRPath = System.IO.Path.GetDirectoryName(d.NativePath);
            }
            catch (Exception ex)
            {
                //could not get the registry key!
                ex.ToString();
            }

            // The install folder is mapped under two names, one for this product and one shared
            // under the BE prefix.
            MapDir(SystemView.both, InstallPath, "BE_MS.Folder.Install"); // BE_MS
            MapDir(SystemView.both, InstallPath, "BE.Folder.Install"); // BE, just one for above

            MapDir(SystemView.both, LogsDebugPath, "BE.Folder.Debug");
            MapDir(SystemView.both, DataPath, "BE.Folder.Data");
            MapDir(SystemView.both, CatDataPath, "BE.Folder.Catalog");
            MapDir(SystemView.both, JobLogsPath, "BE.Folder.JobLogs");
            MapDir(SystemView.both, PDDEPath, "BE.Folder.PDDE");
            MapDir(SystemView.both, DR_AltPath, "BE.Folder.DISRECALT");
            MapDir(SystemView.both, DRDataPath, "BE.Folder.DISRECDATA");
            MapDir(SystemView.both, DRInstallPath, "BE.Folder.DISRECINST");
            MapDir(SystemView.both, DRPath, "BE.Folder.DISRECPATH");
        }

        /// <summary>
        /// Signature used by the display event subscribed in OnInit. It converts the UI type and
        /// forwards the checked categories together with the scan object.
        /// </summary>
        private void BE_DisplayUiExt(Help.UiProperties.UiDotNetType dotNet, Ui.UiProductScans uiProductScan)
        {
            BE_DisplayUiExt(Ui.ExtensionMethods.ToUiDotNetType(dotNet), uiProductScan.Checked, uiProductScan);
        }

        /// <summary>
        /// Windows Forms only. The scan extension loads only when one of the three product
        /// categories is present and this product's short name is among the selected products,
        /// whereas the debug UI needs only debug_logging. When scans is not null it is passed to
        /// the extension in place of the category list.
        /// </summary>
        public void BE_DisplayUiExt(
            Help.UiProperties.UiDotNetType dotNet,
            IEnumerable<Diag.Database.ProdScan.CategoryType> categories,
            Ui.UiProductScans scans)
        {
            // The list is used only for the membership tests; the loaders receive either scans or
            // the original enumerable.
            List<Diag.Database.ProdScan.CategoryType> categoriesList = new List<Diag.Database.ProdScan.CategoryType>(categories);

            // scan extensions
            if ((
                    categoriesList.Contains(Alvovio.Diag.Database.ProdScan.CategoryType.backup_exec) ||
                    categoriesList.Contains(Alvovio.Diag.Database.ProdScan.CategoryType.backup_exec2) ||
                    categoriesList.Contains(Alvovio.Diag.Database.ProdScan.CategoryType.backup_exec_11d)
                ) &&
                Ui.AppUi.Current.SelectedProductsShortName.Contains(BE_MEDIA_SERVER.ProductShortName))
            {
                // Only the Windows Forms case is handled; any other UI type loads nothing.
                switch (dotNet)
                {
                    case Help.UiProperties.UiDotNetType.win_forms:
                        try
                        {
                            // Callers that come through the event always pass a scan object, while
                            // direct callers may pass null and get the category-based overload
                            // instead.
                            if (scans != null)
                            {
                                Ui.ScanUiExt.Load(
                                   "BackupExecUi3.dll",
                                   "Alvovio.Diag.Products.BackupExecUi3",
                                   this,
                                   scans);
                            }
                            else
                            {
                                Ui.ScanUiExt.Load(
                                  "BackupExecUi3.dll",
                                  "Alvovio.Diag.Products.BackupExecUi3",
                                  this,
                                  categories);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                }
            }

            // debug logging
            bool contains = categoriesList.Contains(Alvovio.Diag.Database.ProdScan.CategoryType.debug_logging);
            // Unlike the scan extension above, the debug UI does not check the selected products.
            if (contains)
            {
                switch (dotNet)
                {
                    case Help.UiProperties.UiDotNetType.win_forms:
                        // A load failure is swallowed here separately, so a failure in the scan
                        // extension above does not stop the debug UI from loading.
                        try
                        {
                            if (scans != null)
                            {
                                Ui.ScanUiExt.Load(
                               "BackupExecUi3.dll",
                               "Alvovio.Diag.Products.BEDebugUI3",
                               this,
                               scans);
                            }
                            else
                            {
                                Ui.ScanUiExt.Load(
                               "BackupExecUi3.dll",
                               "Alvovio.Diag.Products.BEDebugUI3",
                               this,
                               categories);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                }

            }

        }
        #endregion Discovery
    }
}
