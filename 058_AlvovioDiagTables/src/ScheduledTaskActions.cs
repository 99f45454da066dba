/*
 * Declares the ScheduledTaskActions table: its Fields enum lists each column with a storage type
 * through FieldEnum, and one static Field property per member pairs the table name with that
 * member so other code can name a column. No row class is declared here and no column carries a
 * unique index.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    #region ScheduledTaskActions Table
    /// <summary>
    /// No member of Fields names a FieldIndex, so this declaration asks for no index at all.
    /// </summary>
    public class ScheduledTaskActions : Table
    {
        private const string _tableName = "ScheduledTaskActions";

        /// <summary>
        /// Returns the same table name the Field getters use.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        public enum Fields
        {
            [FieldEnum(FieldType.Text)]
            TaskPath_LTH,
            [FieldEnum(FieldType.Text)]
            ActionId_LTH,
            /// <summary>
            /// ActionTypeI is Integer4 and ActionType_LTHD is Text, so the action type can be held
            /// both as a number and as text.
            /// </summary>
            [FieldEnum(FieldType.Integer4)]
            ActionTypeI,
            [FieldEnum(FieldType.Text)]
            ActionType_LTHD,
            [FieldEnum(FieldType.Text)]
            Target_LTH,
            [FieldEnum(FieldType.Text)]
            Arguments_LTH,
            [FieldEnum(FieldType.Text)]
            WorkingDirectory_LTH,
            [FieldEnum(FieldType.Text)]
            Title_LTH,
            [FieldEnum(FieldType.Text)]
            Message_LTH,
            [FieldEnum(FieldType.Text)]
            Server_LTH,
            [FieldEnum(FieldType.Text)]
            Cc_LTH,
            [FieldEnum(FieldType.Text)]
            Bcc_LTH,
            [FieldEnum(FieldType.Text)]
            ReplyTo_LTH,
            [FieldEnum(FieldType.Text)]
            From_LTH,
            [FieldEnum(FieldType.Text)]
            MimeHeaders_LTH,
            /// <summary>
            /// ExecFileUID_LTH is the table's only Integer8 column and is last, so it keeps its
            /// enum value when members are appended.
            /// </summary>
            [FieldEnum(FieldType.Integer8)]
            ExecFileUID_LTH,
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Each getter returns a new Field on every call; each property name matches its Fields
        /// member.
        /// </summary>
        public static Field TaskPath_LTH { get { return new Field(_tableName, Fields.TaskPath_LTH); } }
        public static Field ActionId_LTH { get { return new Field(_tableName, Fields.ActionId_LTH); } }
        public static Field ActionTypeI { get { return new Field(_tableName, Fields.ActionTypeI); } }
        public static Field ActionType_LTHD { get { return new Field(_tableName, Fields.ActionType_LTHD); } }
        public static Field Target_LTH { get { return new Field(_tableName, Fields.Target_LTH); } }
        public static Field Arguments_LTH { get { return new Field(_tableName, Fields.Arguments_LTH); } }
        public static Field WorkingDirectory_LTH { get { return new Field(_tableName, Fields.WorkingDirectory_LTH); } }
        public static Field Title_LTH { get { return new Field(_tableName, Fields.Title_LTH); } }
        public static Field Message_LTH { get { return new Field(_tableName, Fields.Message_LTH); } }
        public static Field Server_LTH { get { return new Field(_tableName, Fields.Server_LTH); } }
        public static Field Cc_LTH { get { return new Field(_tableName, Fields.Cc_LTH); } }
        public static Field Bcc_LTH { get { return new Field(_tableName, Fields.Bcc_LTH); } }
        public static Field ReplyTo_LTH { get { return new Field(_tableName, Fields.ReplyTo_LTH); } }
        public static Field From_LTH { get { return new Field(_tableName, Fields.From_LTH); } }
        public static Field MimeHeaders_LTH { get { return new Field(_tableName, Fields.MimeHeaders_LTH); } }
        public static Field ExecFileUID_LTH { get { return new Field(_tableName, Fields.ExecFileUID_LTH); } }
    }
    #endregion
}
