/*
 * Maps one LogTypeTbl row to a Type and a FieldNames string, and looks a row up by its type.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables {
    public class LogType : Framework.TableRow<LogType,LogTypeTbl> {

        [Framework.FieldProperty(typeof(LogTypeTbl), LogTypeTbl.Fields.Type_LTHD)]
        public string Type { get; set; }

        [Framework.FieldProperty(typeof(LogTypeTbl), LogTypeTbl.Fields.FieldNames_LTH)]
        public string FieldNames { get; set; }

        public LogType( string type, string fields) {
            this.Type = type;
            this.FieldNames = fields;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so both properties start as empty strings.
        /// </summary>
        public LogType() : this( "", "") { }

        /// <summary>
        /// A NullReferenceException from the inherited Lookup becomes a null result; any other
        /// exception still reaches the caller.
        /// </summary>
        public static LogType Lookup(Framework.Db db, string type) {
            try {
                return LogType.Lookup( db,new SqlWhere().And( LogTypeTbl.Type_LTHD, SqlWhere.Operator.Equal, type));
            } catch( NullReferenceException) {
                return null;
            }
        }


    };
}
