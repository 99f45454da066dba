/*
 * Maps rows of ServerTypeTbl, which hold an integer id, a type name and a description, to
 * ServerType objects; ServerTypeTbl gives the table name and the Field objects used in queries.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class ServerType : TableRow<ServerType, ServerTypeTbl>
    {
        [FieldProperty(typeof(ServerTypeTbl), ServerTypeTbl.Fields.SvTypeI)]
        public int SvTypeI { get; set; }

        [FieldProperty(typeof(ServerTypeTbl), ServerTypeTbl.Fields.SvType)]
        public string SvType { get; set; }

        [FieldProperty(typeof(ServerTypeTbl), ServerTypeTbl.Fields.Desc)]
        public string Desc { get; set; }

         public ServerType() { }

         /// <summary>
         /// Builds a row in memory from its three values; nothing is written to the database here.
         /// </summary>
         public ServerType(int svTypeI, string svType, string desc)
         {
             this.SvType = svType;
             this.SvTypeI = svTypeI;
             this.Desc = desc;
         }
    }

    public class ServerTypeTbl : Table
    {
        private const string _tableName = "ServerTypeTbl";
        public static new string ToString() { return _tableName; }
        public Fields Columns { get; private set; }

        public static Field SvTypeI { get { return new Field(_tableName, Fields.SvTypeI); } }
        public static Field SvType { get { return new Field(_tableName, Fields.SvType); } }
        public static Field Desc { get { return new Field(_tableName, Fields.Desc); } }

        /// <summary>
        /// Storage types per column: SvTypeI is Int32, while SvType and Desc are strings.
        /// </summary>
        public enum Fields
        {
            [FieldEnum(FieldType.Int32)] SvTypeI,
            [FieldEnum(FieldType.String)] SvType,
            [FieldEnum(FieldType.String)] Desc
        }
    }

}
