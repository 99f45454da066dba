/*
 * Defines the LogEntryTbl columns and their storage types, plus static Field accessors that
 * LogEntry's attributes and its LookupList filter use to name them.
 */
using System;

namespace Alvovio.Diag.Tables {
    /// <summary>
    /// Information on various events that occur on the system.
    /// </summary>
    public class LogEntryTbl : Framework.Table
    {
        private const string _tableName = "LogEntryTbl";
        public static new string ToString() { return _tableName; }


        public enum Fields
        {
            /// <summary>
            /// Timestamp_LTH and LogType_LTHD are the two columns flagged FieldIndex.Primary; the
            /// other three carry no index argument.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.DateTime, Framework.FieldIndex.Primary)]
            Timestamp_LTH,

            [Framework.FieldEnum(Framework.FieldType.String, Framework.FieldIndex.Primary)]
            LogType_LTHD,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Severity_LTHD,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Description_LTH,

            /// <summary>
            /// Holds the CSV text that LogEntry's constructor builds from its field values, so one
            /// column carries a variable number of values.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.String)]
            Fields_LTH,
        }
        public  Fields Columns { get; private set; }

        /// <summary>
        /// Each accessor has the same name as its enum member and returns a new Field on every
        /// read.
        /// </summary>
        public static Framework.Field Timestamp_LTH { get { return new Framework.Field(_tableName, Fields.Timestamp_LTH); } }
        public static Framework.Field LogType_LTHD { get { return new Framework.Field(_tableName, Fields.LogType_LTHD); } }
        public static Framework.Field Severity_LTHD { get { return new Framework.Field(_tableName, Fields.Severity_LTHD); } }
        public static Framework.Field Description_LTH { get { return new Framework.Field(_tableName, Fields.Description_LTH); } }
        public static Framework.Field Fields_LTH { get { return new Framework.Field(_tableName, Fields.Fields_LTH); } }
    }
}
