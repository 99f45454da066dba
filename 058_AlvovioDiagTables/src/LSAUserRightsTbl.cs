/*
 * Describes the LSAUserRightsTbl table: the Fields enum lists its four string columns in order,
 * and the static properties hand out Field objects that queries and the FieldProperty attributes
 * on LSAUserRights use to name those columns.
 */
using System;

namespace Alvovio.Diag.Tables {
    public class LSAUserRightsTbl : Alvovio.Diag.Framework.Table {
        private const string _tableName = "LSAUserRightsTbl";

        /// <summary>
        /// Static, and hides object.ToString, so LSAUserRightsTbl.ToString() returns the table name
        /// that Sql is built with.
        /// </summary>
        public static new string ToString() { return _tableName; }

        public enum Fields {
            [Alvovio.Diag.Framework.FieldEnum(Alvovio.Diag.Framework.FieldType.String)]
            Name,

            [Alvovio.Diag.Framework.FieldEnum(Alvovio.Diag.Framework.FieldType.String)]
            Description,

            [Alvovio.Diag.Framework.FieldEnum(Alvovio.Diag.Framework.FieldType.String)]
            Status,

            [Alvovio.Diag.Framework.FieldEnum(Alvovio.Diag.Framework.FieldType.String)]
            Users,
        }

        public Fields Columns {
            get;
            private set;
        }

        /// <summary>
        /// Each read builds a new Field that pairs the table name with one column.
        /// </summary>
        public static Alvovio.Diag.Framework.Field Name { get { return new Alvovio.Diag.Framework.Field(_tableName, Fields.Name); } }
        public static Alvovio.Diag.Framework.Field Description { get { return new Alvovio.Diag.Framework.Field(_tableName, Fields.Description); } }
        public static Alvovio.Diag.Framework.Field Status { get { return new Alvovio.Diag.Framework.Field(_tableName, Fields.Status); } }
        public static Alvovio.Diag.Framework.Field Users { get { return new Alvovio.Diag.Framework.Field(_tableName, Fields.Users); } }
    }

}
