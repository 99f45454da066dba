/*
 * Ping that reports eraser scan counts. Callers set the count properties, and SendPing then adds
 * each one as a string parameter under its own name and sends.
 */
using Alvovio.Help;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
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
        /// Each count goes out as its ToString text under a name matching its property, in the
        /// order added; counts that were never set are sent as 0.
        /// </summary>
        internal void SendPing()
        {
            ParameterList.Add(new Parameter("NotSuspicious", NotSuspicious.ToString()));
            ParameterList.Add(new Parameter("CanRepair", CanRepair.ToString()));
            ParameterList.Add(new Parameter("CantRepair", CantRepair.ToString()));
            ParameterList.Add(new Parameter("NotSuspiciousCantRepair", NotSuspiciousCantRepair.ToString()));
            ParameterList.Add(new Parameter("DetectionsRep", DetectionsRep.ToString()));
            ParameterList.Add(new Parameter("DetectionsEngine", DetectionsEngine.ToString()));
            ParameterList.Add(new Parameter("Total", Total.ToString()));
            Send();
        }
    }
}
