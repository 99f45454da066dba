/*
 * Detects two recovery products, SSR and BESR, in one detector. Each is found by reading its
 * Windows service's ImagePath and checking that file; the detector then records names, versions,
 * install folders, summary documents and registration ids in the database. CollectProduct writes
 * both name mappings, then handles each product that is present. For each one it sets Version and
 * Status, maps the install folder and writes a summary. When both are present, the BESR pass runs
 * second and overwrites the shared Version, RIDs and ProductShortName. ReadProduct only repeats
 * detection. QuickIsInstalled does a lighter registry-and-file probe that records nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Xml.XPath;

using Winapi = Alvovio.Diag.Framework.WinApi;

using DB = Alvovio.Diag.Framework.Db;
using FileInfo = Alvovio.Diag.Os.FileInfo;
using DirectoryInfo = Alvovio.Diag.Os.DirectoryInfo;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Database;
using ProductStatus = Alvovio.Diag.Database.ProductStatus;


namespace Alvovio.Diag.Products
{
    public class SSRProduct : ProductWrite
    {
        public const string ProductNameLong = "Alvovio System Recovery";
        public const string ProductName = "SSR_LT";
        public const string SSRShortName = "SSR";

        #region PROPERTIES
        /// <summary>
        /// The fixed properties below have setters that discard the assigned value, so assignments
        /// through them have no effect.
        /// </summary>
        public override ProductBrand Brand { get { return ProductBrand.ProdEdition; } }
        public override string Name { get { return ProductName; } set { return; } }
        /// <summary>
        /// ShortName follows the ProductShortName field, which detection switches between "SSR" and
        /// "BESR".
        /// </summary>
        public override string ShortName { get { return ProductShortName; } set { return; } }
        public override Alvovio.Diag.Database.ProductType Type { get { return Alvovio.Diag.Database.ProductType.Server; } set { return; } }
        public override bool IsDisplayed { get { return true; } set { return; } }
        /// <summary>
        /// A new list is built on every read, so changes made by callers are not kept.
        /// </summary>
        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                List<SdProdVersion> pList = new List<SdProdVersion>();
                pList.Add(new SdProdVersion(SSRProduct.SSRShortName, "10.0", SSRProduct.ProductName, SdProdVersionTbl.VersionStatus.Prior, "2011"));
                pList.Add(new SdProdVersion(SSRProduct.SSRShortName, "11.0.1", SSRProduct.ProductName, SdProdVersionTbl.VersionStatus.Prior, "2013 SP1"));
                pList.Add(new SdProdVersion(SSRProduct.SSRShortName, "11.0.2", SSRProduct.ProductName, SdProdVersionTbl.VersionStatus.Current, "2013 SP2"));
                // The BESR entry uses the same version number and product name as the current SSR
                // entry.
                pList.Add(new SdProdVersion("BESR", "11.0.2", SSRProduct.ProductName, SdProdVersionTbl.VersionStatus.Current, "2013 SP2"));
                return pList;
            }
        }
        public override List<string> ProductFileXml
        { get { List<string> pList = new List<string>(); pList.Add("ProductBESR_SSR.xml"); return pList; } }

        public override Assembly Assembly
        { get { return Assembly.GetExecutingAssembly(); } }

        /// <summary>
        /// Each read returns a new ObjectName for this instance.
        /// </summary>
        public override ObjectName Source { get { return new ObjectName(this); } set { return; } }

        #endregion

        #region FUNCTIONS

        public override void CollectProduct()
        {
            // Set product name mapping variable!
            new SdProdVar(SSRShortName, SSRShortName, SdProdVarTbl.ValueType.String, ProductNameLong).Write(Db);
            // Both name mappings are written before detection, so they exist even when neither
            // product is installed.
            DbVar.Set<string>(Db, SSRShortName, ProductNameLong, new ObjectName(this));

            // Set product name mapping variable!
            new SdProdVar("BESR", "BESR", SdProdVarTbl.ValueType.String, BESRProduct.ProductNameLong).Write(Db);
            DbVar.Set<string>(Db, "BESR", BESRProduct.ProductNameLong, new ObjectName(this));

            // SSR Product info and summary report
            if (SetSSRStatus() == ProductStatus.Present)
            {
                // Version must be set before WriteSSRInstallDir, because that method derives the
                // registry key and the path variable from it.
                Version = SSRVersion;
                base.Status = ProductStatus.Present;
                WriteSSRInstallDir();
                // Both summaries load the same XAML resource. Only the document name and the
                // short-name argument tell SSR and BESR apart.
                new FlowDoc("SSRSummary", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.BESR_SSR_Summary.xaml"), new ObjectName(), SdProd.ProductShortName.SSR.ToString()).Write(Db);
                // SSR registration info
                SetRIDs(SSRVersion);
            }

            // BESR Product info and summary report
            if (SetBESRStatus() == ProductStatus.Present)
            {
                // If SSR was also found, these assignments replace its Version and RIDs, so BESR
                // values win when both are installed.
                Version = BESRVersion;
                base.Status = ProductStatus.Present;
                WriteBESRInstallDir();
                new FlowDoc("BESRSummary", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.BESR_SSR_Summary.xaml"), new ObjectName(), SdProd.ProductShortName.BESR.ToString()).Write(Db);
                // BESR registration info
                SetRIDs(BESRVersion);
            }
            // These launch links are written whether or not either product was detected.
            new BrileRoLink(BrileRoLink.Key.LaunchUrlBegin, "SSRDesktop_LT", "SSR.0", (int)Brand).Write(Db);
            new BrileRoLink(BrileRoLink.Key.LaunchUrlBegin, "SSRServer_LT", "SSR.1", (int)Brand).Write(Db);
            new BrileRoLink(BrileRoLink.Key.LaunchUrlEnd, ProductName, "SSR.0", (int)Brand).Write(Db);
        }
        public override void ReadProduct()
        {
            // The order matters: when both products are present, the later BESR call leaves
            // ProductShortName set to "BESR".
            SetSSRStatus();
            SetBESRStatus();
        }
        internal void SetRIDs(string Version)
        {
            RId = 53845;
            if (Version.StartsWith("6.5"))
            { RVersion = 53846; }                //SSR 6.5
            else if (Version.StartsWith("7.0"))
            { RVersion = 54256; }                //SSR 7.0
            else if (Version.StartsWith("8.0"))
            { RVersion = 54527; }                //SSR 8.0
            else if (Version.StartsWith("8.5"))
            { RVersion = 54527; }                //SSR 8.5
            else if (Version.StartsWith("9.0"))
            { RVersion = 58265; }
            else if (Version.StartsWith("10.0"))
            { RVersion = 60169; }
            else if (Version.StartsWith("11.0"))
            { RVersion = 61396; }
        }
        /// <summary>
        /// Builds the key SERVICE_KEY plus "Alvovio System Recovery" and reads its ImagePath. If
        /// that file is present, it sets ProductShortName to "SSR" and stores the file's version.
        /// Any exception leaves the fields as they were and returns Absent.
        /// </summary>
        private ProductStatus SetSSRStatus()
        {
            ProductStatus present = ProductStatus.Absent;
            try
            {
                FileInfo FileInfo = (FileInfo)FileInfo.CollectFromPathInRegistry(Db, BESR_SSRVar.RegData.SERVICE_KEY + ProductNameLong, BESR_SSRVar.RegData.VAL_ImagePath, SystemView.Current);
                if (FileInfo.IsPresent())
                {
                    ProductShortName = "SSR";
                    present = ProductStatus.Present;
                    // This file version becomes the product version used later for the
                    // install-folder lookup and for SetRIDs.
                    SSRVersion = FileInfo.Version.Version;
                }
            }
            catch (Exception)
            {
                //Do nothing.  Do not set product. Keep currentvalues!       
            }
            return present;

        }

        /// <summary>
        /// Same as SetSSRStatus but for the BESR service name. On success it sets ProductShortName
        /// to "BESR" and fills BESRVersion.
        /// </summary>
        private ProductStatus SetBESRStatus()
        {
            ProductStatus present = ProductStatus.Absent;
            try
            {
                FileInfo FileInfo = (FileInfo)FileInfo.CollectFromPathInRegistry(Db, BESR_SSRVar.RegData.SERVICE_KEY + BESRProduct.ProductNameLong, BESR_SSRVar.RegData.VAL_ImagePath, SystemView.Current);
                if (FileInfo.IsPresent())
                {
                    ProductShortName = "BESR";
                    present = ProductStatus.Present;
                    BESRVersion = FileInfo.Version.Version;
                }
            }
            catch (Exception)
            {
                //Do nothing.  Do not set product. Keep currentvalues!              
            }
            return present;


        }


        /// <summary>
        /// The || short-circuits, so BESR is probed only when the SSR probe returns false.
        /// </summary>
        public override bool QuickIsInstalled()
        {
            //Probe for SSR or BESR
            return QuickIsInstalled(ProductNameLong) || QuickIsInstalled(BESRProduct.ProductNameLong);
        }
        /// <summary>
        /// An unopenable key, a missing ImagePath or a missing file all give false; exceptions are
        /// swallowed.
        /// </summary>
        private bool QuickIsInstalled(string name)
        {
            try
            {
                // Open registry for the service
                using (RegKey K = RegKey.Open(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\" + name,
                    SystemView.Current))
                {
                    string imagePath = K.GetStringValue(@"ImagePath", null);
                    if (imagePath != null)
                    {
                        // There is a value, is there a file?
                        imagePath = Winapi.Path.UnquoteSpaces(imagePath);
                        // Length > 3 rejects near-empty values such as a bare drive root "C:\"
                        // (three characters) before the file check.
                        if (imagePath.Length > 3 && File.Exists(imagePath)) return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            // At this point, not installed
            return false;
        }

        /// <summary>
        /// Stores the trimmed version as SSR.InPathVersion. It then reads InstallDir under SSR_KEY
        /// plus that version and maps the result to the SSR install folder variable.
        /// </summary>
        private void WriteSSRInstallDir()
        {
            string shortversion = SdVersion.TrimVersion(Version, SdVersion.TrimLevels.Digits);
            new SdProdVar(SSRShortName, "SSR.InPathVersion", SdProdVarTbl.ValueType.String, shortversion).Write(Db);
            string InstallDir_HKLM= string.Empty;
            SystemView view=SystemView.Default;
            try
            {
                // Parsing with the invariant culture keeps '.' as the decimal point. "11.0" gives
                // 11 and selects the 64-bit view; "10.0" gives 10 and selects the 32-bit view.
                // Text that does not parse throws, which leaves view as Default.
                if (Convert.ToDouble(shortversion, CultureInfo.InvariantCulture) >= 11) { view = SystemView.x64; }
                else { view = SystemView.x32; }
                DirectoryInfo InstallDirStringValue = (DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, BESR_SSRVar.RegData.SSR_KEY + shortversion, BESR_SSRVar.RegData.VAL_InstDir, view);
                InstallDir_HKLM = InstallDirStringValue.NativePath;
            }
            catch (Exception e)
            {
                // The error goes to a separately opened database rather than to the Db property.
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Stopped,
                        "Exception Caught: " + e.ToString()).Write(db);
                }
            }
            // This line runs even after a failure, then with an empty directory and whatever view
            // had been set by that point.
            base.MapDir(view, InstallDir_HKLM, BESR_SSRVar.Folder.SSR_Install);

        }

        /// <summary>
        /// Same steps as WriteSSRInstallDir, except that the 32-bit registry view is always used
        /// and a lookup failure is ignored without logging.
        /// </summary>
        private void WriteBESRInstallDir()
        {
            string shortversion = SdVersion.TrimVersion(Version, SdVersion.TrimLevels.Digits);
            new SdProdVar(BESRProduct.ProductShortName, "BESR.InPathVersion", SdProdVarTbl.ValueType.String, shortversion).Write(Db);

            string InstallDir_HKLM = "";
            try
            {
                DirectoryInfo InstallDirStringValue = (DirectoryInfo)DirectoryInfo.LookupFromRegistryValue(Db, BESR_SSRVar.RegData.BESR_KEY + shortversion, BESR_SSRVar.RegData.VAL_InstDir, SystemView.x32);
                InstallDir_HKLM = InstallDirStringValue.NativePath;
            }
            catch (Exception)  //there could be an exception if this key doesn't exist.
            {
            }

            // Receives an empty string when the version key or its InstallDir value could not be
            // read.
            base.MapDir(SystemView.x32, InstallDir_HKLM, BESR_SSRVar.Folder.BESR_Install);
        }

        /// <summary>
        /// Starts as "SSR" and is overwritten by whichever detection call last succeeded.
        /// </summary>
        public string ProductShortName = SSRShortName;
        /// <summary>
        /// Both version fields stay empty until their detection succeeds, and a later failed
        /// detection does not clear them.
        /// </summary>
        internal string BESRVersion = ""; //the version of BESR.
        internal string SSRVersion = ""; //the version of SSR.

        #endregion
    }
}
