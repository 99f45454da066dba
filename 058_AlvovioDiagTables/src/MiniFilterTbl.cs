/*
 * Describes MiniFilterTbl: ten columns with their storage types, a FilterType enum used by
 * MiniFilter, and a static Field accessor for each column for building queries.
 */
using System;

namespace Alvovio.Diag.Tables {
    public class MiniFilterTbl : Framework.Table
    {
        private const string _tableName = "MiniFilterTbl";
        public static new string ToString() { return _tableName; }

        public enum Fields
        {
            /// <summary>
            /// TypeI and Type_LTH are paired by MiniFilter's FilterType property, one Int column
            /// and one String column for the same enum value.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Int)]
            TypeI,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Type_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            Name_LTH,

            /// <summary>
            /// NumInstances_LTH, Altitude_LTH and Frame_LTH are Int columns; the remaining
            /// descriptive columns are strings.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.Int)]
            NumInstances_LTH,

            [Framework.FieldEnum(Framework.FieldType.Int)]
            Altitude_LTH,

            [Framework.FieldEnum(Framework.FieldType.Int)]
            Frame_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            VolumeName_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            DriveLetter_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            InstanceName_LTH,

            [Framework.FieldEnum(Framework.FieldType.String)]
            VlStatus_LTH,
        }
        public  Fields Columns { get; private set; }

        /// <summary>
        /// Filter is 0 and Instance is 1, and MiniFilterDriver and MinifilterInstance are aliases
        /// with those same values, so MiniFilterDriver == Filter; because each value has two names,
        /// Enum.ToString or a lookup by name may give either name for 0 or 1.
        /// </summary>
        public enum FilterType {
            Filter,
            Instance,
            MiniFilterDriver = Filter, MinifilterInstance = Instance,
        }
        /// <summary>
        /// The accessors use the enum names unchanged and create a new Field on each read.
        /// </summary>
        public static Framework.Field TypeI { get { return new Framework.Field(_tableName, Fields.TypeI); } }
        public static Framework.Field Type_LTH { get { return new Framework.Field(_tableName, Fields.Type_LTH); } }
        public static Framework.Field Name_LTH { get { return new Framework.Field(_tableName, Fields.Name_LTH); } }
        public static Framework.Field NumInstances_LTH { get { return new Framework.Field(_tableName, Fields.NumInstances_LTH); } }
        public static Framework.Field Altitude_LTH { get { return new Framework.Field(_tableName, Fields.Altitude_LTH); } }
        public static Framework.Field Frame_LTH { get { return new Framework.Field(_tableName, Fields.Frame_LTH); } }
        public static Framework.Field VolumeName_LTH { get { return new Framework.Field(_tableName, Fields.VolumeName_LTH); } }
        public static Framework.Field DriveLetter_LTH { get { return new Framework.Field(_tableName, Fields.DriveLetter_LTH); } }
        public static Framework.Field InstanceName_LTH { get { return new Framework.Field(_tableName, Fields.InstanceName_LTH); } }
        public static Framework.Field VlStatus_LTH { get { return new Framework.Field(_tableName, Fields.VlStatus_LTH); } }
    }
}
