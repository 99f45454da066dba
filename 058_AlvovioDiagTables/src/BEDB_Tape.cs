/*
 * Defines BEDB_Tape, a row class whose eighteen properties are each bound to a member of
 * BEDB_TapeTbl.Fields through a FieldProperty attribute. It follows the same TableRow pattern as
 * the other row classes, passing itself and BEDB_TapeTbl as generic arguments.
 */
using Alvovio.Diag.Framework;
using System;

namespace Alvovio.Diag.Tables
{
    public class BEDB_Tape
        :TableRow<BEDB_Tape, BEDB_TapeTbl>
    {
        /// <summary>
        /// The first fourteen properties are strings, including BlockLimit and SCSIAddr. Only the
        /// four Pref values at the end are ints.
        /// </summary>
        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_TapeUID_LTH)]
        public string TapeUID { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_DevName_LTH)]
        public string DevName { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_OSDevPriName_LTH)]
        public string OSDevPriName { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_OSDevSecName_LTH)]
        public string OSDevSecName { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_PriInqStr_LTH)]
        public string PriInqStr { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_SerialNum_LTH)]
        public string SerialNum { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_Flags_LTH)]
        public string Flags { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_State_LTH)]
        public string State { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_DevID_LTH)]
        public string DevID { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_DevType_LTH)]
        public string DevType { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_DevElement_LTH)]
        public string DevElement { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_BlockLimit_LTH)]
        public string BlockLimit { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_SCSIAddr_LTH)]
        public string SCSIAddr { get; set; }

        /// <summary>
        /// ChangerUID is a string, the same C# type as the Text chgUID column in BEDB_ChangerTbl.
        /// No attribute here links the two tables.
        /// </summary>
        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_ChangerUID_LTH)]
        public string ChangerUID { get; set; }

        /// <summary>
        /// The four Pref properties are grouped last and are the only int properties in this row
        /// class.
        /// </summary>
        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_PrefBlockSize_LTH)]
        public int PrefBlockSize { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_PrefBufferSize_LTH)]
        public int PrefBufferSize { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_PrefBufferCount_LTH)]
        public int PrefBufferCount { get; set; }

        [FieldProperty(typeof(BEDB_TapeTbl), BEDB_TapeTbl.Fields.BEDB_Tape_PrefHighWaterCount_LTH)]
        public int PrefHighWaterCount { get; set; }
    }
}
