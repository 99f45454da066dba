/*
 * Describes the table behind SdSecurityAdvisory. The Fields enum lists eight columns in order with
 * their types. Unlike SdRptTbl, no column here has a FieldIndex, including Product, which Lookup
 * filters on. Each static Field property builds a column reference for queries.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using Alvovio.Diag.Framework;

    /// <summary>
    /// SqlTable: SdSecurityAdvisoryTbl
    /// </summary>
    public class SdSecurityAdvisoryTbl : Table
    {
        /// <summary>
        /// Shared by ToString and every Field property below.
        /// </summary>
        private const string _tableName = "SdSecurityAdvisoryTbl";

        // Returns the name of this table
        public new static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// RowId is 0 and the others follow in declaration order. AdvisoryGuid is the only Int32
        /// column, matching the int property on the row class.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.RowId)]
            RowId = 0,
            [FieldEnum(FieldType.String)]
            Product,
            [FieldEnum(FieldType.String)]
            SinceVersion,
            [FieldEnum(FieldType.String)]
            UntilVersion,
            [FieldEnum(FieldType.String)]
            AdvisoryId,
            [FieldEnum(FieldType.Int32)]
            AdvisoryGuid,
            [FieldEnum(FieldType.String)]
            AdvisoryUrl,
            [FieldEnum(FieldType.String)]
            PatchedVersion,
        }

        public SdSecurityAdvisoryTbl.Fields Columns { get; private set; }

        #region *Field inlines
        /// <summary>
        /// Each getter makes a new Field naming this table and column on every read.
        /// </summary>
        public static Field RowId
        {
            get { return new Field(_tableName, Fields.RowId); }
        }

        public static Field Product
        {
            get { return new Field(_tableName, Fields.Product); }
        }

        public static Field SinceVersion
        {
            get { return new Field(_tableName, Fields.SinceVersion); }
        }

        public static Field UntilVersion
        {
            get { return new Field(_tableName, Fields.UntilVersion); }
        }

        public static Field AdvisoryId
        {
            get { return new Field(_tableName, Fields.AdvisoryId); }
        }

        public static Field AdvisoryGuid
        {
            get { return new Field(_tableName, Fields.AdvisoryGuid); }
        }

        public static Field AdvisoryUrl
        {
            get { return new Field(_tableName, Fields.AdvisoryUrl); }
        }

        public static Field PatchedVersion
        {
            get { return new Field(_tableName, Fields.PatchedVersion); }
        }

        #endregion
    }
}
