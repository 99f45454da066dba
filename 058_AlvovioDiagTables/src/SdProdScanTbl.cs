/*
 * Describes the product scan table for the Framework database layer. The Fields enum gives each
 * column's type and index rule, and StatusType lists the codes stored in StatusI. The static
 * accessors wrap each column as a Field for query building, as SdProdScan and SdProdScriptFile do.
 */
namespace Alvovio.Diag.Tables
{
    using Framework;

    public class SdProdScanTbl : Table
    {
        private const string _tableName = "SdProdScanTbl";

        /// <summary>
        /// Static ToString that returns the table name without needing an instance.
        /// </summary>
        public new static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        #region Enum Field Definitions

        public enum Fields
        {
            /// <summary>
            /// Assigned by the database on insert; ProdScanRowIdFK in the script file table refers
            /// to it.
            /// </summary>
            [FieldEnum(FieldType.AutoInc)] RowId,
            /// <summary>
            /// Links a scan to its product's RowId; duplicates are allowed, so one product can own
            /// several scan rows.
            /// </summary>
            [FieldEnum(FieldType.Long, FieldIndex.AllowDups)] ProdRowIdFK,
            [FieldEnum(FieldType.Integer, FieldIndex.NoDups)] StatusI,
            [FieldEnum(FieldType.Character, FieldIndex.NoDups)] Status_LTHD,
            [FieldEnum(FieldType.Character)] Title_LTHD,
            [FieldEnum(FieldType.Integer, FieldIndex.NoDups)] CategoryI,
            [FieldEnum(FieldType.Character, FieldIndex.NoDups)] Category_LTHD,
        }

        #endregion

        #region Enum Value Definitions

        /// <summary>
        /// Stored by value: NotRun 0, Canceled 1, ToRun 2, HasRun 3, Started 4, Enable 5, AlwaysRun
        /// 6. Reordering members would change what existing rows mean.
        /// </summary>
        public enum StatusType
        {
            NotRun,
            Canceled,
            ToRun,
            HasRun,
            Started,
            // a scan read from the product XML: offered, not yet run (set ToRun when chosen)
            Enable,
            // a BackupExec script that always runs: shown checked and locked
            AlwaysRun = 6,
        }

        #endregion

        #region Table Accessors

        public static Field RowId
        {
            get { return new Field(_tableName, Fields.RowId); }
        }

        public static Field ProdRowIdFK
        {
            get { return new Field(_tableName, Fields.ProdRowIdFK); }
        }

        public static Field StatusI
        {
            get { return new Field(_tableName, Fields.StatusI); }
        }

        public static Field Status_LTHD
        {
            get { return new Field(_tableName, Fields.Status_LTHD); }
        }

        public static Field Title_LTHD
        {
            get { return new Field(_tableName, Fields.Title_LTHD); }
        }

        public static Field CategoryI
        {
            get { return new Field(_tableName, Fields.CategoryI); }
        }

        public static Field Category_LTHD
        {
            get { return new Field(_tableName, Fields.Category_LTHD); }
        }

        #endregion
    }
}
