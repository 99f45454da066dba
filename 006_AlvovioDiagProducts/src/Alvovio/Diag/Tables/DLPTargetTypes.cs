/*
 * Describes a five-column table for the Table framework by pairing the table name with members of
 * a Fields enum. FieldEnum tags on those members give each column an Integer or VersionType kind.
 * Each static property returns a new Field for one column.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;

    public class DLPTargetTypes : Table
    {
        private const string _tableName = "DLPTargetTypes";

        public DLPTargetTypes()
        {
        }

        public DLPTargetTypes.Fields Columns { get; private set; }

        public static Field LastModified_LTH =>
            new Field(_tableName, DLPTargetTypes.Fields.LastModified_LTH);

        public enum Fields
        {
            [FieldEnum(FieldType.VersionType)]
            LastModified_LTH,
            [FieldEnum(FieldType.Integer)]
            ScanAssignmentID_LTH,
            [FieldEnum(FieldType.Integer)]
            WalkID_LTH,
            [FieldEnum(FieldType.VersionType)]
            WalkStartDate_LTH,
            [FieldEnum(FieldType.Integer)]
            TargetType_LTH
        }

        public static string ToString() =>
            _tableName;

        /// <summary>
        /// The property is spelled ScanAssignementID_LTH while the enum member it wraps is
        /// ScanAssignmentID_LTH, and callers reach that column through this spelling.
        /// </summary>
        public static Field ScanAssignementID_LTH =>
            new Field(_tableName, DLPTargetTypes.Fields.ScanAssignmentID_LTH);

        public static Field WalkID_LTH =>
            new Field(_tableName, DLPTargetTypes.Fields.WalkID_LTH);

        public static Field WalkStartDate_LTH =>
            new Field(_tableName, DLPTargetTypes.Fields.WalkStartDate_LTH);

        public static Field TargetType_LTH =>
            new Field(_tableName, DLPTargetTypes.Fields.TargetType_LTH);
    }
}
