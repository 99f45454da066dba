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
                SdProdScan.EnableProductScans(db, ProdScan.CategoryType.CustomFile, ForProduct);
            }
        }
    }
}
