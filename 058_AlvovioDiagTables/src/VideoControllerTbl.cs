/*
 * Declares the video controller table's twenty-one columns. The Fields enum fixes each column's
 * position and storage type through FieldEnum, and one static property per member wraps it in a
 * Field that carries the table name. VideoController names these members in its attribute
 * arguments, so renaming or removing one here breaks that class at compile time.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class VideoControllerTbl : Alvovio.Diag.Framework.Table
    {
        /// <summary>
        /// Single source for the name that ToString returns and that is passed into every Field
        /// below.
        /// </summary>
        private const string _tableName = "VideoControllerTbl";
        /// <summary>
        /// Static with new, so VideoControllerTbl.ToString() gives the table name. Calling ToString
        /// on an instance through a Table or object reference runs the inherited method instead.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Typed as the Fields enum, with a setter that only this class can call.
        /// </summary>
        public Fields Columns { get; private set; }

        /// <summary>
        /// Each getter builds a new Field from the table name and its enum member. The remaining
        /// twenty properties follow the same form.
        /// </summary>
        public static Field Name_LTH
        {
            get { return new Field(_tableName, Fields.Name_LTH); }
        }

        public static Field Description_LTH
        {
            get { return new Field(_tableName, Fields.Description_LTH); }
        }

        public static Field PNPDeviceID_LTH
        {
            get { return new Field(_tableName, Fields.PNPDeviceID_LTH); }
        }

        public static Field AdapterCompatibility_LTH
        {
            get { return new Field(_tableName, Fields.AdapterCompatibility_LTH); }
        }

        public static Field AdapterDACType_LTH
        {
            get { return new Field(_tableName, Fields.AdapterDACType_LTH); }
        }

        public static Field AdapterRAM_LTH
        {
            // AdapterRAM is declared a Char column, so the size travels as text.
            get { return new Field(_tableName, Fields.AdapterRAM_LTH); }
        }

        public static Field Availability_LTH
        {
            get { return new Field(_tableName, Fields.Availability_LTH); }
        }

        public static Field Caption_LTH
        {
            get { return new Field(_tableName, Fields.Caption_LTH); }
        }

        public static Field CurrentHorizontalResolution_LTH
        {
            get { return new Field(_tableName, Fields.CurrentHorizontalResolution_LTH); }
        }

        public static Field CurrentVerticalResolution_LTH
        {
            get { return new Field(_tableName, Fields.CurrentVerticalResolution_LTH); }
        }

        public static Field DeviceID_LTH
        {
            get { return new Field(_tableName, Fields.DeviceID_LTH); }
        }

        public static Field VideoModeDescription_LTH
        {
            get { return new Field(_tableName, Fields.VideoModeDescription_LTH); }
        }

        public static Field VideoProcessor_LTH
        {
            get { return new Field(_tableName, Fields.VideoProcessor_LTH); }
        }

        public static Field InstalledDisplayDrivers_LTH
        {
            get { return new Field(_tableName, Fields.InstalledDisplayDrivers_LTH); }
        }

        public static Field LastErrorCode_LTH
        {
            get { return new Field(_tableName, Fields.LastErrorCode_LTH); }
        }

        public static Field Status_LTH
        {
            get { return new Field(_tableName, Fields.Status_LTH); }
        }

        public static Field StatusInfo_LTH
        {
            get { return new Field(_tableName, Fields.StatusInfo_LTH); }
        }

        public static Field DriverVersion_LTH
        {
            get { return new Field(_tableName, Fields.DriverVersion_LTH); }
        }

        public static Field DriverDate_LTH
        {
            get { return new Field(_tableName, Fields.DriverDate_LTH); }
        }

        public static Field ErrorCleared_LTH
        {
            // Wraps the single Boolean column.
            get { return new Field(_tableName, Fields.ErrorCleared_LTH); }
        }

        public static Field ErrorDescription_LTH
        {
            get { return new Field(_tableName, Fields.ErrorDescription_LTH); }
        }

        /// <summary>
        /// Implicit values run from 0 for Name_LTH to 20 for ErrorDescription_LTH in declaration
        /// order. Inserting a member in the middle renumbers every later one.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// No member here carries FieldIndex.Charting, unlike the VSS tables.
            /// </summary>
            [FieldEnum(FieldType.Char)]
            Name_LTH,
            [FieldEnum(FieldType.Char)]
            Description_LTH,
            [FieldEnum(FieldType.Char)]
            PNPDeviceID_LTH,
            [FieldEnum(FieldType.Char)]
            AdapterCompatibility_LTH,
            [FieldEnum(FieldType.Char)]
            AdapterDACType_LTH,
            [FieldEnum(FieldType.Char)]
            AdapterRAM_LTH,
            [FieldEnum(FieldType.Char)]
            Availability_LTH,
            [FieldEnum(FieldType.Char)]
            Caption_LTH,
            /// <summary>
            /// Both resolution columns are Char, not Int, so they hold text.
            /// </summary>
            [FieldEnum(FieldType.Char)]
            CurrentHorizontalResolution_LTH,
            [FieldEnum(FieldType.Char)]
            CurrentVerticalResolution_LTH,
            [FieldEnum(FieldType.Char)]
            DeviceID_LTH,
            [FieldEnum(FieldType.Char)]
            VideoModeDescription_LTH,
            [FieldEnum(FieldType.Char)]
            VideoProcessor_LTH,
            [FieldEnum(FieldType.Char)]
            InstalledDisplayDrivers_LTH,
            [FieldEnum(FieldType.Char)]
            LastErrorCode_LTH,
            [FieldEnum(FieldType.Char)]
            Status_LTH,
            [FieldEnum(FieldType.Char)]
            StatusInfo_LTH,
            [FieldEnum(FieldType.Char)]
            DriverVersion_LTH,
            [FieldEnum(FieldType.Char)]
            DriverDate_LTH,
            /// <summary>
            /// The only column that is not Char, typed Boolean to match the bool property in
            /// VideoController.
            /// </summary>
            [FieldEnum(FieldType.Boolean)]
            ErrorCleared_LTH,
            [FieldEnum(FieldType.Char)]
            ErrorDescription_LTH
        }
    }
}
