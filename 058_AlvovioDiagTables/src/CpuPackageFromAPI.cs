#region

using System;
using Alvovio.Diag.Framework;

#endregion

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table class for CpuPackageFromAPI for use in Alvovio Diagnostic Frameowork
    /// </summary>
    public class CpuPackageFromAPI : Table
    {
        /// <summary>
        /// Shared by ToString and every Field accessor.
        /// </summary>
        private const string _tableName = "CpuPackageFromAPI";

        /// <summary>
        /// Returns the Name of the table as a string
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// The enum order defines the columns. Every member needs a FieldEnum attribute giving its
        /// storage type.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// Description:	CPU package id encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt32)]
			Id_LTH,

            /// <summary>
            /// Description:	CPU group id encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt32)]
			Group_LTH,

            /// <summary>
            /// Description:	CPU affinity mask encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt64)]
			AffinityMask_LTH

        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Description:	CPU package id encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field Id_LTH
        {
            // A new Field for each access, tied to this table's name.
            get { return new Field(_tableName, Fields.Id_LTH); }
        }

        /// <summary>
        /// Description:	CPU group id encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field Group_LTH
        {
            get { return new Field(_tableName, Fields.Group_LTH); }
        }

        /// <summary>
        /// Description:	CPU affinity mask encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field AffinityMask_LTH
        {
            get { return new Field(_tableName, Fields.AffinityMask_LTH); }
        }


    }
}
