/*
 * Declares the schema of EPClientSecarsTestTbl: a PrimaryLong RowId, then the address, port,
 * response and a paired integer/text result column. ResultType holds three distinct values plus
 * alias names that share them. Static getters expose each column as a Framework.Field tied to the
 * table name.
 */
using System.Data;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class EPClientSecarsTestTbl : Framework.Table
    {
        #region Fields

        /// <summary>
        /// Members take implicit values in declaration order; reordering changes the number behind
        /// each column.
        /// </summary>
        public enum   Fields
        {
            [FieldEnum(Framework.FieldType.PrimaryLong)]
            RowId,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Address_LTH,
            [FieldEnum(Framework.FieldType.Integer)]
            Port_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Response_LTH,
            [FieldEnum(Framework.FieldType.Integer)]
            ResultI_LTH,
            [FieldEnum(Framework.FieldType.ShortTextNoPrimaryKey)]
            Result_LTH,
        }

        /// <summary>
        /// Only three distinct values exist: Ok=0, Error=1, Duplicate=2. Every name after Duplicate
        /// is an alias of one of them, so a value alone cannot show which alias the caller used.
        /// </summary>
        public enum ResultType
        {
            Ok,
            Error,
            Duplicate,
            // Syvenor's server test
            SecarsTestFailure = Error, Success = Ok,
            /// <summary>
            /// Yet another name for Ok; Ok, Success, Successful and Succeed all compare equal.
            /// </summary>
            Successful = Ok,
            Succeed = Ok, // EPConsole's self test
        }

        #endregion

        #region Data

        /// <summary>
        /// Shared by ToString and the Field getters.
        /// </summary>
        private const string _tableName = "EPClientSecarsTestTbl";

        #endregion

        #region Public Interface

        /// <summary>
        /// Static, so the name is available without an instance; 'new' avoids the clash with
        /// object.ToString.
        /// </summary>
        public static new string ToString()
        {
            return _tableName;
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Every getter here builds a new Field from the table name and one Fields member.
        /// </summary>
        public static Framework.Field RowId
        {
            get
            {
                return new Framework.Field(_tableName, Fields.RowId);
            }
        }

        public static Framework.Field Address_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Address_LTH);
            }
        }

        public static Framework.Field Port_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Port_LTH);
            }
        }

        public static Framework.Field Response_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Response_LTH);
            }
        }

        public static Framework.Field ResultI_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.ResultI_LTH);
            }
        }

        public static Framework.Field Result_LTH
        {
            get
            {
                return new Framework.Field(_tableName, Fields.Result_LTH);
            }
        }

        #endregion
    }
}
