/*
 * Lists the network services table's name, its five columns and their Field getters, in the same
 * pattern as the other table classes.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class NetworkServicesTbl : Table
    {
        private const string _tableName = "NetworkServicesTbl";

        public static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            /// <summary>
            /// Only the service name is marked FieldIndex.Unique; port and protocol are marked
            /// Index, and alias and comments are explicitly None. The port is the only Int column,
            /// at value 1 in the enum, and the rest are strings.
            /// </summary>
            [FieldEnum(FieldType.String, FieldIndex.Unique)] NWServiceName_LTH,
            [FieldEnum(FieldType.Int, FieldIndex.Index)] NWServicePort_LTH,
            [FieldEnum(FieldType.String, FieldIndex.Index)] NWServiceProtocol_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)] NWServiceAlias_LTH,
            [FieldEnum(FieldType.String, FieldIndex.None)] NWServiceComments_LTH,            
        }

        public static Field NWServiceName_LTH { get { return new Field(_tableName, Fields.NWServiceName_LTH); } }

        public static Field NWServicePort_LTH { get { return new Field(_tableName, Fields.NWServicePort_LTH); } }

        public static Field NWServiceProtocol_LTH { get { return new Field(_tableName, Fields.NWServiceProtocol_LTH); } }

        public static Field NWServiceAlias_LTH { get { return new Field(_tableName, Fields.NWServiceAlias_LTH); } }

        public static Field NWServiceComments_LTH { get { return new Field(_tableName, Fields.NWServiceComments_LTH); } }

    }
}
