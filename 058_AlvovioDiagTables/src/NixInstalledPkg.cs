/*
 * Declares the column layout of the NixInstalledPkg table: four text columns capped at the default
 * string length and one numeric size column. Each column has a static Field accessor that callers
 * pass to queries.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class NixInstalledPkg : Table
    {
        const string _tableName = "NixInstalledPkg";

        /// <summary>
        /// Returns the table name without needing an instance, so the name can be handed to
        /// constructors such as Sql, as SelsarexCleanupItem does with
        /// SelsarexCleanupTbl.ToString().
        /// </summary>
        new public static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
            PkgName_LTH,

            [FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
            PkgVersion_LTH,

            [FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
            PkgRelease_LTH,

            [FieldEnum(FieldType.Num)]
            PkgSize_LTH,

            [FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
            PkgInstallTime_LTH
        }

        /// <summary>
        /// Each getter builds a new Field from the table name and the matching enum member on every
        /// read.
        /// </summary>
        public static Field PkgName_LTH { get { return new Field(_tableName, Fields.PkgName_LTH); } }
        public static Field PkgVersion_LTH { get { return new Field(_tableName, Fields.PkgVersion_LTH); } }
        public static Field PkgRelease_LTH { get { return new Field(_tableName, Fields.PkgRelease_LTH); } }
        public static Field PkgSize_LTH { get { return new Field(_tableName, Fields.PkgSize_LTH); } }
        public static Field PkgInstallTime_LTH { get { return new Field(_tableName, Fields.PkgInstallTime_LTH); } }
    }
}
