/*
 * Describes a two-column table, Version_LTH and Count_LTH, through its name, a typed Fields enum
 * and one static Field property per column built from both.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;

    public class DLPAgentsInstalled : Table
    {
        private const string _tableName = "DLPAgentsInstalled";

        public DLPAgentsInstalled()
        {
        }

        /// <summary>
        /// Builds a new Field on every access.
        /// </summary>
        public static Field Count_LTH =>
            new Field(_tableName, DLPAgentsInstalled.Fields.Count_LTH);

        public DLPAgentsInstalled.Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.VersionType)]
            Version_LTH,
            [FieldEnum(FieldType.Integer)]
            Count_LTH
        }

        public static Field Version_LTH =>
            new Field(_tableName, DLPAgentsInstalled.Fields.Version_LTH);

        public static string ToString() =>
            _tableName;
    }
}
