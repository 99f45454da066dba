/*
 * Collects the subkeys of two registry keys, SharedDefs and ProductInfo, under a folder named by
 * the N360.SiloID product variable. Both use the Wow64 view and no variable expansion. They are
 * grouped into one ScRegKeys command, which is run directly under this collector's name, and that
 * command's status is returned. Any exception is logged and turns into an Error status.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products {
    /// <summary>
    /// Collects Mmsi and definitions version for  N360
    /// </summary>
    public class ScN360DateDefinitions : Collector {
        /// <summary>
        /// Constructor
        /// </summary>
        public ScN360DateDefinitions() {

        }

        /// <summary>
        /// Collects the mmsi version and definition
        /// </summary>
        /// <returns>Status</returns>
        public override SdCmdTbl.Status Run() {

            try {
                ScRegKeys RegKeys = new ScRegKeys();
                // Read before the keys are built, because it forms the middle segment of both key
                // paths and so both collections depend on it.
                string SiloID = SdProdVar.Get<string>(Db, "N360.SiloID", "N360");

                ScRegKey collectDefDate = new ScRegKey();
                collectDefDate.SystemView = SystemView.Wow64;
                collectDefDate.Collect = ScRegKey.CollectType.Subkeys;
                collectDefDate.ExpandBy = ExpandBy.None;
                collectDefDate.Key = @"HKLM\SOFTWARE\Selsarex\" + SiloID + @"\SharedDefs";

                ScRegKey collectInstallationDate = new ScRegKey();
                collectInstallationDate.SystemView = SystemView.Wow64;
                collectInstallationDate.Collect = ScRegKey.CollectType.Subkeys;
                collectInstallationDate.ExpandBy = ExpandBy.None;
                collectInstallationDate.Key = @"HKLM\SOFTWARE\Selsarex\" + SiloID + @"\ProductInfo";

                RegKeys.Keys.Add(collectDefDate);
                RegKeys.Keys.Add(collectInstallationDate);
                RegKeys.DirectCmd(new ObjectName(this), Name, null);

                return RegKeys.CmdStatus;
            } catch (Exception e) {
                var sErrmsg = e.Message + "\n" + e.Source + "\n" + e.StackTrace;
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, sErrmsg));
                return SdCmdTbl.Status.Error;
            }
        }
    }
}
