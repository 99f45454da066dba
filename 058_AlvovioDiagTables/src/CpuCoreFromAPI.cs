#region

using System;
using Alvovio.Diag.Framework;

#endregion

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table class for CpuCoreFromAPI for use in Alvovio Diagnostic Frameowork
    /// </summary>
    public class CpuCoreFromAPI : Table
    {
        /// <summary>
        /// Shared by ToString and every Field accessor.
        /// </summary>
        private const string _tableName = "CpuCoreFromAPI";

        /// <summary>
        /// Returns the Name of the table as a string
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Only the group and affinity mask columns. There is no id column.
        /// </summary>
        public enum Fields
        {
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
			AffinityMask_LTH,

        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Description:	CPU group id encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field Group_LTH
        {
            // A new Field for each access.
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
