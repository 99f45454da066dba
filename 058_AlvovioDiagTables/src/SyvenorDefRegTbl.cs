/*
 * Declares the SyvenorDefRegTbl layout. It has four columns, each reachable as a static Field
 * built from the table name. DefTypeIFK is the only one with a Unique index.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SyvenorDefRegTbl : Table
    {
        #region table
        private const string _tableName = "SyvenorDefRegTbl";

        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        #endregion

        #region columns
        /// <summary>
        /// Each getter builds a new Field on every call.
        /// </summary>
        public static Field DefTypeIFK { get { return new Field(_tableName, Fields.DefTypeIFK); } }
        public static Field Product_LTH { get { return new Field(_tableName, Fields.Product_LTH); } }
        public static Field DirUidFK { get { return new Field(_tableName, Fields.DirUidFK); } }
        public static Field RegValueIdFK { get { return new Field(_tableName, Fields.RegValueIdFK); } }
        #endregion

        /// <summary>
        /// Available columns in the SyvenorDefRegTbl.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// This DefTypeIFK is Integer, while SyvenorDefTbl declares its DefTypeIFK as Binary.
            /// </summary>
            [FieldEnum(FieldType.Integer, FieldIndex.Unique)]
            DefTypeIFK,
            [FieldEnum(FieldType.Binary)]
            Product_LTH, // the LTH string of the product that these defs apply to
            [FieldEnum(FieldType.Long)]
            DirUidFK,
            [FieldEnum(FieldType.Long)]
            RegValueIdFK
        }
    }
}
