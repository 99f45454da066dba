#region

using System;
using Alvovio.Diag.Framework;

#endregion

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table class for CpuLogical for use in Alvovio Diagnostic Frameowork
    /// </summary>
    public class CpuLogical : Table
    {
        /// <summary>
        /// Shared by ToString and every Field accessor.
        /// </summary>
        private const string _tableName = "CpuLogical";

        /// <summary>
        /// Returns the Name of the table as a string
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// Each logical CPU row holds its package, core, SMT, group and mask values.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// Description:	CPU package id encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt32)]
			PackageId_LTH,

            /// <summary>
            /// Description:	CPU core id encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt32)]
			CoreId_LTH,

            /// <summary>
            /// Description:	CPU SMT id encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt32)]
			SmtId_LTH,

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
        /// Description:	CPU package id encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field PackageId_LTH
        {
            // A new Field for each access.
            get { return new Field(_tableName, Fields.PackageId_LTH); }
        }

        /// <summary>
        /// Description:	CPU core id encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field CoreId_LTH
        {
            get { return new Field(_tableName, Fields.CoreId_LTH); }
        }

        /// <summary>
        /// Description:	CPU SMT id encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field SmtId_LTH
        {
            get { return new Field(_tableName, Fields.SmtId_LTH); }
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
