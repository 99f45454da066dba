/*
 * Describes the columns of the scheduled-task table for the framework's table layer. The Fields
 * enum declares each column with its storage type and, for the path, a lookup index. A static
 * Field property per column pairs the table name with its enum member, so queries and updates can
 * refer to columns by property instead of by string. The row data itself lives wherever these
 * Field values are used.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using Alvovio.Diag.Framework;
    using SDT = Alvovio.Diag.Tables;

    public class ScheduledTasks : Table
    {
        /// <summary>
        /// Table name used by ToString and by every Field built below.
        /// </summary>
        private const string _tableName = "ScheduledTasks";
        public enum Fields
        {
            /// <summary>
            /// Path_LTH is the only column in this table marked FieldIndex.Lookup; like the other
            /// text columns it is declared StringHuge.
            /// </summary>
            [FieldEnum(FieldType.StringHuge, FieldIndex.Lookup)] Path_LTH,
            [FieldEnum(FieldType.StringHuge)] ParentFolder_LTH,
            [FieldEnum(FieldType.Int)] Compatibility_LTHD,
            [FieldEnum(FieldType.StringHuge)] Description_LTH,
            [FieldEnum(FieldType.StringHuge)] Author_LTH,
            [FieldEnum(FieldType.StringHuge)] Version_LTH,
            /// <summary>
            /// CreationDate, LastRunTime and NextRunTime are this table's only DateTime columns;
            /// every other column here is StringHuge or Int, and none is Boolean.
            /// </summary>
            [FieldEnum(FieldType.DateTime)] CreationDate_LTH,
            [FieldEnum(FieldType.StringHuge)] Documentation_LTH,
            [FieldEnum(FieldType.StringHuge)] URI_LTH,
            [FieldEnum(FieldType.StringHuge)] Source_LTH,
            [FieldEnum(FieldType.DateTime)] LastRunTime_LTH,
            [FieldEnum(FieldType.DateTime)] NextRunTime_LTH,
            /// <summary>
            /// LastTaskResult, NumberOfMissedRuns, Flags and RestartCount are plain Int columns;
            /// each _LTHD column here (Compatibility, Status, MultipleInstancePolicy, Priority,
            /// LogonType, RunLevel, TokenSidType) is also Int and differs only by its suffix.
            /// </summary>
            [FieldEnum(FieldType.Int)] LastTaskResult_LTH,
            [FieldEnum(FieldType.Int)] NumberOfMissedRuns_LTH,
            [FieldEnum(FieldType.Int)] Status_LTHD,
            [FieldEnum(FieldType.Int)] Flags_LTH,
            [FieldEnum(FieldType.Int)] MultipleInstancePolicy_LTHD,
            [FieldEnum(FieldType.Int)] Priority_LTHD,
            /// <summary>
            /// RestartInterval, ExecutionTimeLimit, DeleteExpiredTaskAfter, IdleDuration and
            /// IdleDeadline are declared StringHuge, so these durations are stored as text, not as
            /// numbers.
            /// </summary>
            [FieldEnum(FieldType.StringHuge)] RestartInterval_LTH,
            [FieldEnum(FieldType.Int)] RestartCount_LTH,
            [FieldEnum(FieldType.StringHuge)] ExecutionTimeLimit_LTH,
            [FieldEnum(FieldType.StringHuge)] DeleteExpiredTaskAfter_LTH,
            [FieldEnum(FieldType.StringHuge)] IdleDuration_LTH,
            [FieldEnum(FieldType.StringHuge)] IdleDeadline_LTH,
            [FieldEnum(FieldType.Int)] LogonType_LTHD,
            [FieldEnum(FieldType.Int)] RunLevel_LTHD,
            [FieldEnum(FieldType.Int)] TokenSidType_LTHD,
            /// <summary>
            /// The principal, user, group and privilege columns are all text; a list of privileges
            /// is held in the single RequiredPrivileges_LTH string.
            /// </summary>
            [FieldEnum(FieldType.StringHuge)] PrincipalId_LTH,
            [FieldEnum(FieldType.StringHuge)] PrincipalName_LTH,
            [FieldEnum(FieldType.StringHuge)] UserId_LTH,
            [FieldEnum(FieldType.StringHuge)] GroupId_LTH,
            /// <summary>
            /// The trailing comma is legal; the members run from zero for Path_LTH upward by
            /// position, so reordering them changes their numbers.
            /// </summary>
            [FieldEnum(FieldType.StringHuge)] RequiredPrivileges_LTH,
        };
        /// <summary>
        /// Static and marked new, so ScheduledTasks.ToString() gives the table name; code holding
        /// an instance as an object still reaches the inherited instance ToString.
        /// </summary>
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }
        /// <summary>
        /// Each getter builds a new Field on every access, naming the enum member of the same name;
        /// nothing is cached between calls.
        /// </summary>
        public static Field Path_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Path_LTH); } }
        public static Field ParentFolder_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.ParentFolder_LTH); } }
        public static Field Compatibility_LTHD { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Compatibility_LTHD); } }
        public static Field Description_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Description_LTH); } }
        public static Field Author_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Author_LTH); } }
        public static Field Version_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Version_LTH); } }
        public static Field CreationDate_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.CreationDate_LTH); } }
        public static Field Documentation_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Documentation_LTH); } }
        public static Field URI_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.URI_LTH); } }
        public static Field Source_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Source_LTH); } }
        public static Field LastRunTime_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.LastRunTime_LTH); } }
        public static Field NextRunTime_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.NextRunTime_LTH); } }
        public static Field LastTaskResult_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.LastTaskResult_LTH); } }
        public static Field NumberOfMissedRuns_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.NumberOfMissedRuns_LTH); } }
        /// <summary>
        /// Status_LTHD here and Status in other tables are told apart by the table name each Field
        /// carries.
        /// </summary>
        public static Field Status_LTHD { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Status_LTHD); } }
        public static Field Flags_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Flags_LTH); } }
        public static Field MultipleInstancePolicy_LTHD { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.MultipleInstancePolicy_LTHD); } }
        public static Field Priority_LTHD { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.Priority_LTHD); } }
        public static Field RestartInterval_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.RestartInterval_LTH); } }
        public static Field RestartCount_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.RestartCount_LTH); } }
        /// <summary>
        /// ExecutionTimeLimit_LTH and UserId_LTH share their names with columns of
        /// ScheduledTaskTriggers; because each Field carries its own table name, the two stay
        /// distinct columns.
        /// </summary>
        public static Field ExecutionTimeLimit_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.ExecutionTimeLimit_LTH); } }
        public static Field DeleteExpiredTaskAfter_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.DeleteExpiredTaskAfter_LTH); } }
        public static Field IdleDuration_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.IdleDuration_LTH); } }
        public static Field IdleDeadline_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.IdleDeadline_LTH); } }
        public static Field LogonType_LTHD { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.LogonType_LTHD); } }
        public static Field RunLevel_LTHD { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.RunLevel_LTHD); } }
        public static Field TokenSidType_LTHD { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.TokenSidType_LTHD); } }
        public static Field PrincipalId_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.PrincipalId_LTH); } }
        public static Field PrincipalName_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.PrincipalName_LTH); } }
        public static Field UserId_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.UserId_LTH); } }
        public static Field GroupId_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.GroupId_LTH); } }
        /// <summary>
        /// A column added to Fields needs a matching property in this same form to be reachable as
        /// a static Field.
        /// </summary>
        public static Field RequiredPrivileges_LTH { get { return new Field(_tableName, SDT.ScheduledTasks.Fields.RequiredPrivileges_LTH); } }
    }
}
