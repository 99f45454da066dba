/*
 * Declares the column layout of the SmrFileTbl table. The Fields enum lists each column in order,
 * and its FieldEnum attribute gives the storage type and, for FileIdFK, the index kind. The static
 * properties each build a fresh Field that pairs this table's name with one column. SmrLpFile uses
 * Field objects like these for its where clauses, order-by and update lists on its own table.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class SmrFileTbl : Table
	{
		/// <summary>
		/// Several members come in pairs: an unsigned-integer column and a long-text-hash column,
		/// such as SmrTypeI with SmrType and StatusI with Status_LTHD. SmrLpFile maps this same
		/// shape onto one property through a two-field FieldProperty.
		/// </summary>
		public enum Fields
        {
            [FieldEnum(FieldType.LongInt)]
            RowId,
            /// <summary>
            /// FileIdFK is indexed FieldIndex.Duplicate here, against NoDuplicate on the FileIdFK
            /// of SmrLpFileTbl.
            /// </summary>
            [FieldEnum(FieldType.Int, FieldIndex.Duplicate)]
            FileIdFK,
            [FieldEnum(FieldType.UInt)]
            SmrTypeI,
            [FieldEnum(FieldType.LongTextHash)]
            SmrType,
            [FieldEnum(FieldType.LongTextHash)]
            Name,
            [FieldEnum(FieldType.UInt)]
            StatusI,
            [FieldEnum(FieldType.LongTextHash)]
            Status_LTHD,
            [FieldEnum(FieldType.LongTextHash)]
            SmrTarget,
            [FieldEnum(FieldType.LongTextHash)]
            SmrDisposition,
            [FieldEnum(FieldType.LongTextHash)]
            SmrReason,
            [FieldEnum(FieldType.LongTextHash)]
            SmrRecommendedAction,
            [FieldEnum(FieldType.LongTextHash)]
            SmrMD5,
            [FieldEnum(FieldType.LongTextHash)]
            SmrSHA256,
            [FieldEnum(FieldType.LongTextHash)]
            FileCompany,
            [FieldEnum(FieldType.LongTextHash)]
            FileProduct,
            [FieldEnum(FieldType.LongTextHash)]
            FileVersion,
            [FieldEnum(FieldType.LongTextHash)]
            VIDs
        }

        /// <summary>
        /// ToString and every Field property read this constant, so the table name is set in one
        /// place.
        /// </summary>
        private const string _tableName = "SmrFileTbl";

		/// <summary>
		/// Static and hiding object.ToString, so SmrFileTbl.ToString() yields the table name
		/// without an instance, the way SmrLpFileTbl.ToString() is passed to Sql in SmrLpFile.
		/// </summary>
		public new static string ToString() { return _tableName; }

		public Fields Columns { get; private set; }

	    public static Field RowId { get { return new Field(_tableName, EPClientManagerTbl.Fields.RowId); } }
        /// <summary>
        /// Each property from here down builds a new Field from the table name and one column
        /// member, so callers get a fresh object on every access rather than a shared one.
        /// </summary>
        public static Field FileIdFK { get { return new Field(_tableName, Fields.FileIdFK); } }
        public static Field SmrTypeI { get { return new Field(_tableName, Fields.SmrTypeI); } }
        public static Field SmrType { get { return new Field(_tableName, Fields.SmrType); } }
        public static Field Name { get { return new Field(_tableName, Fields.Name); } }
        public static Field StatusI { get { return new Field(_tableName, Fields.StatusI); } }
        public static Field Status_LTHD { get { return new Field(_tableName, Fields.Status_LTHD); } }
        public static Field SmrTarget { get { return new Field(_tableName, Fields.SmrTarget); } }
        public static Field SmrDisposition { get { return new Field(_tableName, Fields.SmrDisposition); } }
        public static Field SmrReason { get { return new Field(_tableName, Fields.SmrReason); } }
        public static Field SmrRecommendedAction { get { return new Field(_tableName, Fields.SmrRecommendedAction); } }
        public static Field SmrMD5 { get { return new Field(_tableName, Fields.SmrMD5); } }
        public static Field SmrSHA256 { get { return new Field(_tableName, Fields.SmrSHA256); } }
        public static Field FileCompany { get { return new Field(_tableName, Fields.FileCompany); } }
        public static Field FileProduct { get { return new Field(_tableName, Fields.FileProduct); } }
        public static Field FileVersion { get { return new Field(_tableName, Fields.FileVersion); } }
        public static Field VIDs { get { return new Field(_tableName, Fields.VIDs); } }
    }
}
