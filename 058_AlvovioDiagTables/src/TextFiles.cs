/*
 * Declares the TextFiles table layout, with five columns exposed as static Field accessors built
 * from the table name and a Fields member. Only the table definition is declared here, with no row
 * class.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region TextFilesTbl_RowLayout
    #region TextFilesTbl
    /// <summary>
    /// TextFiles unique table definition.
    /// </summary>
    public class TextFiles : Table
    {
        #region table
        /// <summary>
        /// Unlike the other tables here, this name has no Tbl suffix, and ToString returns it as it
        /// stands.
        /// </summary>
        private const string _tableName = "TextFiles";

        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        #endregion

        #region columns
        public static Field FileUID_LTH { get { return new Field(_tableName, Fields.FileUID_LTH); } }
        public static Field Product_LTH { get { return new Field(_tableName, Fields.Product_LTH); } }
        public static Field Description_LTH { get { return new Field(_tableName, Fields.Description_LTH); } }
        public static Field Misc_LTH { get { return new Field(_tableName, Fields.Misc_LTH); } }
        public static Field Groups_LTH { get { return new Field(_tableName, Fields.Groups_LTH); } }
        #endregion

        #region Fields
        public enum Fields
        {
            /// <summary>
            /// FileUID_LTH is a Long column despite its _LTH suffix; the other four columns are
            /// Binary.
            /// </summary>
            [FieldEnum(FieldType.Long)]
            FileUID_LTH,
            [FieldEnum(FieldType.Binary)]
            Product_LTH,
            [FieldEnum(FieldType.Binary)]
            Description_LTH,
            [FieldEnum(FieldType.Binary)]
            Misc_LTH,
            [FieldEnum(FieldType.Binary)]
            Groups_LTH
        }
        #endregion
    }
    #endregion

    #endregion
}
