/*
 * Declares the installed products table: a name constant, ten column definitions and a static
 * Field getter for each. All ten columns are strings. Rows are addressed through the Field
 * getters, which pair the table name with the chosen enum member.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class MsiProductTbl : Table
    {
        private const string _tableName = "MsiProductTbl";

        public static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            /// <summary>
            /// Guid_LTH is the only column marked FieldIndex.Index. Its explicit zero matches the
            /// implicit default, and the remaining members count up from it, so Publisher_LTH is 8
            /// and UninstallString_LTH is 9.
            /// </summary>
            [FieldEnum(FieldType.String, FieldIndex.Index)] Guid_LTH = 0,
            [FieldEnum(FieldType.String)] ProductName_LTH,
            [FieldEnum(FieldType.String)] DisplayVersion_LTH,
            [FieldEnum(FieldType.String)] InstallDate_LTH,
            [FieldEnum(FieldType.String)] InstallLocation_LTH,
            [FieldEnum(FieldType.String)] InstallSource_LTH,
            [FieldEnum(FieldType.String)] LocalPackage_LTH,
            [FieldEnum(FieldType.String)] ModifyPath_LTH,
            [FieldEnum(FieldType.String)] Publisher_LTH,
            [FieldEnum(FieldType.String)] UninstallString_LTH,
        }

        /// <summary>
        /// Each getter builds a new Field on every access rather than caching one; for example,
        /// Guid_LTH returns Field("MsiProductTbl", Fields.Guid_LTH).
        /// </summary>
        public static Field Guid_LTH { get { return new Field(_tableName, Fields.Guid_LTH); } }

        public static Field ProductName_LTH { get { return new Field(_tableName, Fields.ProductName_LTH); } }

        public static Field DisplayVersion_LTH { get { return new Field(_tableName, Fields.DisplayVersion_LTH); } }

        public static Field InstallDate_LTH { get { return new Field(_tableName, Fields.InstallDate_LTH); } }

        public static Field InstallLocation_LTH { get { return new Field(_tableName, Fields.InstallLocation_LTH); } }

        public static Field InstallSource_LTH { get { return new Field(_tableName, Fields.InstallSource_LTH); } }

        public static Field LocalPackage_LTH { get { return new Field(_tableName, Fields.LocalPackage_LTH); } }

        public static Field ModifyPath_LTH { get { return new Field(_tableName, Fields.ModifyPath_LTH); } }

        public static Field Publisher_LTH { get { return new Field(_tableName, Fields.Publisher_LTH); } }

        public static Field UninstallString_LTH { get { return new Field(_tableName, Fields.UninstallString_LTH); } }

    }
}
