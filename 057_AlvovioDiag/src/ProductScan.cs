using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Collections.Generic;


namespace Alvovio.Diag
{
    /// <summary>
    /// This Class provide access individual SdProdScanTbl for reading and writing.
    /// Typically this class is used to populate SdProductScanTbl
    /// </summary>
    public class ProductScan : TableRow<ProductScan, SdProdScanTbl>
    {
        [FieldProperty(typeof(SdProdScanTbl), SdProdScanTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdProdScanTbl), SdProdScanTbl.Fields.ProdRowIdFK)]
        public long ProdRowIdFK { get; set; }

        /// <summary>
        /// Scan Title that will be displayed in Scan Tool
        /// </summary>
        [FieldProperty(typeof(SdProdScanTbl), SdProdScanTbl.Fields.Title_LTHD)]
        public string Title { get; set; }

        /// <summary>
        /// Enabled by default or not.
        /// </summary>
        [FieldProperty(typeof(SdProdScanTbl), SdProdScanTbl.Fields.StatusI, SdProdScanTbl.Fields.Status_LTHD)]
        public SdProdScanTbl.StatusType Status { get; set; }

        /// <summary>
        /// Used to declare/describes this scan.  For exmaple, is it a recommended scan.
        /// </summary>
        [FieldProperty(typeof(SdProdScanTbl), SdProdScanTbl.Fields.CategoryI, SdProdScanTbl.Fields.Category_LTHD)]
        public ProdScan.CategoryType Category { get; set; }

        /// <summary>
        /// Collection of script files that are part of this scan.
        /// </summary>
        public List<ScriptFile> ScriptFileList { get; set; }

        // ---------------------------------
        public ProductScan()
        {
            ScriptFileList = new List<ScriptFile>();
        }

        // ---------------------------------
        public void Write(Db db, long prodRowIdFK, string forProduct)
        {
            ProdRowIdFK = prodRowIdFK;
            // The row is written first so RowId is set before the script files are written with it
            // as their parent key.
            base.Write(db);
            foreach (ScriptFile script in ScriptFileList)
            {
                script.Write(db, prodRowIdFK, RowId, forProduct);
            }
        }

        public static void SetToRun(Db db, long productRowId, ProdScan.CategoryType category)
        {
        }
        public static void UpdateStatus(Db db, long scanId, SdProdScanTbl.StatusType scanStatus)
        {
        }
    }
}
