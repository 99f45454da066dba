/*
 * Declares the five columns of SmrLpTestTbl. FileIdFK is indexed FieldIndex.Duplicate, against
 * NoDuplicate in SmrLpFileTbl, so LookupList can return several tests per file. Score_LTH is an
 * unsigned integer, and the test name, value and result are long-text-hash columns. The static
 * properties supply the Field objects that SmrLpTest uses in its where clause.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrLpTestTbl : Table
    {
        public enum Fields
        {
            [FieldEnum(FieldType.Int, FieldIndex.Duplicate)]
            FileIdFK,
            [FieldEnum(FieldType.UInt)]
            Score_LTH,
            [FieldEnum(FieldType.LongTextHash)]
            Test_LTHD,
            [FieldEnum(FieldType.LongTextHash)]
            Value_LTHD,
            [FieldEnum(FieldType.LongTextHash)]
            Result_LTHD
        }


        private const string _tableName = "SmrLpTestTbl";

        public new static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public static Field FileIdFK { get { return new Field(_tableName, Fields.FileIdFK); } }
        public static Field Score_LTH { get { return new Field(_tableName, Fields.Score_LTH); } }
        public static Field Test_LTHD { get { return new Field(_tableName, Fields.Test_LTHD); } }
        public static Field Value_LTHD { get { return new Field(_tableName, Fields.Value_LTHD); } }
        public static Field Result_LTHD { get { return new Field(_tableName, Fields.Result_LTHD); } }

    }
}
