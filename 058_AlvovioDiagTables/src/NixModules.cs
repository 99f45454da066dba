/*
 * Defines the NixModules table with three text columns, each limited to the default string length,
 * and one static Field accessor per column.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class NixModules : Table
    {
        private const string _tableName = "NixModules";

        new public static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            [FieldEnum(FieldType.Str, MaxLength = FieldProperties.DefaultStrLength)]
            ModuleName_LTH,


            /// <summary>
            /// ModuleSize_LTH is text rather than Num, so arithmetic on a size needs the text
            /// parsed first.
            /// </summary>
            [FieldEnum(FieldType.Str, MaxLength = FieldProperties.DefaultStrLength)]
            ModuleSize_LTH,

            [FieldEnum(FieldType.Str, MaxLength = FieldProperties.DefaultStrLength)]
            UsedBy_LTH
        }

        public static Field ModuleName_LTH { get { return new Field(_tableName, Fields.ModuleName_LTH); } }
        public static Field ModuleSize_LTH { get { return new Field(_tableName, Fields.ModuleSize_LTH); } }
        public static Field UsedBy_LTH { get { return new Field(_tableName, Fields.UsedBy_LTH); } }
    }
}
