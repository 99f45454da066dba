/*
 * Describes the four-column table named "BEDB_VersionTbl". The nested Fields enum lists the
 * columns and tags each one with a FieldEnum type and index level, and each static property
 * returns a new Field that pairs the table name with one enum member. BEDB_Version points its
 * FieldProperty attributes at these enum members.
 */
namespace Alvovio.Diag.Tables
{
    using Alvovio.Diag.Framework;
    
    public class BEDB_VersionTbl : Table
    {
        /// <summary>
        /// Shared by ToString and by all four Field getters.
        /// </summary>
        private const string _tableName = "BEDB_VersionTbl";

        // Methods
        public static string ToString()
        {
            return _tableName;
        }

        // Properties
        public BEDB_VersionTbl.Fields Columns { get; private set; }

        /// <summary>
        /// A new Field is built on each read, and the enum member passed determines which column it
        /// refers to.
        /// </summary>
        public static Field BEDB_Version_vName_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_VersionTbl.Fields.BEDB_Version_vName_LTH);
            }
        }

        public static Field BEDB_Version_vNumber_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_VersionTbl.Fields.BEDB_Version_vNumber_LTH);
            }
        }

        public static Field BEDB_Version_vDateTime_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_VersionTbl.Fields.BEDB_Version_vDateTime_LTH);
            }
        }

        public static Field BEDB_Version_vNotes_LTH
        {
            get
            {
                return new Field(_tableName, BEDB_VersionTbl.Fields.BEDB_Version_vNotes_LTH);
            }
        }

        // Nested Types
        public enum Fields
        {
            /// <summary>
            /// vName is the only IndexMax column and vNumber the only IndexMiddle one. Reordering
            /// members changes their integer values, 0 to 3.
            /// </summary>
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMax)]
            BEDB_Version_vName_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMiddle)]
            BEDB_Version_vNumber_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Version_vDateTime_LTH,
            [FieldEnum(FieldType.Varchar, FieldIndex.IndexMin)]
            BEDB_Version_vNotes_LTH
        }
    }
}
