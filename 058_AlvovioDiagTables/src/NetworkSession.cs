/*
 * Row type for NetworkSessionTbl holding one session: remote computer, user, open count, active
 * and idle seconds, client type and transport. Each property names its column in its attribute.
 */
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Tables
{
    public class NetworkSession : TableRow<NetworkSession, NetworkSessionTbl>
    {
        [FieldProperty(typeof(NetworkSessionTbl), NetworkSessionTbl.Fields.Computer_LTH)]
        public string Computer { get; set; } 

        [FieldProperty(typeof(NetworkSessionTbl), NetworkSessionTbl.Fields.User_LTH)]
        public string User { get; set; }

        [FieldProperty(typeof(NetworkSessionTbl), NetworkSessionTbl.Fields.Opens_LTH)]
        public int NumOfOpens { get; set; }

        /// <summary>
        /// The two second counters are uint properties, while their columns ActiveSecs_LTH and
        /// IdleSecs_LTH are declared FieldType.Int.
        /// </summary>
        [FieldProperty(typeof(NetworkSessionTbl), NetworkSessionTbl.Fields.ActiveSecs_LTH)]
        public uint NumActiveSecs { get; set; }

        [FieldProperty(typeof(NetworkSessionTbl), NetworkSessionTbl.Fields.IdleSecs_LTH)]
        public uint NumIdlSecs { get; set; }

        [FieldProperty(typeof(NetworkSessionTbl), NetworkSessionTbl.Fields.ClientType_LTH)]
        public string ClientType { get; set; }   

        [FieldProperty(typeof(NetworkSessionTbl), NetworkSessionTbl.Fields.Transport_LTH)]
        public string TransportType { get; set; }
    }
}
