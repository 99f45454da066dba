/*
 * Describes a six-column table for the Table framework. It holds the table name and a Fields enum
 * that tags each column as Integer or VersionType through FieldEnum. A static property for each
 * column wraps the name and the enum member in a fresh Field.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;

    public class DLPServerListTbl : Table
    {
        private const string _tableName = "DLPServerListTbl";

        public DLPServerListTbl()
        {
        }

        public static Field Channel_LTH =>
            new Field(_tableName, DLPServerListTbl.Fields.Channel_LTH);

        public DLPServerListTbl.Fields Columns { get; private set; }

        public static Field ID_LTH =>
            new Field(_tableName, DLPServerListTbl.Fields.ID_LTH);

        /// <summary>
        /// ID_LTH and Port_LTH are the only Integer columns, and members take implicit values 0 to
        /// 5 in declaration order.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Integer)]
            ID_LTH,
            [FieldEnum(FieldType.VersionType)]
            Name_LTH,
            [FieldEnum(FieldType.VersionType)]
            Host_LTH,
            [FieldEnum(FieldType.Integer)]
            Port_LTH,
            [FieldEnum(FieldType.VersionType)]
            Version_LTH,
            [FieldEnum(FieldType.VersionType)]
            Channel_LTH
        }

        public static Field Host_LTH =>
            new Field(_tableName, DLPServerListTbl.Fields.Host_LTH);

        public static Field Name_LTH =>
            new Field(_tableName, DLPServerListTbl.Fields.Name_LTH);

        public static Field Port_LTH =>
            new Field(_tableName, DLPServerListTbl.Fields.Port_LTH);

        /// <summary>
        /// Static, so it is reached through the type name and returns the constant table name.
        /// </summary>
        public static string ToString() =>
            _tableName;

        public static Field Version_LTH =>
            new Field(_tableName, DLPServerListTbl.Fields.Version_LTH);
    }
}
