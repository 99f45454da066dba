using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag
{
    /// <summary>
    /// The custom file collection: its script runs ScCustomFiles over the paths in "CustomFiles.Pending".
    /// </summary>
    public class CustomFileItem
    {
        const string ScriptFile = "FileSystem.dll";
        const string ScriptName = "Alvovio.Diag.Os.Scripts.CustomFiles.xaml";
        // the custom files are collected in the OS product's CustomFile scan
        const string ForProduct = "MsftOs";

        /// <summary>
        /// Adds the custom file script to the OS product's CustomFile scan; false when the script is
        /// not in FileSystem.dll or cannot be written.
        /// </summary>
        public static bool LoadCustomFileScript()
        {
            try
            {
                if (typeof(Os.ScCustomFiles).Assembly.GetManifestResourceInfo(ScriptName) == null)
                    return false;
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    if (SdProdScriptFile.LookupByResourceName(db, ScriptFile, ScriptName) == null)
                        new Tables.ScriptFile(ScriptFile, ScriptName, 0, string.Empty, 1).Write(db, ForProduct, ProdScan.CategoryType.CustomFile);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the custom file script and its scan to run.
        /// </summary>
        public static void EnableCollector()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                new Tables.ScriptFile(ScriptFile, ScriptName, 0, string.Empty, 1, true).Enable(db, ForProduct, ProdScan.CategoryType.CustomFile);
                SdProdScan.EnableProductScanAlways(db, ProdScan.CategoryType.CustomFile, ForProduct);
            }
        }

        static long _NextSequence;

        /// <summary>A file of the custom-file list: its path, its file id in the session (0: not looked up) and its order.</summary>
        public CustomFileItem(string filePath, long fileUid)
        {
            FilePath = filePath;
            FileUid = fileUid;
            IsPending = true;
            Sequence = System.Threading.Interlocked.Increment(ref _NextSequence);
        }

        public string FilePath { get; private set; }
        public long FileUid { get; private set; }
        /// <summary>Order of creation: the list keeps pending files in it.</summary>
        public long Sequence { get; private set; }
        /// <summary>Still to collect (false: collected in this session).</summary>
        public bool IsPending { get; set; }
        /// <summary>A path the collection could not collect ("CustomFiles.Errors").</summary>
        public bool IsError { get; set; }
        public bool IncludeSubfolders { get; set; }

        /// <summary>The line ScCustomFiles reads from "CustomFiles.Pending": a leading "+" takes the subfolders too.</summary>
        public string FileSpec
        {
            get { return IncludeSubfolders ? "+" + FilePath : FilePath; }
        }
    }
}
