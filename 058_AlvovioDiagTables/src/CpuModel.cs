#region

using System;
using Alvovio.Diag.Framework;

#endregion

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table class for CpuModel for use in Alvovio Diagnostic Frameowork
    /// </summary>
    public class CpuModel : Table
    {
        /// <summary>
        /// Shared by ToString and every Field accessor.
        /// </summary>
        private const string _tableName = "CpuModel";

        /// <summary>
        /// Returns the Name of the table as a string
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        /// <summary>
        /// The count and MHz are 32-bit unsigned. The model is Data.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// Description:	Logical CPU count encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt32)]
			LogicalCPUCount_LTH,

            /// <summary>
            /// Description:	MHz encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.UInt32)]
			MHz_LTH,

            /// <summary>
            /// Description:	Model encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			Model_LTH,

        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Description:	Logical CPU count encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field LogicalCPUCount_LTH
        {
            // A new Field for each access.
            get { return new Field(_tableName, Fields.LogicalCPUCount_LTH); }
        }

        /// <summary>
        /// Description:	MHz encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field MHz_LTH
        {
            get { return new Field(_tableName, Fields.MHz_LTH); }
        }

        /// <summary>
        /// Description:	Model encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field Model_LTH
        {
            get { return new Field(_tableName, Fields.Model_LTH); }
        }


    }
}
