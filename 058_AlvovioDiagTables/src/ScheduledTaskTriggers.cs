/*
 * Describes the columns of the scheduled-task trigger table for the framework's table layer. The
 * Fields enum lists each column with its storage type. One static Field property per column pairs
 * the table name with that enum member, so queries can name columns without literal strings. Rows
 * are read and written through the Field values it hands out.
 */
namespace Alvovio.Diag.Tables
{
    using System;
    using Alvovio.Diag.Framework;
    using SDT = Alvovio.Diag.Tables;

    public class ScheduledTaskTriggers : Table
    {
        /// <summary>
        /// The one place the table name is set; ToString and every Field below read it, so renaming
        /// the table means changing only this constant.
        /// </summary>
        private const string _tableName = "ScheduledTaskTriggers";
        /// <summary>
        /// Members take implicit integer values by position from zero, so inserting one mid-list
        /// renumbers every later member; each needs a FieldEnum attribute giving its column type,
        /// and none here carries an index.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.StringHuge)] TaskPath_LTH,
            [FieldEnum(FieldType.StringHuge)] TriggerId_LTH,
            [FieldEnum(FieldType.Int)] TriggerType_LTHD,
            [FieldEnum(FieldType.StringHuge)] ExecutionTimeLimit_LTH,
            [FieldEnum(FieldType.DateTime)] StartBoundary_LTH,
            [FieldEnum(FieldType.DateTime)] EndBoundary_LTH,
            [FieldEnum(FieldType.Boolean)] Enabled_LTH,
            [FieldEnum(FieldType.StringHuge)] RepetitionInterval_LTH,
            [FieldEnum(FieldType.StringHuge)] RepetitionDuration_LTH,
            [FieldEnum(FieldType.Boolean)] StopAtDurationEnd_LTH,
            [FieldEnum(FieldType.StringHuge)] Delay_LTH,
            [FieldEnum(FieldType.StringHuge)] UserId_LTH,
            [FieldEnum(FieldType.Int)] Interval_LTH,
            [FieldEnum(FieldType.Int)] WhichDays_LTH,
            [FieldEnum(FieldType.Int)] WhichWeeks_LTH,
            [FieldEnum(FieldType.Int)] WhichMonths_LTH,
            [FieldEnum(FieldType.Boolean)] RunOnLastOfMonth_LTH,
            [FieldEnum(FieldType.Int)] StateChange_LTH,
            [FieldEnum(FieldType.StringHuge)] Subscription_LTH,
            [FieldEnum(FieldType.StringHuge)] ValueQueries_LTH,
        };
        /// <summary>
        /// Static and marked new, so ScheduledTaskTriggers.ToString() gives the table name; code
        /// holding an instance as an object still reaches the inherited instance ToString.
        /// </summary>
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }
        /// <summary>
        /// Each getter builds a new Field on every access instead of caching one; the property name
        /// and its enum member are kept equal by hand.
        /// </summary>
        public static Field TaskPath_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.TaskPath_LTH); } }
        public static Field TriggerId_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.TriggerId_LTH); } }
        public static Field TriggerType_LTHD { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.TriggerType_LTHD); } }
        public static Field ExecutionTimeLimit_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.ExecutionTimeLimit_LTH); } }
        /// <summary>
        /// StartBoundary and EndBoundary are DateTime columns, while ExecutionTimeLimit,
        /// RepetitionInterval, RepetitionDuration and Delay are declared StringHuge and so are held
        /// as text, not as numbers.
        /// </summary>
        public static Field StartBoundary_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.StartBoundary_LTH); } }
        public static Field EndBoundary_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.EndBoundary_LTH); } }
        public static Field Enabled_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.Enabled_LTH); } }
        public static Field RepetitionInterval_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.RepetitionInterval_LTH); } }
        public static Field RepetitionDuration_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.RepetitionDuration_LTH); } }
        public static Field StopAtDurationEnd_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.StopAtDurationEnd_LTH); } }
        public static Field Delay_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.Delay_LTH); } }
        public static Field UserId_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.UserId_LTH); } }
        /// <summary>
        /// Interval and the WhichDays, WhichWeeks and WhichMonths columns are declared Int, so each
        /// holds a single integer per row.
        /// </summary>
        public static Field Interval_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.Interval_LTH); } }
        public static Field WhichDays_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.WhichDays_LTH); } }
        public static Field WhichWeeks_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.WhichWeeks_LTH); } }
        public static Field WhichMonths_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.WhichMonths_LTH); } }
        public static Field RunOnLastOfMonth_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.RunOnLastOfMonth_LTH); } }
        public static Field StateChange_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.StateChange_LTH); } }
        public static Field Subscription_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.Subscription_LTH); } }
        /// <summary>
        /// A column added to Fields needs a matching property in this same form to be reachable as
        /// a static Field.
        /// </summary>
        public static Field ValueQueries_LTH { get { return new Field(_tableName, SDT.ScheduledTaskTriggers.Fields.ValueQueries_LTH); } }
    }
}
