/*
 * Declares the three columns of SmrLpServiceTbl. LpFileIdFK is a plain integer with no index kind
 * given, and the service key name and image path are long-text-hash columns. As in the other table
 * classes, each static Field property builds a new Field from the table name and its column.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrLpServiceTbl : Table
    {
        public enum Fields
        {
            [FieldEnum(FieldType.Int)]
            LpFileIdFK,
            [FieldEnum(FieldType.LongTextHash)]
            KeyName_LTH,                        // Service KeyName
            [FieldEnum(FieldType.LongTextHash)]
            ImagePath_LTH                       // Service ImagePath

        }

        private const string _tableName = "SmrLpServiceTbl";

        public new static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public static Field LpFileIdFK { get { return new Field(_tableName, Fields.LpFileIdFK); } }
        public static Field KeyName_LTH { get { return new Field(_tableName, Fields.KeyName_LTH); } }
        public static Field ImagePath_LTH { get { return new Field(_tableName, Fields.ImagePath_LTH); } }
    }
}
