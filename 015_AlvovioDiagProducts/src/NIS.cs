/*
 * Describes one installed product to the diagnostic framework: fixed identity values, recognised
 * versions, autofix handlers, debug settings and detection. QuickIsInstalled only checks that an
 * install directory is registered and exists. CollectProduct calls SetStatus, which also reads the
 * silo id from a service's registry parameters, stores it as a volatile product variable, checks
 * that the silo's product id and install directory match, and records the version. It then maps
 * the product folders through MapProductDirs, which expands %id% references in the silo's path map
 * through ExpandProductDir. The same file defines the database classes for definition dates and
 * their record type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.IO;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using Alvovio.Help;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Products
{
    using DebugLog = Framework.DebugLog;
    /// <summary>
    /// Main Class for plugin
    /// </summary>
    public class NIS : ProductWrite, IAutofixProductPlugin
    {
#region fields
        /// <summary>
        /// Evaluates to "NIS.SiloID". GetNISDefinitionDates reads the silo id back under this same
        /// name.
        /// </summary>
        internal const string SiloID = ProductShortName + ".SiloID";
        internal const string ProductName = "NIS_LT";
        internal const string ProductShortName = "NIS";
        /// <summary>
        /// Filled on the first read of InstalledOS and never reset, so later reads reuse the first
        /// lookup.
        /// </summary>
        private static SdSystem _InstalledOS = null;
#endregion

#region properties

        public override ProductBrand Brand { get { return ProductBrand.Selsarex; } }

        /// <summary>
        /// This property and the others here have empty setters, so assignments by callers are
        /// ignored and the fixed values are always returned.
        /// </summary>
        public override string Name
        {
            get { return ProductName; }
            set { }
        }

        public override string ShortName
        {
            get { return ProductShortName; }
            set { }
        }

        public override ProductType Type
        {
            get { return ProductType.Consumer; }
            set { }
        }

        public override bool IsDisplayed
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Indicates the product Xml files names
        /// </summary>
        public override List<string> ProductFileXml
        {
            // A new list is built on each read, so changes a caller makes do not carry over to the
            // next read.
            get { return new List<string> { "NIS.xml" }; }
        }

        public override Assembly Assembly
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly(); }
        }

        public override ObjectName Source
        {
            get { return new ObjectName(this); }
            set { }
        }

        /// <summary>
        /// Indicates the Installed OS
        /// </summary>
        public static SdSystem InstalledOS
        {
            get
            {
                // Because the property is static, it opens its own database connection instead of
                // using an instance's Db.
                if (_InstalledOS == null)
                {
                    //get the Installed OS from the Db
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        _InstalledOS = SdSystem.Lookup(db, App.Current.ExecutionDir);
                    }
                }
                return _InstalledOS;
            }
        }

        public override DebugModel CurrentDebugSettings
        {
            // A new model is built and reads the current settings on every access.
            get { var model = new NISDebugModel(); model.ReadFromSystem(); return model; }
        }

        public override bool HasDebugLogging
        {
            // Debug logging is offered only while the product is installed.
            get { return IsInstalled; }
        }
#endregion

#region methods

        /// <summary>
        /// Finds the product in the system
        /// </summary>
        public override void CollectProduct()
        {
            try
            {
                // The summary document is written only when detection ends in Found. The two links
                // below are written in every case, including after an exception.
                if (SetStatus() == ProductStatus.Found)
                {
                    new FlowDoc("NISSummary", SdResource.GetString(Assembly.GetExecutingAssembly(),
                        "Alvovio.Diag.Products.Scripts.INFO_NIS.xaml"), new ObjectName(), SdProd.ProductShortName.NIS.ToString()).Write(Db);
                }
            }
            catch (Exception ex)
            {
                string m = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                Alvovio.Diag.Framework.DebugLog.Current.Write(Alvovio.Diag.Framework.DebugLog.EntryType.Error, m);
            }

            new BrileRoLink(BrileRoLink.Key.CorpSolutions, ProductName, "NIS.0", (int)Brand).Write(Db);
            new BrileRoLink(BrileRoLink.Key.CorpTools, ProductName, "NIS.0", (int)Brand).Write(Db);
        }

        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                // A single recognised version, marked as the latest.
                return new List<SdProdVersion>()
                {
                    new SdProdVersion(ProductShortName, "21.1.7.7", ProductName, SdProdVersionTbl.VersionStatus.Latest),
                };
            }
        }

        /// <summary>
        /// Each call returns a new handler for a known id and null for any other id, so callers
        /// must check for null.
        /// </summary>
        public IAutofixHandler LookupFix(string id)
        {
            switch (id)
            {
                case "RHC_NISMultipleTrayIcons":
                    return new RHC_NISMultipleTrayIcons.Autofix();
                case "RHC_SystemDateTime":
                    return new RHC_SystemDateTime.Autofix();
                case "RHC_NISProfileList":
                    return new RHC_NISProfileList.Autofix();
                default:
                    return null;
            }
        }

        private string ReadRegString(RegKey key, string valuename)
        {
            RegValue val;
            // A missing value and a value that is not of string kind both give null, so callers
            // treat them alike.
            if (key.TryGetValue(valuename, out val) && val.Kind == RegValueKind.String)
                return val.StringValue;
            return null;
        }

        private string ReadRegString(string keypath, string valuename, SystemView view)
        {
            // Any failure while opening the key, such as a missing path, also gives null.
            try
            {
                using (RegKey key = RegKey.Open(keypath, view))
                    return ReadRegString(key, valuename);
            }
            catch
            {
                return null;
            }
        }

        private string ReadRegDir(RegKey key, string valuename)
        {
            string dir = ReadRegString(key, valuename);
            // Returns null unless the value names a directory that exists now.
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                return dir;
            else
                return null;
        }

        /// <summary>
        /// Compares after normalising to full paths; invalid paths count as no match. The
        /// comparison ignores letter case.
        /// </summary>
        private bool DirsMatch(string dir1, string dir2)
        {
            try
            {
                // GetFullPath resolves relative segments, so "C:\App\bin\.." matches "c:\app". A
                // null or malformed path throws, and the catch returns false; a missing INSTALLDIR
                // therefore never matches.
                return string.Equals(Path.GetFullPath(dir1), Path.GetFullPath(dir2), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public override bool QuickIsInstalled()
        {
            try
            {
                string app_dir = null;
                // The longer name is tried first. The shorter name is used only when the first is
                // missing or does not point to an existing directory.
                using (RegKey key = RegKey.Open(@"HKLM\Software\Alvovio\InstalledApps", SystemView.Registry64))
                    app_dir = ReadRegDir(key, "Selsarex Internet Security") ?? ReadRegDir(key, "Internet Security");
                if (!string.IsNullOrEmpty(app_dir))
                    return true;
            }
            catch { }
            // Reached both when no directory was found and when the registry key could not be
            // opened.
            return false;
        }

        /// <summary>
        /// Product Status Action
        /// </summary>
        /// <returns></returns>
        private ProductStatus SetStatus()
        {

            try
            {
                //gather installation dir    
                string app_dir = null;
                // The same directory lookup as QuickIsInstalled, used as the first gate before the
                // silo checks.
                using (RegKey key = RegKey.Open(@"HKLM\Software\Alvovio\InstalledApps", SystemView.Registry64))
                    app_dir = ReadRegDir(key, "Selsarex Internet Security") ?? ReadRegDir(key, "Internet Security");
                //read silo id
                if (!string.IsNullOrEmpty(app_dir))
                {
                    // The silo id is read from the 32-bit view, while the silo's own key below is
                    // read from the 64-bit view.
                    string ccSet = ReadRegString("HKLM\\System\\CurrentControlSet\\Services\\ccSet_NIS\\Parameters",
                        "SiloId", SystemView.Registry32);
                    if (!string.IsNullOrEmpty(ccSet))
                    {
                        // Stored before the product id and directory checks, so the variable
                        // exists even when detection does not end in Found.
                        new SdProdVar(ShortName, SiloID, SdProdVarTbl.ValueType.Volatile, ccSet).Write(Db);

                        using (RegKey key = RegKey.Open(@"HKLM\Software\Selsarex\" + ccSet, SystemView.Registry64))
                            if (ProductShortName == ReadRegString(key, "PRODUCTID") && DirsMatch(app_dir, ReadRegString(key, "INSTALLDIR")))
                            {
                                // An empty version leaves Status unchanged, and the folders are
                                // not mapped.
                                Version = ReadRegString(key, "PRODUCTVERSION") ?? "";
                                if (!string.IsNullOrEmpty(Version))
                                {
                                    Status = ProductStatus.Found;
                                    _InstalledVersion = new SdVersion(SdVersion.Type.Consumer, Version);
                                    MapProductDirs(ccSet);
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                string m = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                Alvovio.Diag.Framework.DebugLog.Current.Write(Alvovio.Diag.Framework.DebugLog.EntryType.Error, m);
            }
            // Status is only set to Found above; on every other path it keeps the value it had
            // before the call.
            return Status;
        }

        /// <summary>
        /// Maps the product directories from the Silo
        /// </summary>
        private void MapProductDirs(string silo)
        {
            // Keys are lower-cased names, and ExpandProductDir lower-cases ids too, so %Id%
            // references match regardless of case.
            var pdid_to_value = new Dictionary<string, string>();
            try
            {
                using (RegKey key = RegKey.Open(@"HKLM\Software\Selsarex\" + silo + @"\Common Client\PathExpansionMap", SystemView.Registry64))
                    foreach (RegValue val in key.Values)
                        if (val.Kind == RegValueKind.String)
                        {
                            string pdv = val.StringValue;
                            // Only values that start with \\ or %, or that begin with a drive
                            // letter, colon and backslash, are kept; other values never enter the
                            // map.
                            if (IsPath(pdv))
                                pdid_to_value[val.Name.ToLowerInvariant()] = val.StringValue;
                        }
            }
            catch { }

            var dest = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in pdid_to_value)
            {
                // dest is shared across the loop, so each id is expanded once and later references
                // reuse the result.
                string value = ExpandProductDir(kvp.Key, pdid_to_value, dest);
                // Each folder is mapped as "Selsarex_" plus the upper-cased id.
                MapDir(SystemView.Registry32, value, "Selsarex_" + kvp.Key.ToUpperInvariant());
            }

            WinFolder folders;
            try
            {
                // If the folder lookup fails, the ProgramFiles32 mapping is skipped, and the
                // product folders already mapped stay as they are.
                folders = WinFolder.Lookup(Db);
                // Falls back to ProgramFiles when no x86 folder is recorded.
                if (!string.IsNullOrEmpty(folders.ProgramFilesX86))
                    MapDir(SystemView.Registry32, folders.ProgramFilesX86, "ProgramFiles32");
                else
                    MapDir(SystemView.Registry32, folders.ProgramFiles, "ProgramFiles32");
            }
            catch { }
        }

        private string ExpandProductDir(string id, Dictionary<string, string> source, Dictionary<string, string> destination)
        {
            id = id.ToLowerInvariant();
            string res;
            // A null entry marks an id that is still being expanded further up the call chain.
            // Returning "" there stops cycles such as a=%b% and b=%a% from recursing without end.
            if (destination.TryGetValue(id, out res))
                return res ?? "";
            // An id that is not in the map expands to an empty string.
            if (!source.TryGetValue(id, out res))
                return "";
            // Set before the recursion so that any self-reference hits the null marker above.
            destination[id] = null;
            var sb = new StringBuilder(res.Length * 2);
            // Splitting on '%' puts literal text at even indexes and reference names at odd ones:
            // "%root%\bin" gives "", "root", "\bin", so root is expanded and "\bin" is appended.
            // With an unpaired %, the text after it is treated as an id.
            string[] tokens = res.Split(new char[] { '%' });
            for (int i = 0; i < tokens.Length; i++)
                if ((i & 1) == 0)
                    sb.Append(tokens[i]);
                else
                    sb.Append(ExpandProductDir(tokens[i], source, destination));
            // The finished text replaces the null marker, so later lookups return it directly.
            destination[id] = sb.ToString();
            return sb.ToString();
        }

        private bool IsPath(string s)
        {
            // "C:\x" and "\\server\share" pass, while "C:x" and "relative\path" fail. Any string
            // starting with % is accepted without further checks.
            if (s.StartsWith(@"\\") || s.StartsWith("%"))
                return true;
            return
                s.Length >= 3 &&
                s[1] == ':' &&
                s[2] == '\\' &&
                (s[0] >= 'A' && s[0] <= 'Z' || s[0] >= 'a' && s[0] <= 'z');
        }
#endregion
    }

    /// <summary>
    /// Database-backed holder for this product's definition entries. The constructor creates an
    /// empty list so that collectors can add to it straight away.
    /// </summary>
    public class NISDefinitionDates : DbVarClass<NISDefinitionDates>
    {
        protected override string Dll { get { return "Selsarex.dll"; } }

        public List<DefinitionDate> DefinitionDatesList { get; set; }

        public NISDefinitionDates()
        {
            DefinitionDatesList = new List<DefinitionDate>();
        }
    }

    /// <summary>
    /// Same shape as NISDefinitionDates, with its own type so that the two products are stored
    /// separately.
    /// </summary>
    public class N360DefinitionDates : DbVarClass<N360DefinitionDates>
    {
        protected override string Dll { get { return "Selsarex.dll"; } }

        public List<DefinitionDate> DefinitionDatesList { get; set; }

        public N360DefinitionDates()
        {
            DefinitionDatesList = new List<DefinitionDate>();
        }
    }

    /// <summary>
    /// One registry value under a SharedDefs subkey: the subkey name, the value name and the text
    /// after the data's last backslash. The parameterless constructor sets all three to empty
    /// strings instead of null.
    /// </summary>
    public class DefinitionDate
    {
        public string Name { get; set; }
        public string ValueName { get; set; }
        public string DateRevision { get; set; }

        public DefinitionDate()
        {
            Name = string.Empty;
            ValueName = string.Empty;
            DateRevision = string.Empty;
        }
        public DefinitionDate(string name, string valueName, string dateRevision)
        {
            Name = name;
            ValueName = valueName;
            DateRevision = dateRevision;
        }
    }

}
