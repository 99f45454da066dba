/*
 * Maps SdViewPathTbl rows, each linking a path string to a view row id and a profile row id. A row
 * is looked up by profile name and path, using SdViewProfile to resolve the name.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdViewPath : TableRow<SdViewPath, SdViewPathTbl>
    {
        [FieldProperty(typeof(SdViewPathTbl), SdViewPathTbl.Fields.Path)]
        public string Path { get; set; }

        [FieldProperty(typeof(SdViewPathTbl), SdViewPathTbl.Fields.ViewRowIdFK)]
        public long ViewRowId { get; set; }

        [FieldProperty(typeof(SdViewPathTbl), SdViewPathTbl.Fields.ProfileRowIdFK)]
        public long ProfileRowId { get; set; }

        public SdViewPath()
        { }

        /// <summary>
        /// Builds the link in memory; nothing is stored until the row is written.
        /// </summary>
        public SdViewPath(string path, long viewRowId, long profileRowId)
        {
            this.Path = path;
            this.ViewRowId = viewRowId;
            this.ProfileRowId = profileRowId;
        }
        
        /// <summary>
        /// Resolves the profile name to its RowId first. A null profile returns null without
        /// querying paths; otherwise the path and that profile id together select the row.
        /// </summary>
        public static SdViewPath Lookup(Db db, string profile_name, string path)
        {
            var profile = SdViewProfile.Lookup(db, profile_name);
            if (profile == null)
                return null;
            var where = new SqlWhere();
            where.And<string>(SdViewPathTbl.Path, SqlWhere.Operator.Equal, path);
            where.And<long>(SdViewPathTbl.ProfileRowIdFK, SqlWhere.Operator.Equal, profile.RowId);

            return Lookup(db, where);
        }
    }

    public class SdViewPathTbl : Table
    {
        private const string _tableName = "SdViewPathTbl";
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }

        public static Field Path { get { return new Field(_tableName, Fields.Path); } }
        public static Field ViewRowIdFK { get { return new Field(_tableName, Fields.ViewRowIdFK); } }
        public static Field ProfileRowIdFK { get { return new Field(_tableName, Fields.ProfileRowIdFK); } }

        /// <summary>
        /// Path carries a plain index and ProfileRowIdFK a Unique one; both foreign key columns are
        /// Int64, to match the long properties.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.String, FieldIndex.Index)] Path,
            [FieldEnum(FieldType.Int64)] ViewRowIdFK,
            [FieldEnum(FieldType.Int64, FieldIndex.Unique)] ProfileRowIdFK     
        }
    }

}
