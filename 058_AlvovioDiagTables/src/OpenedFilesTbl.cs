/*
 * Defines OpenedFilesTbl with three numeric columns and one text column capped at the default
 * string length, each exposed as a static Field built from the table name.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class OpenedFilesTbl : Table
    {
        private const string _tableName = "OpenedFilesTbl";

        new public static string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }
        
        public enum Fields
        {
            [FieldEnum(FieldType.Num)]
            HandleID_LTH,
            
            [FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
            ObjectName_LTH,

            [FieldEnum(FieldType.Num)]
            ObjectType_LTH,

			/// <summary>
			/// OwnerPID is numeric like HandleID_LTH and ObjectType_LTH, and its Field getter keeps
			/// the name without the _LTH suffix.
			/// </summary>
			[FieldEnum(FieldType.Num)]
            OwnerPID
        }

        public static Field HandleID_LTH { get { return new Field(_tableName, Fields.HandleID_LTH); } }
        public static Field ObjectName_LTH { get { return new Field(_tableName, Fields.ObjectName_LTH); } }
        public static Field ObjectType_LTH { get { return new Field(_tableName, Fields.ObjectType_LTH); } }
        public static Field OwnerPID { get { return new Field(_tableName, Fields.OwnerPID); } }
    }
}
