/*
 * Lists the two string columns of LogTypeTbl and exposes a Field for each, used by LogType's
 * attributes and by its Lookup filter.
 */
using System;

namespace Alvovio.Diag.Tables {
    /// <summary>
    /// Mapping of atomic log strings in LogEntryTbl to LogTypes
    /// </summary>
    public class LogTypeTbl : Framework.Table
    {
        private const string _tableName = "LogTypeTbl";
        public static new string ToString() { return _tableName; }

        public enum Fields
        {
            /// <summary>
            /// The only indexed column, flagged Secondary; LogType.Lookup filters on it.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.String, Framework.FieldIndex.Secondary)]
            Type_LTHD,

            [Framework.FieldEnum(Framework.FieldType.String)]
            FieldNames_LTH,
        }
        public  Fields Columns { get; private set; }

        /// <summary>
        /// Each property returns a new Field on every read.
        /// </summary>
        public static Framework.Field Type_LTHD { get { return new Framework.Field(_tableName, Fields.Type_LTHD); } }
        public static Framework.Field FieldNames_LTH { get { return new Framework.Field(_tableName, Fields.FieldNames_LTH); } }

    }
}
