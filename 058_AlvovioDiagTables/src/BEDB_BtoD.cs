/*
 * Maps rows of BEDB_BtoDTbl, a table of thirteen columns holding names, paths, a GUID, a SCSI
 * address, Boolean flags and integer limits. BEDB_BtoD carries one property per column, each tied
 * by a FieldProperty attribute to a member of BEDB_BtoDTbl.Fields, which declares that column's
 * type and index. BEDB_BtoDTbl also returns the table name and one Field per column for queries.
 * Property names drop the prefix and suffix of their column names, so the attribute, not the name,
 * decides the mapping.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class BEDB_BtoD : TableRow<BEDB_BtoD, BEDB_BtoDTbl>
    {
        /// <summary>
        /// The only column given an index in Fields, and that index is of kind Medium rather than
        /// Unique.
        /// </summary>
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_BtoDUID_LTH)]
        public string BtoDUID
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_DevName_LTH)]
        public string DevName
        {
            get;set;
        }
        /// <summary>
        /// Paused and Enabled are separate Boolean columns, so a row can hold any of the four
        /// combinations; no code here ties one to the other.
        /// </summary>
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_Paused_LTH)]
        public bool Paused
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_Enabled_LTH)]
        public bool Enabled
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_DevPath_LTH)]
        public string DevPath
        {
            get;set;
        }
        /// <summary>
        /// This and the next three Int32 limits are plain ints with no range check here, so zero or
        /// negative values pass through unchanged.
        /// </summary>
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_MaxFileSz_LTH)]
        public int MaxFileSz
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_MaxBUSets_LTH)]
        public int MaxBUSets
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_DiskReserve_LTH)]
        public int DiskReserve
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_MaxConcurrent_LTH)]
        public int MaxConcurrent
        {
            get;set;
        }
        /// <summary>
        /// DevGUID is held as a string, not a Guid, so its format is not checked here.
        /// </summary>
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_DevGUID_LTH)]
        public string DevGUID
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_SCSIAddr_LTH)]
        public string SCSIAddr
        {
            get;set;
        }
        /// <summary>
        /// Bound to BEDB_BtoD_BtoDType_LTHD. The attribute, the enum member and the static Field
        /// property share that exact name, so a rename must change all three together.
        /// </summary>
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_BtoDType_LTHD)]
        public string BtoDType
        {
            get;set;
        }
        [FieldProperty(typeof(BEDB_BtoDTbl),BEDB_BtoDTbl.Fields.BEDB_BtoD_AllocateMaxSz_LTH)]
        public bool AllocateMaxSz
        {
            get;set;
        }
    }

    public class BEDB_BtoDTbl : Table
    {
        private const string _tableName = "BEDB_BtoDTbl";

        /// <summary>
        /// A static member hiding object.ToString and returning the table name for query
        /// construction, the same way AgentTaskTbl.ToString serves AgentTask.Save.
        /// </summary>
        public new static string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Declaration order sets the numeric values, from 0 for BEDB_BtoD_BtoDUID_LTH to 12 for
        /// BEDB_BtoD_AllocateMaxSz_LTH, so inserting or reordering members shifts them. No member
        /// gives a length argument.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.String, index: FieldIndex.Medium)]
            BEDB_BtoD_BtoDUID_LTH,
            [FieldEnum(FieldType.String, index: FieldIndex.None)]
            BEDB_BtoD_DevName_LTH,
            [FieldEnum(FieldType.Boolean, index: FieldIndex.None)]
            BEDB_BtoD_Paused_LTH,
            [FieldEnum(FieldType.Boolean, index: FieldIndex.None)]
            BEDB_BtoD_Enabled_LTH,
            [FieldEnum(FieldType.String, index: FieldIndex.None)]
            BEDB_BtoD_DevPath_LTH,
            [FieldEnum(FieldType.Int32, index: FieldIndex.None)]
            BEDB_BtoD_MaxFileSz_LTH,
            [FieldEnum(FieldType.Int32, index: FieldIndex.None)]
            BEDB_BtoD_MaxBUSets_LTH,
            [FieldEnum(FieldType.Int32, index: FieldIndex.None)]
            BEDB_BtoD_DiskReserve_LTH,
            [FieldEnum(FieldType.Int32, index: FieldIndex.None)]
            BEDB_BtoD_MaxConcurrent_LTH,
            [FieldEnum(FieldType.String, index: FieldIndex.None)]
            BEDB_BtoD_DevGUID_LTH,
            [FieldEnum(FieldType.String, index: FieldIndex.None)]
            BEDB_BtoD_SCSIAddr_LTH,
            [FieldEnum(FieldType.String, index: FieldIndex.None)]
            BEDB_BtoD_BtoDType_LTHD,
            [FieldEnum(FieldType.Boolean, index: FieldIndex.None)]
            BEDB_BtoD_AllocateMaxSz_LTH
        };

        public Fields Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// This and every Field property below build a new Field on each read from _tableName and
        /// one Fields member, so two reads never return the same instance.
        /// </summary>
        public static Field BEDB_BtoD_BtoDUID_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_BtoDUID_LTH);
            }
        }

        public static Field BEDB_BtoD_DevName_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_DevName_LTH);
            }
        }

        public static Field BEDB_BtoD_Paused_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_Paused_LTH);
            }
        }

        public static Field BEDB_BtoD_Enabled_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_Enabled_LTH);
            }
        }

        public static Field BEDB_BtoD_DevPath_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_DevPath_LTH);
            }
        }

        public static Field BEDB_BtoD_MaxFileSz_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_MaxFileSz_LTH);
            }
        }

        public static Field BEDB_BtoD_MaxBUSets_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_MaxBUSets_LTH);
            }
        }

        public static Field BEDB_BtoD_DiskReserve_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_DiskReserve_LTH);
            }
        }

        public static Field BEDB_BtoD_MaxConcurrent_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_MaxConcurrent_LTH);
            }
        }

        public static Field BEDB_BtoD_DevGUID_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_DevGUID_LTH);
            }
        }

        public static Field BEDB_BtoD_SCSIAddr_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_SCSIAddr_LTH);
            }
        }

        public static Field BEDB_BtoD_BtoDType_LTHD
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_BtoDType_LTHD);
            }
        }

        public static Field BEDB_BtoD_AllocateMaxSz_LTH
        {
            get
            {
                return new Field(_tableName, Fields.BEDB_BtoD_AllocateMaxSz_LTH);
            }
        }
    }
}
