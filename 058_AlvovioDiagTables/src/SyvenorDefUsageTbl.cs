/*
 * Declares SyvenorDefUsageTbl's three columns and their static Field accessors. DefTypeIFK is an
 * Integer column with a Unique index, Product_LTH is Binary, and DirUidFK is Long.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region SyvenorDefUsageTbl_RowLayout
    public class SyvenorDefUsageTbl : Table
    {
        #region table
        private const string _tableName = "SyvenorDefUsageTbl";

        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        #endregion

        #region columns
        /// <summary>
        /// Each getter builds a new Field from the table name on every call.
        /// </summary>
        public static Field DefTypeIFK { get { return new Field(_tableName, Fields.DefTypeIFK); } }
        public static Field Product_LTH { get { return new Field(_tableName, Fields.Product_LTH); } }
        public static Field DirUidFK { get { return new Field(_tableName, Fields.DirUidFK); } }
        #endregion

        #region Fields
        public enum Fields
        {
            [FieldEnum(FieldType.Integer, FieldIndex.Unique)]
            DefTypeIFK,
            [FieldEnum(FieldType.Binary)]
            Product_LTH,
            [FieldEnum(FieldType.Long)]
            DirUidFK
        }
        #endregion
    }
    #endregion
}
