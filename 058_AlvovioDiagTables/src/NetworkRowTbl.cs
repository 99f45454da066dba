/*
 * Defines the network endpoint table: nine columns typed as Int or String, a protocol enum used by
 * NetworkRow.Protocol, and a Field getter per column that pairs the table name with its enum
 * member.
 */
using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class NetworkRowTbl : Table
    {
        private const string _tableName = "NetworkRowTbl";

        public static string ToString() { return _tableName; }

        public Fields Columns { get; private set; }

        public enum Fields
        {
            /// <summary>
            /// Protocol and state each take an integer column followed by a text column. The two
            /// ports and ProcessId_LTH are Int columns, while LocalAddress_LTH and
            /// RemoteAddress_LTH are String.
            /// </summary>
            [FieldEnum(FieldType.Int)] ProtocolI,
            [FieldEnum(FieldType.String)] Protocol_LTH,
            [FieldEnum(FieldType.Int)] StateI,
            [FieldEnum(FieldType.String)] State_LTHD,
            [FieldEnum(FieldType.String)] LocalAddress_LTH,
            [FieldEnum(FieldType.Int)] LocalPort_LTH,
            [FieldEnum(FieldType.String)] RemoteAddress_LTH,
            [FieldEnum(FieldType.Int)] RemotePort_LTH,
            [FieldEnum(FieldType.Int)] ProcessId_LTH,
        }

        /// <summary>
        /// The values are TCP 0, UDP 1, TCPv6 2 and UDPv6 3. Tcp and Udp are aliases sharing 0 and
        /// 1, so Enum.Parse maps either spelling to the same value. When 0 or 1 is formatted, .NET
        /// does not guarantee which of the two names comes back.
        /// </summary>
        public enum NetworkProtocol
        {
            TCP,
            UDP,
            TCPv6,
            UDPv6,
            Tcp = TCP, Udp = UDP
        }

        public static Field ProtocolI { get { return new Field(_tableName, Fields.ProtocolI); } }

        public static Field Protocol_LTH { get { return new Field(_tableName, Fields.Protocol_LTH); } }

        public static Field StateI { get { return new Field(_tableName, Fields.StateI); } }

        public static Field State_LTHD { get { return new Field(_tableName, Fields.State_LTHD); } }

        public static Field LocalAddress_LTH { get { return new Field(_tableName, Fields.LocalAddress_LTH); } }

        public static Field LocalPort_LTH { get { return new Field(_tableName, Fields.LocalPort_LTH); } }

        public static Field RemoteAddress_LTH { get { return new Field(_tableName, Fields.RemoteAddress_LTH); } }

        public static Field RemotePort_LTH { get { return new Field(_tableName, Fields.RemotePort_LTH); } }

        public static Field ProcessId_LTH { get { return new Field(_tableName, Fields.ProcessId_LTH); } }
    }
}
