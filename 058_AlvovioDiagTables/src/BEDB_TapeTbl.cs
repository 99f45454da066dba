/*
 * Describes the table named "BEDB_TapeTbl" for the Alvovio.Diag.Framework layer. The nested Fields
 * enum lists its eighteen columns in order, and a FieldEnum attribute on each gives its field type
 * (Varchar or Integral) and an index level. For each enum member there is a static property that
 * wraps that member and the table name in a new Field, so callers can name a column as
 * BEDB_TapeTbl.BEDB_Tape_DevName_LTH without writing the table name themselves. The static members
 * use no instance state, and nothing shown here sets the Columns property.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;
    
    public class BEDB_TapeTbl : Table
    {
        /// <summary>
        /// The single table-name string used by ToString and by every Field getter, so changing it
        /// renames the table for all of them together.
        /// </summary>
        private const string _tableName = "BEDB_TapeTbl";

        // Methods
        public static string ToString()
        {
            // Calling BEDB_TapeTbl.ToString() on the type returns the table name string rather
            // than a computed name.
            return _tableName;
        }

        // Properties
        public BEDB_TapeTbl.Fields Columns { get; private set; }

        /// <summary>
        /// Each getter here creates a new Field every time it is read and caches nothing, so two
        /// reads return two separate objects.
        /// </summary>
        public static Field BEDB_Tape_TapeUID_LTH
        {
            get
            {
                // The enum member passed here, not the property's name, chooses the column, so
                // each property must pass the member with its own name.
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_TapeUID_LTH);
            }
        }

        public static Field BEDB_Tape_DevName_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_DevName_LTH);
            }
        }

        public static Field BEDB_Tape_OSDevPriName_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_OSDevPriName_LTH);
            }
        }

        public static Field BEDB_Tape_OSDevSecName_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_OSDevSecName_LTH);
            }
        }

        public static Field BEDB_Tape_PriInqStr_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_PriInqStr_LTH);
            }
        }

        public static Field BEDB_Tape_SerialNum_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_SerialNum_LTH);
            }
        }

        public static Field BEDB_Tape_Flags_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_Flags_LTH);
            }
        }

        public static Field BEDB_Tape_State_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_State_LTH);
            }
        }

        public static Field BEDB_Tape_DevID_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_DevID_LTH);
            }
        }

        public static Field BEDB_Tape_DevType_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_DevType_LTH);
            }
        }

        public static Field BEDB_Tape_DevElement_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_DevElement_LTH);
            }
        }

        public static Field BEDB_Tape_BlockLimit_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_BlockLimit_LTH);
            }
        }

        public static Field BEDB_Tape_SCSIAddr_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_SCSIAddr_LTH);
            }
        }

        public static Field BEDB_Tape_ChangerUID_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_ChangerUID_LTH);
            }
        }

        public static Field BEDB_Tape_PrefBlockSize_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_PrefBlockSize_LTH);
            }
        }

        public static Field BEDB_Tape_PrefBufferSize_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_PrefBufferSize_LTH);
            }
        }

        public static Field BEDB_Tape_PrefBufferCount_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_PrefBufferCount_LTH);
            }
        }

        public static Field BEDB_Tape_PrefHighWaterCount_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_TapeTbl.Fields.BEDB_Tape_PrefHighWaterCount_LTH);
            }
        }

        // Nested Types
        public enum Fields
        {
            /// <summary>
            /// Member order fixes the enum's integer values, 0 for TapeUID up to 17 for
            /// PrefHighWaterCount, so inserting a member shifts every later value. TapeUID is the
            /// only column marked IndexMax.
            /// </summary>
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMax)]
            BEDB_Tape_TapeUID_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMiddle)]
            BEDB_Tape_DevName_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_OSDevPriName_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_OSDevSecName_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMiddle)]
            BEDB_Tape_PriInqStr_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_SerialNum_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_Flags_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_State_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMiddle)]
            BEDB_Tape_DevID_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_DevType_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_DevElement_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_BlockLimit_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Tape_SCSIAddr_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMiddle)]
            BEDB_Tape_ChangerUID_LTH,
            /// <summary>
            /// The four Pref* columns from here to the end are the only Integral ones, and all
            /// fourteen before them are Varchar.
            /// </summary>
            [FieldEnum(FieldType.Integral, FieldIndex.IndexMin)]
            BEDB_Tape_PrefBlockSize_LTH,
            [FieldEnum(FieldType.Integral, FieldIndex.IndexMin)]
            BEDB_Tape_PrefBufferSize_LTH,
            [FieldEnum(FieldType.Integral, FieldIndex.IndexMin)]
            BEDB_Tape_PrefBufferCount_LTH,
            [FieldEnum(FieldType.Integral, FieldIndex.IndexMin)]
            BEDB_Tape_PrefHighWaterCount_LTH
        }
    }
}
