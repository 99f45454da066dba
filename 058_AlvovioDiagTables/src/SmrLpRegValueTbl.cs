/*
 * Declares SmrLpRegValueTbl with one integer column, RegValueIdFK, indexed NoDuplicate. Unlike the
 * other table classes, it has no static Field properties.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SmrLpRegValueTbl : Table
    {
        public enum Fields
        {
            [FieldEnum(FieldType.Int, FieldIndex.NoDuplicate)]
            RegValueIdFK,
        }


        private const string _tableName = "SmrLpRegValueTbl";

        public new static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }


    }
}
