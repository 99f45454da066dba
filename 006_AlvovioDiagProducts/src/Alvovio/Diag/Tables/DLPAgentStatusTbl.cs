/*
 * Describes one table of diagnostic data for the Table framework. It has a fixed table name and a
 * Fields enum whose members carry a FieldEnum column-type tag. Each member gets a static Field
 * property that pairs the name with it. Callers name a column through these properties rather than
 * building Field objects themselves.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;

    public class DLPAgentStatusTbl : Table
    {
        /// <summary>
        /// Shared by every Field property and by ToString, so changing it changes the table each
        /// column points to.
        /// </summary>
        private const string _tableName = "DLPAgentStatusTbl";

        public DLPAgentStatusTbl()
        {
        }

        /// <summary>
        /// Each access builds a new Field instead of returning a cached one.
        /// </summary>
        public static Field Time_LTH =>
            new Field(_tableName, DLPAgentStatusTbl.Fields.Time_LTH);

        public static Field EventID_LTH =>
            new Field(_tableName, DLPAgentStatusTbl.Fields.EventID_LTH);

        public static Field Severity_LTH =>
            new Field(_tableName, DLPAgentStatusTbl.Fields.Severity_LTH);

        public static Field Module_LTH =>
            new Field(_tableName, DLPAgentStatusTbl.Fields.Module_LTH);

        public static Field Category_LTH =>
            new Field(_tableName, DLPAgentStatusTbl.Fields.Category_LTH);

        public DLPAgentStatusTbl.Fields Columns { get; private set; }

        /// <summary>
        /// Members take implicit values in declaration order, from Time_LTH as 0 to Description_LTH
        /// as 6; EventID_LTH is the only Integer column.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.VersionType)]
            Time_LTH,
            [FieldEnum(FieldType.Integer)]
            EventID_LTH,
            [FieldEnum(FieldType.VersionType)]
            Severity_LTH,
            [FieldEnum(FieldType.VersionType)]
            Module_LTH,
            [FieldEnum(FieldType.VersionType)]
            Category_LTH,
            [FieldEnum(FieldType.VersionType)]
            Subcategory_LTH,
            [FieldEnum(FieldType.VersionType)]
            Description_LTH
        }

        public static Field Subcategory_LTH =>
            new Field(_tableName, DLPAgentStatusTbl.Fields.Subcategory_LTH);

        public static Field Description_LTH =>
            new Field(_tableName, DLPAgentStatusTbl.Fields.Description_LTH);

        public static string ToString() =>
            _tableName;
    }
}
