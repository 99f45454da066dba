/*
 * Declares a two-column table that pairs a long file UID, held in the primary index, with a string
 * path, and exposes each column as a Field built from the table name on every access.
 */
using System;

namespace Alvovio.Diag.Tables
{
    public class FsFile7zMap : Framework.Table
    {
        const string _tableName = "FsFile7zMap";
        /// <summary>
        /// FsFile7zMap.ToString() returns the table name that every Field here carries.
        /// </summary>
        public static new string ToString() { return _tableName; }

        public Fields Columns { get; private set; } // Intellisense support

        public static Framework.Field FileUID_LTH { get { return new Framework.Field(_tableName, Fields.FileUID_LTH); } }
        public static Framework.Field PathIn7z_LTH { get { return new Framework.Field(_tableName, Fields.PathIn7z_LTH); } }

        public enum Fields
        {
            [Framework.FieldEnum(Framework.FieldType.Long, Framework.FieldIndex.Primary)]
            FileUID_LTH,
            [Framework.FieldEnum(Framework.FieldType.String)]
            PathIn7z_LTH,                     // Path present in the 7zip
        };
    }
}
