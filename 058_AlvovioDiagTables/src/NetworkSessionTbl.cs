/*
 * Describes the session table: its name, seven columns with their storage types, and a Field
 * getter for each column.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class NetworkSessionTbl : Table
    {
        private const string _tableName = "NetworkSessionTbl";

        public static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            /// <summary>
            /// None of these columns carries a FieldIndex marker. Implicit numbering runs from
            /// Computer_LTH at 0 to Transport_LTH at 6. The three counters, Opens_LTH,
            /// ActiveSecs_LTH and IdleSecs_LTH, at values 2 to 4, are the only Int columns.
            /// </summary>
            [FieldEnum(FieldType.String)] Computer_LTH,
            [FieldEnum(FieldType.String)] User_LTH,
            [FieldEnum(FieldType.Int)] Opens_LTH,
            [FieldEnum(FieldType.Int)] ActiveSecs_LTH,
            [FieldEnum(FieldType.Int)] IdleSecs_LTH,
            [FieldEnum(FieldType.String)] ClientType_LTH,
            [FieldEnum(FieldType.String)] Transport_LTH, 
        }

        /// <summary>
        /// Each getter returns a new Field combining "NetworkSessionTbl" with its enum member,
        /// which a SqlWhere condition can then name as the column to filter on.
        /// </summary>
        public static Field Computer_LTH { get { return new Field(_tableName, Fields.Computer_LTH); } }

        public static Field User_LTH { get { return new Field(_tableName, Fields.User_LTH); } }

        public static Field Opens_LTH { get { return new Field(_tableName, Fields.Opens_LTH); } }

        public static Field ActiveSecs_LTH { get { return new Field(_tableName, Fields.ActiveSecs_LTH); } }

        public static Field IdleSecs_LTH { get { return new Field(_tableName, Fields.IdleSecs_LTH); } }        

        public static Field ClientType_LTH { get { return new Field(_tableName, Fields.ClientType_LTH); } }

        public static Field Transport_LTH { get { return new Field(_tableName, Fields.Transport_LTH); } }
    }
}
