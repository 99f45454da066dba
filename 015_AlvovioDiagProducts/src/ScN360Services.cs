using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products {
    /// <summary>
    /// Collects the services for  N360
    /// </summary>
    public class ScN360Services : Collector {
        /// <summary>
        /// Constructor
        /// </summary>
        public ScN360Services() {
        }
        /// <summary>
        /// Collects the N360 services
        /// </summary>
        /// <returns>Status</returns>
        public override SdCmdTbl.Status Run() {
            try {//Add N360 services in addition to the SEP services
                var services = new ScServices(N360Services.CurrentServices);
                // Falls back to "N360SepServices" when this collector has no name.
                services.DirectCmd(new ObjectName(this), Name ?? "N360SepServices");
                return SdCmdTbl.Status.Completed;
            } catch (Exception e) {
                var msg = e.Message + "\n" + e.Source + "\n" + e.StackTrace;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "ScN360Services exception: \n" + msg));
                return SdCmdTbl.Status.Error;
            }
        }
    }
}
