/*
 * Describes the BEDB_ChangerTbl table for the Alvovio.Diag framework. It gives the table's name, a
 * Fields enum whose attributes set each column's FieldType and, for some columns, a FieldIndex,
 * and one static Field accessor per column. Every accessor pairs the shared _tableName with its
 * own enum member, so the table name and the column list are each written once.
 */
using Alvovio.Diag.Framework;
using System;

namespace Alvovio.Diag.Tables
{
    public class BEDB_ChangerTbl
        :Table
    {
        #region private const methods
        /// <summary>
        /// This is the only place the table name is written. ToString and every Field accessor
        /// below read it, so renaming the table means changing only this constant.
        /// </summary>
        private const string _tableName = "BEDB_ChangerTbl";
        #endregion

        #region public methods
        /// <summary>
        /// Declared static and new so that BEDB_ChangerTbl.ToString() can be called without an
        /// instance. It returns the same string that every Field accessor carries.
        /// </summary>
        public static new String ToString() { return _tableName; }
        #endregion

        #region Public Const methods
        /// <summary>
        /// Columns in declaration order. The first is pinned to 0 and each later member counts up
        /// by one, so BEDB_Changer_DevID_LTH is 8 and BEDB_Changer_TotalMountErrors_LTH is 15.
        /// Inserting or reordering a member shifts the value of every member after it.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// This is the only column flagged FieldIndex.Unique. PriInqStr and DevID below carry
            /// FieldIndex.Primary, and all other columns give no index.
            /// </summary>
            [FieldEnum(FieldType.Text, FieldIndex.Unique)]
            BEDB_Changer_chgUID_LTH = 0,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_DevName_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_OSDevPriName_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_OSDevSecName_LTH,
            [FieldEnum(FieldType.Text, FieldIndex.Primary)]
            BEDB_Changer_PriInqStr_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_SerialNum_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_Flags_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_State_LTH,
            [FieldEnum(FieldType.Text, FieldIndex.Primary)]
            BEDB_Changer_DevID_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_DevType_LTH,
            /// <summary>
            /// NumSlots and DriveElements are declared Text. The three counts after SCSIAddr are
            /// the table's only Numeric columns.
            /// </summary>
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_NumSlots_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_DriveElements_LTH,
            [FieldEnum(FieldType.Text)]
            BEDB_Changer_SCSIAddr_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_Changer_DriveCount_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_Changer_TotalMounts_LTH,
            [FieldEnum(FieldType.Numeric)]
            BEDB_Changer_TotalMountErrors_LTH,
        };
        #endregion

        #region public properties
        /// <summary>
        /// Typed as this table's Fields enum. The setter is private, so only code inside
        /// BEDB_ChangerTbl can change it.
        /// </summary>
        public Fields Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// Each accessor builds a new Field from _tableName and its enum member on every read.
        /// Nothing is cached, so each call returns a separate Field.
        /// </summary>
        public static Field BEDB_Changer_chgUID_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_chgUID_LTH); } }

        public static Field BEDB_Changer_DevName_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_DevName_LTH); } }

        public static Field BEDB_Changer_OSDevPriName_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_OSDevPriName_LTH); } }

        public static Field BEDB_Changer_OSDevSecName_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_OSDevSecName_LTH); } }

        public static Field BEDB_Changer_PriInqStr_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_PriInqStr_LTH); } }

        public static Field BEDB_Changer_SerialNum_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_SerialNum_LTH); } }

        public static Field BEDB_Changer_Flags_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_Flags_LTH); } }

        public static Field BEDB_Changer_State_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_State_LTH); } }

        public static Field BEDB_Changer_DevID_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_DevID_LTH); } }

        public static Field BEDB_Changer_DevType_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_DevType_LTH); } }

        public static Field BEDB_Changer_NumSlots_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_NumSlots_LTH); } }

        public static Field BEDB_Changer_DriveElements_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_DriveElements_LTH); } }

        public static Field BEDB_Changer_SCSIAddr_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_SCSIAddr_LTH); } }

        public static Field BEDB_Changer_DriveCount_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_DriveCount_LTH); } }

        public static Field BEDB_Changer_TotalMounts_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_TotalMounts_LTH); } }

        public static Field BEDB_Changer_TotalMountErrors_LTH { get { return new Field(_tableName, Fields.BEDB_Changer_TotalMountErrors_LTH); } }

        #endregion
    };
}
