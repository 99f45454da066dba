/*
 * A ping sent under the module name "Spe_Scan_Status" that carries seven counters from a scan. The
 * caller sets the counter properties, then calls SendPing, which adds each counter as a named
 * string parameter and sends the ping.
 */
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Smr
{
    internal class SpeScanStatus : Ping
    {
        internal int NotSuspicious { get; set; }
        internal int CanRepair { get; set; }
        internal int CantRepair { get; set; }
        internal int NotSuspiciousCantRepair { get; set; }
        internal int DetectionsRep { get; set; }
        internal int DetectionsEngine { get; set; }
        internal int Total { get; set; }

        internal SpeScanStatus()
        {
            Module = "Spe_Scan_Status";
        }

        /// <summary>
        /// Counter values are read when this runs, so set them first; each call appends all seven
        /// parameters to ParameterList before Send.
        /// </summary>
        internal void SendPing()
        {
            ParameterList.Add(new Parameter("NotSuspicious", this.NotSuspicious.ToString()));
            ParameterList.Add(new Parameter("CanRepair", this.CanRepair.ToString()));
            ParameterList.Add(new Parameter("CantRepair", this.CantRepair.ToString()));
            ParameterList.Add(new Parameter("NotSuspiciousCantRepair", this.NotSuspiciousCantRepair.ToString()));
            ParameterList.Add(new Parameter("DetectionsRep", this.DetectionsRep.ToString()));
            ParameterList.Add(new Parameter("DetectionsEngine", this.DetectionsEngine.ToString()));
            ParameterList.Add(new Parameter("Total", this.Total.ToString()));
            Send();
        }
    }
}
