/*
 * Detects whether the product is installed by checking the registry, records what it finds in the
 * scan database, and writes the product's summary and help links. CollectProduct starts the work
 * by calling SetStatus. SetStatus checks three things in turn: the InstalledApps directory, the
 * silo id in the ccSet_N360 service key, and the PRODUCTID and INSTALLDIR values under that silo
 * key. Only when all three agree does it set Status, Version and the installed version, and then
 * MapProductDirs expands and maps the product's path variables. InstalledOS is a static cache
 * shared by every instance and by the Services lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Text = System.Text.RegularExpressions;
using SDF = Alvovio.Diag.Framework;
using LtStr = Alvovio.Diag.Framework.LtString;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;
using ProductType = Alvovio.Diag.Database.ProductType;
using ProductStatus = Alvovio.Diag.Database.ProductStatus;

namespace Alvovio.Diag.Products
{
    public partial class N360 : ProductWrite, IAutofixProductPlugin, IProductPlugin, IPlugin
    {
        /// <summary>
        /// Name of the product variable that receives the silo id read from the ccSet_N360 service
        /// key.
        /// </summary>
        const string SiloID = "N360.SiloID";
        const string ProductName = "N360_LT";
        const string ProductShortName = "N360";

        /// <summary>
        /// Static cache shared by all instances; it stays null until InstalledOS is first read.
        /// </summary>
        static SdSystem _InstalledOS;

        /// <summary>
        /// Windows Operating System for this machine.
        /// </summary>
        public static SdSystem InstalledOS
        {
            get
            {
                // Opens the database only on the first read. If Lookup returns null, the next read
                // tries again.
                if (_InstalledOS == null)
                {
                    using (SDF.Db db = App.Current.Sdb.OpenDb())
                    {
                        _InstalledOS = SdSystem.Lookup(db, App.Current.ExecutionDir);
                    }
                }
                return _InstalledOS;
            }
        }

        public override Alvovio.Help.ProductBrand Brand
        {
            get
            {
                return ProductBrand.Selsarex;
            }
        }

        public override DebugModel CurrentDebugSettings
        {
            get
            {
                // Builds a fresh model on every read, filled from the current system settings.
                DebugModel model = new N360DebugModel();
                model.ReadFromSystem();
                return model;
            }
        }

        #region Abstract Members

        public override string Name
        {
            get
            {
                return ProductName;
            }
            // Assignments are discarded, so the name stays constant; the same holds for the other
            // empty setters below.
            set { }
        }

        public override string ShortName
        {
            get
            {
                return ProductShortName;
            }
            set { }
        }

        public override ProductType Type
        {
            get
            {
                return ProductType.Consumer;
            }
            set { }
        }

        public override bool HasDebugLogging
        {
            get
            {
                // Debug logging is offered exactly when the product counts as installed.
                return IsInstalled;
            }
        }

        public override bool IsDisplayed
        {
            get
            {
                return true;
            }
            set { }
        }

        public override List<string> ProductFileXml
        {
            get
            {
                return new List<string> { "N360.xml" };
            }
        }

        public override Assembly Assembly
        {
            get
            {
                return Assembly.GetExecutingAssembly();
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

        #endregion

        public override void CollectProduct()
        {
            try
            {
                // SetStatus performs the whole detection. The summary document is written only
                // when it returns Installed, and any exception is logged with its message, source
                // and stack trace rather than rethrown.
                if (SetStatus() == ProductStatus.Installed)
                {
                    new FlowDoc("N360Summary", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_N360.xaml"), new ObjectName(), SdProd.ProductShortName.N360.ToString()).Write(Db);
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                DebugLog.Current.Write(DebugLog.EntryType.Error, msg);
            }

            // Both links are written outside the try, so they are recorded even when the product
            // is not installed or detection failed.
            new BrileRoLink(BrileRoLink.Key.InstalledProductScreen, ProductName, "N360.0", (int)Brand).Write(Db);
            new BrileRoLink(BrileRoLink.Key.ProductHelp, ProductName, "N360.0", (int)Brand).Write(Db);
        }

        protected override ICollection<SdProdVersion> RecognizedVersions
        {
            get
            {
                // Exactly one version is recognized, and it is marked Recommended.
                return new List<SdProdVersion> {
                    new SdProdVersion(ProductShortName, "21.3.0.12", ProductName, SdProdVersionTbl.VersionStatus.Recommended)
                };
            }
        }

        string ReadRegString(SDF.Win.RegKey key, string valuename)
        {
            SDF.Win.RegValue val;
            // Returns null when the value is absent or its kind is anything other than String.
            if (key.TryGetValue(valuename, out val) && val.Kind == SDF.Win.RegValueKind.String)
            {
                return val.StringValue;
            }
            return null;
        }

        string ReadRegString(string keypath, string valuename, SDF.SystemView view)
        {
            // Any exception, such as a missing key, becomes null, so callers only have to check
            // for null or empty.
            try
            {
                using (var key = SDF.Win.RegKey.Open(keypath, view))
                {
                    return ReadRegString(key, valuename);
                }
            }
            catch
            {
                return null;
            }
        }

        string ReadRegDir(SDF.Win.RegKey key, string valuename)
        {
            string raw = ReadRegString(key, valuename);
            // The path must be non-empty and the directory must exist when this runs; otherwise
            // the result is null.
            if (!String.IsNullOrEmpty(raw) && Directory.Exists(raw))
            {
                return raw;
            }
            return null;
        }

        /// <summary>
        /// Compares normalized full paths, so "C:\A\..\B" equals "C:\B". The comparison
        /// ignores letter case, and a null or invalid path counts as a mismatch.
        /// </summary>
        bool DirsMatch(string dir1, string dir2)
        {
            try
            {
                // GetFullPath throws on null or malformed input, and that throw becomes false. For
                // example, "C:\Prog\..\N" and "c:\n" both resolve to "C:\N" ignoring case, so they
                // match.
                return string.Equals(Path.GetFullPath(dir1), Path.GetFullPath(dir2), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A lighter check than SetStatus: an existing directory under the InstalledApps "Selsarex
        /// 360" value is enough, and the silo key is not consulted. Any exception yields false.
        /// </summary>
        public override bool QuickIsInstalled()
        {
            try
            {
                string dir = null;
                using (var installedApps = SDF.Win.RegKey.Open(@"HKLM\Software\Alvovio\InstalledApps", SDF.SystemView.Version64))
                {
                    dir = ReadRegDir(installedApps, "Selsarex 360");
                }
                if (!String.IsNullOrEmpty(dir))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Status is only ever set to Installed here and is never reset. If any check fails, the
        /// method returns whatever Status already held.
        /// </summary>
        private ProductStatus SetStatus()
        {
            try
            {
                // 1) check InstalledApps, 2) look for the appropriate ccSet entry, 3) check PRODUCTID and INSTALLDIR in the silo key
                // and if that all checks out then we're looking good
                string installdir = null;
                using (var installedApps = SDF.Win.RegKey.Open(@"HKLM\Software\Alvovio\InstalledApps", SDF.SystemView.Version64))
                {
                    installdir = ReadRegDir(installedApps, "Selsarex 360");
                }
                if (!String.IsNullOrEmpty(installdir))
                {
                    // The service key is read through the 32-bit registry view, while
                    // InstalledApps and the silo key are opened through the 64-bit view.
                    string silo = ReadRegString(@"HKLM\System\CurrentControlSet\services\ccSet_N360\Parameters", "SiloId", SDF.SystemView.Version32);
                    if (!String.IsNullOrEmpty(silo))
                    {
                        // The silo id is stored as soon as it is found, even if the PRODUCTID or
                        // INSTALLDIR checks below then fail.
                        new SdProdVar(ShortName, SiloID, SdProdVarTbl.ValueType.Constant, silo).Write(Db);

                        using (var silokey = SDF.Win.RegKey.Open(@"HKLM\Software\Selsarex\" + silo, SDF.SystemView.Version64))
                        {
                            // PRODUCTID must equal "N360" exactly, case included. INSTALLDIR must
                            // resolve to the same full path as the InstalledApps directory.
                            if (ProductShortName == ReadRegString(silokey, "PRODUCTID")
                             && DirsMatch(installdir, ReadRegString(silokey, "INSTALLDIR")))
                            {
                                // A missing PRODUCTVERSION becomes "", which leaves the product
                                // not marked installed.
                                Version = ReadRegString(silokey, "PRODUCTVERSION") ?? "";
                                if (!String.IsNullOrEmpty(Version))
                                {
                                    Status = ProductStatus.Installed;

                                    _InstalledVersion = new SdVersion(SdVersion.Type.Selsarex, Version);

                                    // Directories are mapped only after the version is confirmed,
                                    // because MapProductDirs relies on the silo key.
                                    MapProductDirs(silo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace;
                DebugLog.Current.Write(DebugLog.EntryType.Error, msg);
            }

            return Status;
        }

        /// <summary>
        /// Reads the product's path variables, expands nested %name% references, and maps each as
        /// Selsarex_&lt;NAME&gt;. ProgramFiles32 falls back to ProgramFiles on systems without an
        /// x86 folder.
        /// </summary>
        private void MapProductDirs(string silo)
        {
            // Raw values keyed by lowercase name, so later %name% lookups ignore case.
            Dictionary<string, string> src = new Dictionary<string, string>();
            try
            {
                // map some directories
                using (var maps = SDF.Win.RegKey.Open(@"HKLM\Software\Selsarex\" + silo + @"\Common Client\PathExpansionMap", SDF.SystemView.Version64))
                    foreach (var m in maps.Values)
                        if (m.Kind == SDF.Win.RegValueKind.String)
                        {
                            var dir = m.StringValue;
                            // Only values that look like paths are kept; this includes values
                            // starting with %, which ExpandProductDir then resolves.
                            if (IsPath(dir))
                                src[m.Name.ToLowerInvariant()] = m.StringValue;
                        }
            }
            catch { }

            // Expanded results shared across the loop, so each name is expanded once and later
            // names reuse earlier results.
            Dictionary<string, string> dst = new Dictionary<string, string>();
            foreach (var kv in src)
            {
                string dir = ExpandProductDir(kv.Key, src, dst);
                // Each name is mapped in upper case behind the Selsarex_ prefix. For example,
                // "commonfiles" becomes "Selsarex_COMMONFILES".
                MapDir(SDF.SystemView.Version32, dir, "Selsarex_" + kv.Key.ToUpperInvariant());
            }

            try
            {
                WinFolder wf = WinFolder.Lookup(Db);
                // Uses the x86 Program Files folder when present, otherwise the single Program
                // Files folder. A failed lookup skips this mapping silently.
                if (!String.IsNullOrEmpty(wf.ProgramFilesX86))
                    MapDir(SDF.SystemView.Version32, wf.ProgramFilesX86, "ProgramFiles32");
                else
                    MapDir(SDF.SystemView.Version32, wf.ProgramFiles, "ProgramFiles32");
            }
            catch { }
        }

        /// <summary>
        /// Splitting on '%' leaves names at odd indexes. For example, with src {"a": "%b%\x", "b":
        /// "C:\P"}, "a" splits into ["", "b", "\x"], "b" expands to "C:\P", and the result is
        /// "C:\P\x". Unknown names expand to "", and a lone % makes the text after it count as a
        /// name.
        /// </summary>
        private string ExpandProductDir(string id, Dictionary<string, string> src, Dictionary<string, string> dst)
        {
            // Names taken from inside % signs can be in any case, so they are lowered to match the
            // src keys.
            id = id.ToLowerInvariant();
            string value;
            // In case there's a cyclic reference, return an empty string in its place.
            if (dst.TryGetValue(id, out value))
                return value ?? "";
            // Expand raw value
            if (!src.TryGetValue(id, out value))
                return "";

            // A null entry marks a name as in progress. If "a" refers back to "a", the recursive
            // call finds that null and returns "" instead of looping forever.
            dst[id] = null; // cycle detection
            var sb = new System.Text.StringBuilder(value.Length * 2);
            var elements = value.Split('%');
            for (int i = 0; i < elements.Length; ++i)
                if ((i & 1) == 0)
                    sb.Append(elements[i]);
                else
                    sb.Append(ExpandProductDir(elements[i], src, dst));
            dst[id] = sb.ToString();
            return sb.ToString();
        }

        /// <summary>
        /// Accepts a UNC prefix (\\), a leading %, or a drive-letter form such as "d:\x". "C:"
        /// fails the length check, and "1:\x" fails the letter check.
        /// </summary>
        private bool IsPath(string s)
        {
            if (s.StartsWith(@"\\") || s.StartsWith("%"))
                return true;
            return s.Length >= 3 && s[1] == ':' && s[2] == '\\' &&
                ('A' <= s[0] && s[0] <= 'Z' || 'a' <= s[0] && s[0] <= 'z');
        }
    }
}
