using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// The table name is intentionally left out of each list so
    /// it can be reused in the future without breaking backwards
    /// compatibility...  It must be in each Field-type-definition 
    /// so we can clarify which table the fields belong to but
    /// leave the file names the same (with different _tableName strings)
    /// so the various dialogs can reference <TableObj>.Name and <TableObj>.Fields...
    /// </summary>
    public class NetworkShareTbl : Table
    {
        /// <summary>
        /// Every Field built below carries this name, so the row class and the dialogs see which
        /// table a column belongs to while the enum itself stays table-neutral.
        /// </summary>
        const string _tableName = "NetworkShareTbl";

        #region Fields Enum

        /// <summary>
        /// The order of these members sets their int values, so adding a column at the end keeps
        /// the existing ones in place, while inserting or reordering shifts every later value.
        /// </summary>
        public enum Fields : int
        {
            /// <summary>
            /// Name_LTH is the only indexed column here, so lookups by share name are the ones the
            /// table is built for.
            /// </summary>
            [FieldEnum(FieldType.VarChar, FieldIndex.Yes)]
            Name_LTH,
            [FieldEnum(FieldType.VarChar)]
            Type_LTHD,
            /// <summary>
            /// TypeI holds the numeric form of the share type, and Type_LTHD holds the readable
            /// text for the same value.
            /// </summary>
            [FieldEnum(FieldType.Integer)]
            TypeI,
            [FieldEnum(FieldType.VarChar)]
            Remark_LTH,
            [FieldEnum(FieldType.Integer)]
            MaxConnections_LTH,
            [FieldEnum(FieldType.Integer)]
            Connections_LTH,
            [FieldEnum(FieldType.VarChar)]
            Path_LTH,			
            /// <summary>
            /// FileUidFK is a BigInt that points back to the collected file this share came from.
            /// </summary>
            [FieldEnum(FieldType.BigInt)]
            FileUidFK
        }

        #endregion Fields Enum
        // ------------------------------------------------------------------------
        #region Helpers

        public static new string ToString()
        {
            // This hides object.ToString as a static member, so NetworkShareTbl.ToString() gives
            // the table name without an instance.
            return _tableName;
        }

        public Fields Columns { get; private set; }
        /// <summary>
        /// Each getter builds a new Field every time it is read, so comparing two reads by
        /// reference never matches.
        /// </summary>
        public static Field Name_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Name_LTH);
            }
        }

        public static Field Type_LTHD
        {
            get
            {
                return new Field(_tableName, Fields.Type_LTHD);
            }
        }

        public static Field TypeI
        {
            get
            {
                return new Field(_tableName, Fields.TypeI);
            }
        }

        public static Field Remark_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Remark_LTH);
            }
        }

        public static Field MaxConnections_LTH
        {
            get
            {
                return new Field(_tableName, Fields.MaxConnections_LTH);
            }
        }

        public static Field Connections_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Connections_LTH);
            }
        }

        public static Field Path_LTH
        {
            get
            {
                return new Field(_tableName, Fields.Path_LTH);
            }
        }

        public static Field FileUidFK
        {
            get
            {
                return new Field(_tableName, Fields.FileUidFK);
            }
        }

        #endregion Helpers
    }
}
