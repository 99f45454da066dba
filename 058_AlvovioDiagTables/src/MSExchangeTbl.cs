/*
 * Declares the four columns of MSExchangeTbl and a Field accessor for each column; the MSExchange
 * row class ties its properties to these columns through FieldProperty attributes.
 */
using System;

namespace Alvovio.Diag.Tables {
    public class MSExchangeTbl : Framework.Table
    {
        private const string _tableName = "MSExchangeTbl";
        public static new string ToString() { return _tableName; }

        public enum Fields
        {
            /// <summary>
            /// Three columns, sKey_LTH, iNodeNumber_LTH and sCmdName_LTH, are flagged Primary, and
            /// sValue_LTH is explicitly None, so only the value column has no index.
            /// </summary>
            [Framework.FieldEnum(Framework.FieldType.String, Framework.FieldIndex.Primary)]
            sKey_LTH,

            [Framework.FieldEnum(Framework.FieldType.String, Framework.FieldIndex.None)]
            sValue_LTH,

            [Framework.FieldEnum(Framework.FieldType.Int, Framework.FieldIndex.Primary)]
            iNodeNumber_LTH,

            [Framework.FieldEnum(Framework.FieldType.String, Framework.FieldIndex.Primary)]
            sCmdName_LTH,
        }
        public  Fields Columns { get; private set; }

        /// <summary>
        /// Each accessor builds a new Field from the table name and one column.
        /// </summary>
        public static Framework.Field sKey_LTH { get { return new Framework.Field(_tableName, Fields.sKey_LTH); } }
        public static Framework.Field sValue_LTH { get { return new Framework.Field(_tableName, Fields.sValue_LTH); } }
        public static Framework.Field iNodeNumber_LTH { get { return new Framework.Field(_tableName, Fields.iNodeNumber_LTH); } }
        public static Framework.Field sCmdName_LTH { get { return new Framework.Field(_tableName, Fields.sCmdName_LTH); } }
    }
}
