/*
 * Maps SdViewProfileTbl rows, each holding a RowId and an indexed name, and finds a profile by
 * name; SdViewPath.Lookup uses this to turn a profile name into the RowId it filters on.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdViewProfile : TableRow<SdViewProfile, SdViewProfileTbl>
    {
        [FieldProperty(typeof(SdViewProfileTbl), SdViewProfileTbl.Fields.RowId)]
        public long RowId { get; set; }

        [FieldProperty(typeof(SdViewProfileTbl), SdViewProfileTbl.Fields.Name)]
        public string Name { get; set; }

        public static SdViewProfile Lookup(Db db, string name)
        {
            // Filters on name equality alone; Name has only a non-unique index, so nothing in this
            // table keeps two profiles from sharing a name.
            return TableRow<SdViewProfile, SdViewProfileTbl>.Lookup(db, new SqlWhere().And<string>(SdViewProfileTbl.Name, SqlWhere.Operator.Equal, name));
        }
    }

    public class SdViewProfileTbl : Table
    {
        private const string _tableName = "SdViewProfileTbl";
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }

        public static Field RowId { get { return new Field(_tableName, Fields.RowId); } }
        public static Field Name { get { return new Field(_tableName, Fields.Name); } }

        public enum Fields
        {
            [FieldEnum(FieldType.RowId)] RowId,
            [FieldEnum(FieldType.String, FieldIndex.Index)] Name
        }
    }

}
