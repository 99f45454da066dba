/*
 * Defines the three-column BEDB_DataPartitionTbl table and BEDB_DataPartition, a row class whose
 * properties are bound to those columns by FieldProperty attributes. The row derives from TableRow
 * with itself and the table type as generic arguments, which links the two classes by type.
 */
using Alvovio.Diag.Framework;
using System;

namespace Alvovio.Diag.Tables
{
    public class BEDB_DataPartition
        :TableRow<BEDB_DataPartition, BEDB_DataPartitionTbl>
    {
        /// <summary>
        /// Each attribute names the table type and a Fields member. Here the int property maps to
        /// the Numeric column and each string property to a Text column.
        /// </summary>
        [FieldProperty(typeof(BEDB_DataPartitionTbl), BEDB_DataPartitionTbl.Fields.BEDB_DataPartition_PartitionID_LTH)]
        public int PartitionID { get; set; }

        [FieldProperty(typeof(BEDB_DataPartitionTbl), BEDB_DataPartitionTbl.Fields.BEDB_DataPartition_PartitionName_LTH)]
        public string PartitionName { get; set; }

        [FieldProperty(typeof(BEDB_DataPartitionTbl), BEDB_DataPartitionTbl.Fields.BEDB_DataPartition_PartitionGUID_LTH)]
        public string PartitionGUID { get; set; }
    }

    public class BEDB_DataPartitionTbl
        :Table
    {
        #region private const methods
        private const string _tableName = "BEDB_DataPartitionTbl";
        #endregion

        #region public methods
        public static new String ToString() { return _tableName; }
        #endregion

        #region Public Const methods
        public enum Fields
        {
            /// <summary>
            /// Values run 0, 1 and 2. PartitionID is the Unique column, and both PartitionName and
            /// PartitionGUID are marked Primary.
            /// </summary>
            [FieldEnum(FieldType.Numeric, FieldIndex.Unique)]
            BEDB_DataPartition_PartitionID_LTH = 0,
            [FieldEnum(FieldType.Text, FieldIndex.Primary)]
            BEDB_DataPartition_PartitionName_LTH,
            [FieldEnum(FieldType.Text, FieldIndex.Primary)]
            BEDB_DataPartition_PartitionGUID_LTH,
        };
        #endregion

        #region public properties

        public Fields Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// A fresh Field tagged with this table's name is built on each read.
        /// </summary>
        public static Field BEDB_DataPartition_PartitionID_LTH { get { return new Field(_tableName, Fields.BEDB_DataPartition_PartitionID_LTH); } }

        public static Field BEDB_DataPartition_PartitionName_LTH { get { return new Field(_tableName, Fields.BEDB_DataPartition_PartitionName_LTH); } }

        public static Field BEDB_DataPartition_PartitionGUID_LTH { get { return new Field(_tableName, Fields.BEDB_DataPartition_PartitionGUID_LTH); } }

        #endregion
    };
}
