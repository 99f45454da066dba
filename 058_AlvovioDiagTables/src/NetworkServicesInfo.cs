/*
 * Row type for NetworkServicesTbl describing one named network service: its name, port, protocol,
 * aliases and comments. The property names differ from their column names, so the attribute is the
 * only link between them. PortNumber is the only int property.
 */
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Tables
{
    public class NetworkServicesInfo : TableRow<NetworkServicesInfo, NetworkServicesTbl>
    {
        [FieldProperty(typeof(NetworkServicesTbl), NetworkServicesTbl.Fields.NWServiceName_LTH)]
        public string ServiceName { get; set; }

        [FieldProperty(typeof(NetworkServicesTbl), NetworkServicesTbl.Fields.NWServicePort_LTH)]
        public int PortNumber { get; set; }

        [FieldProperty(typeof(NetworkServicesTbl), NetworkServicesTbl.Fields.NWServiceProtocol_LTH)]
        public string Protocol { get; set; }

        [FieldProperty(typeof(NetworkServicesTbl), NetworkServicesTbl.Fields.NWServiceAlias_LTH)]
        public string Aliases { get; set; }

        [FieldProperty(typeof(NetworkServicesTbl), NetworkServicesTbl.Fields.NWServiceComments_LTH)]
        public string Comments { get; set; }

    }
}
