/*
 * Declares the seven VSS writer columns and their storage types, and wraps each Fields member in a
 * static Field tagged with the table name. VSSWriters binds its properties to these members.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class VSSWritersTbl : Table
    {
        private const string _tableName = "VSSWritersTbl";
        /// <summary>
        /// Hides the inherited ToString only for calls on the type name, and returns the constant
        /// above.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        public static Field VSSWriterName_LTH
        {
            get { return new Field(_tableName, Fields.VSSWriterName_LTH); }
        }

        public static Field VSSWriterId_LTH
        {
            get { return new Field(_tableName, Fields.VSSWriterId_LTH); }
        }

        public static Field VSSInstId_LTH
        {
            get { return new Field(_tableName, Fields.VSSInstId_LTH); }
        }

        public static Field VSSWriterErrorI
        {
            // A new Field is created on each read, so callers get a new object every time.
            get { return new Field(_tableName, Fields.VSSWriterErrorI); }
        }

        public static Field VSSWriterError_LTHD
        {
            get { return new Field(_tableName, Fields.VSSWriterError_LTHD); }
        }

        public static Field VSSWriterStateI
        {
            get { return new Field(_tableName, Fields.VSSWriterStateI); }
        }

        public static Field VSSWriterState_LTHD
        {
            get { return new Field(_tableName, Fields.VSSWriterState_LTHD); }
        }

        /// <summary>
        /// Values run 0 to 6 from the explicit 0. VSSWriterErrorI and VSSWriterStateI are the two
        /// Int columns, each placed just before its text companion, and all seven carry
        /// FieldIndex.Charting.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSWriterName_LTH = 0,
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSWriterId_LTH,
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSInstId_LTH,
            [FieldEnum(FieldType.Int, FieldIndex.Charting)]
            VSSWriterErrorI,
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSWriterError_LTHD,
            [FieldEnum(FieldType.Int, FieldIndex.Charting)]
            VSSWriterStateI,
            [FieldEnum(FieldType.Char, FieldIndex.Charting)]
            VSSWriterState_LTHD,
        }
    }
}
