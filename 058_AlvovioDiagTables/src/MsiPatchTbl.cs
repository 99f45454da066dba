/*
 * Holds the patch table's name, its column list and one Field getter per column, built the same
 * way as the other table classes here.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class MsiPatchTbl : Table
    {
        private const string _tableName = "MsiPatchTbl";

        /// <summary>
        /// Static, so callers get the table name from the type itself without needing an instance.
        /// </summary>
        public static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            /// <summary>
            /// The two GUID columns carry FieldIndex.Index, while PatchName_LTH and Installed_LTH
            /// carry none. Implicit numbering gives the members the values 0 through 3.
            /// </summary>
            [FieldEnum(FieldType.String, FieldIndex.Index)] ProductGuid_LTH,
            [FieldEnum(FieldType.String, FieldIndex.Index)] PatchGuid_LTH,
            [FieldEnum(FieldType.String)] PatchName_LTH,
            [FieldEnum(FieldType.String)] Installed_LTH,
        }

        public static Field ProductGuid_LTH { get { return new Field(_tableName, Fields.ProductGuid_LTH); } }

        public static Field PatchGuid_LTH { get { return new Field(_tableName, Fields.PatchGuid_LTH); } }

        public static Field PatchName_LTH { get { return new Field(_tableName, Fields.PatchName_LTH); } }

        public static Field Installed_LTH { get { return new Field(_tableName, Fields.Installed_LTH); } }
    }
}
