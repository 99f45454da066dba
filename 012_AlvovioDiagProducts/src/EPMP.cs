/*
 * Provides the Selsarex product writer for the endpoint product: EPMPProductWrite supplies
 * registry reads that return null instead of throwing, directory comparison and path mapping
 * through SelsarexPaths, and EPMP builds on it. OnInit must run before CollectProduct, because it
 * fills the static CurrentProductSettings from ProductSettingsFactory and copies names, version
 * and install status onto the writer. CollectProduct then maps product directories, records the
 * silo id, writes an edition-specific summary document and menu links to the database. LookupFix
 * maps health-check ids to autofix handlers.
 */
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag.Database;
using Alvovio.Help;
using Alvovio.Diag.Products.Report.Selsarex;
using System.Security.AccessControl;
using System.Security.Principal;
using Alvovio.Diag.Products.Product;
using System.Reflection;

namespace Alvovio.Diag.Products {
    /// <summary>
    /// Shared base for the Selsarex product writers: registry reads that return null rather than
    /// throw, directory mapping, and the silo id record.
    /// </summary>
    public abstract class EPMPProductWrite : ProductWrite, ISelsarexProductWrite {
        /// <summary>
        /// Variable name under which CollectProductInfo stores the silo GUID for the product.
        /// </summary>
        internal const string SiloID = "SiloID";

        /// <summary>
        /// Static cache filled by InstalledOS on first access and shared by every writer instance.
        /// </summary>
        protected static SdSystem _InstalledOS = null;

        #region ISelsarexProductWrite Members

        protected string _productversion;

        /// <summary>
        /// Every writer derived from this base reports the Selsarex brand; CollectProduct casts it
        /// to int for the menu links.
        /// </summary>
        public override ProductBrand Brand {
            get {
                return ProductBrand.Selsarex;
            }
        }

        public override ProductType Type {
            get {
                return ProductType.Product;
            }
            // Assignments are ignored, so the type always stays Product.
            set { }
        }

        protected string _silo;

        public override bool IsDisplayed {
            get {
                return true;
            }
            set {
            }
        }

        public override Assembly Assembly {
            get {
                return Assembly.GetExecutingAssembly();
            }
        }

        public override ObjectName Source {
            get {
                return new ObjectName(this);
            }
            set { }
        }

        /// <summary>
        /// Opens and disposes a database connection only on the first read; later reads, from any
        /// instance, return the cached record.
        /// </summary>
        public static SdSystem InstalledOS {
            get {
                if (_InstalledOS == null) {
                    using (Db db = App.Current.Sdb.OpenDb())
                        _InstalledOS = DbVarClass<SdSystem>.Lookup(db, App.Current.ExecutionDir);
                }
                return _InstalledOS;
            }
        }

        public override bool HasDebugLogging {
            get {
                return IsInstalled;
            }
        }

        /// <summary>
        /// Returns null when the value is absent or not of string kind, so callers test for null
        /// instead of checking kinds.
        /// </summary>
        protected string ReadRegString(RegKey key, string valuename) {
            RegValue v;
            if ((key.TryGetValue(valuename, out v)) && (v.Kind == RegValueKind.String)) {
                return v.StringValue;
            }

            return null;
        }

        /// <summary>
        /// Any exception while opening or reading the key yields null, as an absent value does.
        /// </summary>
        protected string ReadRegString(string keypath, string valuename, SystemView view) {
            try {
                using (RegKey key = RegKey.Open(keypath, view)) {
                    return ReadRegString(key, valuename);
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// An empty string, or a directory that does not exist on disk, yields null.
        /// </summary>
        protected string ReadRegDir(RegKey key, string valuename) {
            string dir = ReadRegString(key, valuename);

            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) {
                return dir;
            }

            return null;
        }

        /// <summary>
        /// Compare two directories for equality by canonicalizing
        /// directory strings and doing a case-insensitive compare.
        /// </summary>
        protected bool DirsMatch(string dir1, string dir2) {
            // GetFullPath throws on null or malformed input, which the catch turns into a
            // non-match; "C:\A\..\B" and "c:\b" match.
            try {
                return string.Equals(Path.GetFullPath(dir1), Path.GetFullPath(dir2), StringComparison.OrdinalIgnoreCase);
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Collect information common to all Alvovio security products.
        /// </summary>
        protected virtual void CollectProductInfo(AlvovioSecurityProductSettings CurrentProductSettings) {

            try {

                // Version is copied from the settings in OnInit, so paths are mapped only when the
                // registry supplied a version string.
                if (!string.IsNullOrEmpty(Version)) {

                    // Uses the silo GUID as the registry subkey holding the PathExpansionMap
                    // entries.
                    SelsarexPaths np = new SelsarexPaths(this, EPMP.SiloGUID);
                    np.Map();

                    // Stores the silo GUID as a string variable under the product's short name.
                    new SdProdVar(ShortName, SiloID, SdProdVarTbl.ValueType.String, EPMP.SiloGUID).Write(Db);

                }
            } catch (Exception ex) {
                // Failures are logged with message, source and stack trace instead of rethrown, so
                // the caller's collection continues.
                String exceptionString = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                DebugLog.Current.Write(DebugLog.EntryType.Error,exceptionString);
            }
        }

        #endregion

        // Used to access protected MapDir() function in ProductWrite.
        public void MapDir(SystemView view, string dir, string name) {
            // Public wrapper so SelsarexPaths, which only holds the ISelsarexProductWrite
            // interface, can call the protected base method.
            base.MapDir(view, dir, name);
        }

        /// <summary>
        /// Explicit interface member exposing the base database to SelsarexPaths without adding a
        /// public property to the class.
        /// </summary>
        Db ISelsarexProductWrite.Db {
            get {
                return base.Db;
            }
        }
    }

    public class EPMP : EPMPProductWrite, IAutofixProductPlugin {

        /// <summary>
        /// Also the subkey under HKLM\Software\Selsarex that ProductSettingsFactory reads.
        /// </summary>
        public const string SiloGUID = "{0C55C096-0F1D-4F28-AAA2-85EF591126E7}";
        /// <summary>
        /// Defaults for the SCS edition; OnInit replaces both with names from the current settings.
        /// </summary>
        internal string ProductName = "SCS_LT";
        internal string ProductShortName = "SCS";

        public override string Name {
            get { return ProductName; }
            // Assignments are ignored; only OnInit changes the name, through ProductName.
            set {
                ;
            }
        }
        public override string ShortName {
            get { return ProductShortName; }
            set { }
        }


        /// <summary>
        /// Static, so it is resolved once and shared by every EPMP instance.
        /// </summary>
        public static AlvovioSecurityProductSettings CurrentProductSettings;

        public override List<string> ProductFileXml {
            get {
                return new List<string>() { "EPMP.xml" };
            }
         }

        public override DebugModel CurrentDebugSettings
        {
            get
            {
             
                // Reads debug settings from the system on each access, using the NIS model for
                // both editions.
                DebugModel mod = new NISDebugModel();
                mod.ReadFromSystem();
                return mod;
            }

        }

        /// <summary>
        /// The factory never returns null, so after this call CollectProduct has settings to work
        /// with.
        /// </summary>
        public override void OnInit() {
            if (CurrentProductSettings == null) {
            CurrentProductSettings = ProductSettingsFactory.GetCurrentSCProductBuildSetting();
            }
           
            CurrentProductSettings.Prod_GUID = "{0C55C096-0F1D-4F28-AAA2-85EF591126E7}";
            this.ProductName = CurrentProductSettings.Prod_LongName;
            this.ProductShortName = CurrentProductSettings.Prod_ShortName;
            Version = CurrentProductSettings.Version;
            // A detected edition is Installed; the uninstalled SCS fallback from the factory
            // leaves the status Unknown.
            Status = CurrentProductSettings.IsInstalled ? ProductStatus.Installed : ProductStatus.Unknown;
        }

        public override void CollectProduct() {
            try {
   
                if (CurrentProductSettings != null) {
                    CollectProductInfo(CurrentProductSettings);
                    if (IsInstalled) {

                        // An install whose app name matches neither edition writes no summary and
                        // leaves serialnumbervar unchanged.
                        if (CurrentProductSettings.Prod_InstalledAppName == EPCloudProductSettings.EPCloud_InstalledAppName) {
                            serialnumbervar = "NIS.SN";
                            // Loads the NIS summary XAML embedded in this assembly and stores it
                            // as a flow document tagged with the EPMP short name.
                            new FlowDoc("NISSummary", (SdResource.GetString(System.Reflection.Assembly.GetExecutingAssembly(),@"Alvovio.Diag.Products.Scripts.INFO_NIS.xaml")), new ObjectName(), SdProd.ProductShortName.EPMP.ToString()).Write(Db);
                        } else if (CurrentProductSettings.Prod_InstalledAppName == SCSProductSettings.SCS_InstalledAppName) {
                            serialnumbervar = "SCS.SN";
                            new FlowDoc("SCSSummary", (SdResource.GetString(System.Reflection.Assembly.GetExecutingAssembly(),@"Alvovio.Diag.Products.Scripts.INFO_SCS.xaml")), new ObjectName(), SdProd.ProductShortName.EPMP.ToString()).Write(Db);
                        }
                                       
                    }

                }

            } catch (Exception ex) {
                String exceptionString = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                DebugLog.Current.Write(DebugLog.EntryType.Error,exceptionString);
            }
            
                // Outside the try, so the resource id and both links are written even after a
                // logged failure; exceptions here reach the caller.
                SetRIDs();                
                new BrileRoLink(BrileRoLink.Key.Menu, "SCS_LT", "EPMP.0", (int)Brand).Write(Db);
                new BrileRoLink(BrileRoLink.Key.None, "SCS_LT", "EPMP.0", (int)Brand).Write(Db);
        }

   /// <summary>
   /// Static, so the value chosen in CollectProduct is shared by all instances and stays empty
   /// until an edition matches.
   /// </summary>
   public static string serialnumbervar = string.Empty;

        /// <summary>
        /// Reading only assigns the resource id.
        /// </summary>
        public override void ReadProduct() {  
            SetRIDs();
        }
                
        private void SetRIDs() {          
            RId = 0x0000fb63;              
        }

        /// <summary>
        /// Builds a new list on each access; each entry pairs an edition short name and exact
        /// version with Stale or Recent status.
        /// </summary>
        protected override ICollection<SdProdVersion> RecognizedVersions {
            get {
                return new List<SdProdVersion> {

                    // Endpoint Protection Cloud end-of-support versions.
                    new SdProdVersion("EPCloud", "18.6.0.29", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),
                    new SdProdVersion("EPCloud", "20.2.0.19", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),
                    new SdProdVersion("EPCloud", "20.3.0.36", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),
                    new SdProdVersion("EPCloud", "20.4.0.40", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),
                    new SdProdVersion("EPCloud", "21.5.0.19", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),
                    new SdProdVersion("EPCloud", "22.5.2.15", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),
                    new SdProdVersion("EPCloud", "22.5.4.24", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),

                    // Endpoint Protection Cloud currently supported versions.
                    new SdProdVersion("EPCloud", "22.6.4.5", EPCloudProductSettings.EPCloud_InstalledAppName, SdProdVersionTbl.VersionStatus.Recent),
                  
                    // Alvovio Endpoint Protection Cloud end-of-support versions.
                    new SdProdVersion ("SCS", "22.6.0.46", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),
                    new SdProdVersion ("SCS", "22.6.2.20", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Stale),

                    // Alvovio Endpoint Protection Cloud currently supported versions.
                    new SdProdVersion ("SCS", "22.8.0.50", SCSProductSettings.SCS_InstalledAppName, SdProdVersionTbl.VersionStatus.Recent),
                    
                };
            }
        }

        #region IAutofixProductPlugin Members

        public IAutofixHandler LookupFix(string id) {

            // Checked first and case-insensitively, so any id containing "bfe" anywhere returns
            // the Bfe handler before the exact-match switch; a null id throws here.
            if (id.Contains("bfe", StringComparison.CurrentCultureIgnoreCase)) {
                return new RHC_Bfe.Autofix();
            }
            
            switch (id) {

                case "RHC_SystemDateTime":
                    return new RHC_SystemDateTime.Autofix(true);
                    
                case "RHC_NISProfileList":
                    return new RHC_NISProfileList.Autofix();

                case "RHC_UpdateFailure":
                    return new RHC_UpdateFailure.Autofix();

                case "RHC_CorruptedLicense":
                    return new RHC_CorruptedLicense.Autofix();
                    
                case "RHC_Bfe_Service":
                        return new RHC_Bfe.Autofix();
                
            }
            // Ids matching no case get null.
            return null;
        }

        #endregion
    }
}
