/*
 * Represents one network endpoint row of NetworkRowTbl, pairing protocol, connection state, local
 * and remote address and port, and the owning process id. Its two enum-typed properties each name
 * two columns in their attribute, an integer one and a text one, while the rest map to a single
 * column.
 */
using System.Net.NetworkInformation;

using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Tables
{
    public class NetworkRow : TableRow<NetworkRow, NetworkRowTbl>
    {
        [FieldProperty(typeof(NetworkRowTbl), NetworkRowTbl.Fields.ProtocolI, NetworkRowTbl.Fields.Protocol_LTH)]
        public NetworkRowTbl.NetworkProtocol Protocol {get; set; } 

        /// <summary>
        /// TcpState is the System.Net.NetworkInformation enum, linked to both StateI and
        /// State_LTHD.
        /// </summary>
        [FieldProperty(typeof(NetworkRowTbl), NetworkRowTbl.Fields.StateI, NetworkRowTbl.Fields.State_LTHD)]
        public TcpState TcpState { get; set; }

        [FieldProperty(typeof(NetworkRowTbl), NetworkRowTbl.Fields.LocalAddress_LTH)]
        public string LocalAddress { get; set; }

        [FieldProperty(typeof(NetworkRowTbl), NetworkRowTbl.Fields.LocalPort_LTH)]
        public int LocalPort { get; set; }

        [FieldProperty(typeof(NetworkRowTbl), NetworkRowTbl.Fields.RemoteAddress_LTH)]
        public string RemoteAddress { get; set; }

        [FieldProperty(typeof(NetworkRowTbl), NetworkRowTbl.Fields.RemotePort_LTH)]
        public int RemotePort { get; set; }

        [FieldProperty(typeof(NetworkRowTbl), NetworkRowTbl.Fields.ProcessId_LTH)]
        public int ProcessId { get; set; }
    }
}
