/*
 * Maps one row of IPRouteTbl onto a C# object. Each property's FieldProperty attribute binds it to
 * the IPRouteTbl column at the same position. The addresses, mask and protocol names are held as
 * strings, and the interface index is held as an int.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class IPRoute : TableRow<IPRoute, IPRouteTbl>
    {
        [FieldProperty(typeof(IPRouteTbl), IPRouteTbl.Fields.Protocol_LTH)]
        public string Protocol { get; set; }

        [FieldProperty(typeof(IPRouteTbl), IPRouteTbl.Fields.Destination_LTH)]
        public string Destination { get; set; }

        [FieldProperty(typeof(IPRouteTbl), IPRouteTbl.Fields.Netmask_LTH)]
        public string Netmask { get; set; }

        [FieldProperty(typeof(IPRouteTbl), IPRouteTbl.Fields.NextHop_LTH)]
        public string NextHop { get; set; }

        [FieldProperty(typeof(IPRouteTbl), IPRouteTbl.Fields.InterfaceIndex_LTH)]
        public int InterfaceIndex { get; set; }

        [FieldProperty(typeof(IPRouteTbl), IPRouteTbl.Fields.RoutingProtocol_LTH)]
        public string RoutingProtocol { get; set; }

    }
}
