/*
 * Describes the product-variable table. The Fields enum lists its columns, and the ValueType enum
 * lists the types a variable can have. One static property per column returns a Field bound to the
 * table name.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.Xml;

using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Tables
{
    public class SdProdVarTbl : Table
    {
        private const string _tableName = "SdProdVarTbl";


        public static new string ToString()
        {
            return _tableName;
        }


        public enum Fields
        {
            [FieldEnum(FieldType.String)]
            ShortNameFK,
            /// <summary>
            /// LookupName is the only indexed column, and both SdProdVar.Get and SdProdVar.Set
            /// filter on it.
            /// </summary>
            [FieldEnum(FieldType.String, FieldIndex.Index)]
            LookupName,
            [FieldEnum(FieldType.String)]
            Value,
            [FieldEnum(FieldType.Int)]
            ValueTypeI,
            [FieldEnum(FieldType.String)]
            ValueTypeStr
        }

        /// <summary>
        /// The distinct members run from String at 0 to Volatile at 16. Every alias below equals
        /// String, 0, so Set stores Tcl as 0, the same as String. Since the last alias is String, a
        /// new name added after it without a value of its own would become 1, the same as Int.
        /// </summary>
        public enum ValueType
        {
            String,
            Int,
            Guid,
            Xml,
            MultiLine,
            MultiLineXml,
            Generic,
            Dynamic,
            Series,
            Product,
            Reg,
            BindData,
            Class,
            Constant,
            Expandable,
            Path,
            Volatile,

            // the names the callers use, each the same as the one it is set to
            STRING = String, Str = String, TypeString = String, Text = String, single = String,
            // the EV support page's settings, written as text
            Tcl = String
        }

        public Fields Columns { get; private set; }

        public static Field ShortNameFK
        {
            get { return new Field(_tableName, Fields.ShortNameFK); }
        }

        public static Field LookupName
        {
            get { return new Field(_tableName, Fields.LookupName); }
        }

        public static Field Value
        {
            get { return new Field(_tableName, Fields.Value); }
        }

        public static Field ValueTypeI
        {
            get { return new Field(_tableName, Fields.ValueTypeI); }
        }

        public static Field ValueTypeStr
        {
            get { return new Field(_tableName, Fields.ValueTypeStr); }
        }

    }
}
