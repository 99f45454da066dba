/*
 * Describes the LiveupdateLogTbl table for query building: a fixed table name, an enum of its
 * seven columns whose FieldEnum attribute marks each as String or Number, and static accessors
 * that pair that name with a column as a Field.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class LiveupdateLogTbl : Table
    {
        private const string _tableName = "LiveupdateLogTbl";
        /// <summary>
        /// Static, returning only the name constant, so callers such as the Sql constructor get the
        /// table name without an instance.
        /// </summary>
        public static string ToString() { return _tableName; }
        public enum Fields
        {
            /// <summary>
            /// Start and end times are typed String here, while the error code and the three update
            /// counts are Number.
            /// </summary>
            [FieldEnum(FieldType.String)]
            StartTime_LTH,
            [FieldEnum(FieldType.String)]
            EndTime_LTH,
            [FieldEnum(FieldType.Number)]
            ErrorCode_LTH,
            [FieldEnum(FieldType.String)]
            ErrorDetails_LTH,
            [FieldEnum(FieldType.Number)]
            AvailableUpdates_LTH,
            [FieldEnum(FieldType.Number)]
            SuccessfulUpdates_LTH,
            [FieldEnum(FieldType.Number)]
            FailesUpdates_LTH
        }
        public Fields Columns { get; private set; }
        /// <summary>
        /// Each get builds a fresh Field from the table name and the enum member; nothing is cached
        /// between calls.
        /// </summary>
        public static Field StartTime_LTH { get { return new Field(_tableName, Fields.StartTime_LTH); } }
        public static Field EndTime_LTH { get { return new Field(_tableName, Fields.EndTime_LTH); } }
        public static Field ErrorCode_LTH { get { return new Field(_tableName, Fields.ErrorCode_LTH); } }
        public static Field ErrorDetails_LTH { get { return new Field(_tableName, Fields.ErrorDetails_LTH); } }
        public static Field AvailableUpdates_LTH { get { return new Field(_tableName, Fields.AvailableUpdates_LTH); } }
        public static Field SuccessfulUpdates_LTH { get { return new Field(_tableName, Fields.SuccessfulUpdates_LTH); } }
        public static Field FailesUpdates_LTH { get { return new Field(_tableName, Fields.FailesUpdates_LTH); } }

    }
}
