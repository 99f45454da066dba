/*
 * Row type for BEDB_ChangerTbl with sixteen columns: identifiers, OS device names, an inquiry
 * string, a serial number, flags, state, device id and type, slot and drive-element values, a SCSI
 * address and three integer counters. Each property is tied by a FieldProperty attribute to a
 * member of BEDB_ChangerTbl.Fields, which names the column it maps to.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class BEDB_Changer : TableRow<BEDB_Changer, BEDB_ChangerTbl>
    {
        /// <summary>
        /// Binds to BEDB_Changer_chgUID_LTH, so the property name and the column name differ, and
        /// the attribute decides the mapping.
        /// </summary>
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_chgUID_LTH)]
        public string ChangerUID
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_DevName_LTH)]
        public string DevName
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_OSDevPriName_LTH)]
        public string OSDevPriName
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_OSDevSecName_LTH)]
        public string OSDevSecName
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_PriInqStr_LTH)]
        public string PriInqStr
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_SerialNum_LTH)]
        public string SerialNum
        {
            get;set;
        }
        /// <summary>
        /// Flags and State are held as plain strings, and this class does no parsing of them.
        /// </summary>
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_Flags_LTH)]
        public string Flags
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_State_LTH)]
        public string State
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_DevID_LTH)]
        public string DevID
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_DevType_LTH)]
        public string DevType
        {
            get;set;
        }
        /// <summary>
        /// NumSlots and DriveElements are strings, while DriveCount below is an int, so callers
        /// that compute with a slot count must convert it from text first.
        /// </summary>
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_NumSlots_LTH)]
        public string NumSlots
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_DriveElements_LTH)]
        public string DriveElements
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_SCSIAddr_LTH)]
        public string SCSIAddr
        {
            get;set;
        }
        /// <summary>
        /// DriveCount, TotalMounts and TotalMountErrors are the only int properties of this row
        /// type. As value types, they read 0 until set.
        /// </summary>
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_DriveCount_LTH)]
        public int DriveCount
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_TotalMounts_LTH)]
        public int TotalMounts
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_ChangerTbl),BEDB_ChangerTbl.Fields.BEDB_Changer_TotalMountErrors_LTH)]
        public int TotalMountErrors
        {
            get;set;
        }
    }
}
