#region

using Alvovio.Diag.Framework;

#endregion

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Table class for NixCpuInfo for use in Alvovio Diagnostic Frameowork
    /// </summary>
    public class NixCpuInfo : Table
    {
        /// <summary>
        /// Used by every Field accessor. This class does not hide ToString with the table name,
        /// unlike the other tables.
        /// </summary>
        private const string _tableName = "NixCpuInfo";

        /// <summary>
        /// Every column is a Data field, including the counts, MHz and socket values, and none
        /// gives a length.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// Description:	Architecture of the machine encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			Architecture_LTH,

            /// <summary>
            /// Description:	CPU operation modes
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			CpuOperationModes_LTH,

            /// <summary>
            /// Description:	Bitwise order of bits in a byte encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			ByteOrder_LTH,

            /// <summary>
            /// Description:	CPU counts encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			CpuCounts_LTH,

            /// <summary>
            /// Description:	CPU threads per core encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			ThreadsPerCore_LTH,

            /// <summary>
            /// Description:	CPU core per socket encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			CorePerSocket_LTH,

            /// <summary>
            /// Description:	Number of sockets on the machine encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			NumberofSockets_LTH,

            /// <summary>
            /// Description:	Vendor ID encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			VenderId_LTH,

            /// <summary>
            /// Description:	CPU MHz of processor encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			CpuMhz_LTH,

            /// <summary>
            /// Description:	If the processor is virtualized or not encoded in LTH
            /// Notes:	
            /// </summary>
            [FieldEnum(FieldType.Data)]
			Virtulization_LTH,

        }

        /// <summary>
        /// The enum order is the column order.
        /// </summary>
        public Fields Columns { get; private set; }

        /// <summary>
        /// Description:	Architecture of the machine encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field Architecture_LTH
        {
            // A new Field for each access, tied to this table.
            get { return new Field(_tableName, Fields.Architecture_LTH); }
        }

        /// <summary>
        /// Description:	CPU operation modes
        /// Notes:	
        /// </summary>
        public static Field CpuOperationModes_LTH
        {
            get { return new Field(_tableName, Fields.CpuOperationModes_LTH); }
        }

        /// <summary>
        /// Description:	Bitwise order of bits in a byte encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field ByteOrder_LTH
        {
            get { return new Field(_tableName, Fields.ByteOrder_LTH); }
        }

        /// <summary>
        /// Description:	CPU counts encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field CpuCounts_LTH
        {
            get { return new Field(_tableName, Fields.CpuCounts_LTH); }
        }

        /// <summary>
        /// Description:	CPU threads per core encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field ThreadsPerCore_LTH
        {
            get { return new Field(_tableName, Fields.ThreadsPerCore_LTH); }
        }

        /// <summary>
        /// Description:	CPU core per socket encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field CorePerSocket_LTH
        {
            get { return new Field(_tableName, Fields.CorePerSocket_LTH); }
        }

        /// <summary>
        /// Description:	Number of sockets on the machine encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field NumberofSockets_LTH
        {
            get { return new Field(_tableName, Fields.NumberofSockets_LTH); }
        }

        /// <summary>
        /// Description:	Vendor ID encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field VenderId_LTH
        {
            get { return new Field(_tableName, Fields.VenderId_LTH); }
        }

        /// <summary>
        /// Description:	CPU MHz of processor encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field CpuMhz_LTH
        {
            get { return new Field(_tableName, Fields.CpuMhz_LTH); }
        }

        /// <summary>
        /// Description:	If the processor is virtualized or not encoded in LTH
        /// Notes:	
        /// </summary>
        public static Field Virtulization_LTH
        {
            get { return new Field(_tableName, Fields.Virtulization_LTH); }
        }


    }
}
