/*
 * Holds one network port entry for a script: port number, TCP or UDP protocol, service name, file,
 * location and an ExpandBy setting, all as plain settable properties.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Alvovio.Diag.Reports.RptHelper;


namespace Alvovio.Diag.Products
{
    public class RBP_NetworkPortItem : ScriptItem
    {
        public enum ProtocolType{TCP,UDP}

        public int Port { get; set; }
        public ProtocolType Protocol { get; set; }
        public string NWService { get; set; }
        public string File { get; set; }
        public string Location { get; set; }
        public ExpandBy ExpandBy { get; set; }
    }
}
