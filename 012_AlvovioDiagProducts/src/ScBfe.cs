/*
 * Collects BFE service data: it runs a service collector over BFEService.CurrentServices and then
 * records the whole Services\BFE registry key from the 32-bit view.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System;
using System.Windows.Forms;
namespace Alvovio.Diag.Products
{
    public class ScBfe : Collector
    {
        public ScBfe()
        {
        }

        public override SdCmdTbl.Status Run()
        {
            try
            {
                ScServices service = new ScServices(BFEService.CurrentServices);
                service.DirectCmd(new ObjectName(this), "BFEService");

                RegistryCollector sc_reg = new RegistryCollector(this.Db);
                sc_reg.CollectKey(@"HKLM\SYSTEM\CurrentControlSet\Services\BFE", SystemView.X86, ScRegKey.CollectType.All);
                return SdCmdTbl.Status.Succeeded;             

            }
            catch (Exception e)
            {
                // An exception from either step shows a message box and logs the message, source
                // and stack trace, then returns Failed; a failure in the service step skips the
                // registry collection.
                string exception = e.Message + "\n" + e.Source + "\n" + e.StackTrace;
                SdMessageBox.Show("in scan catch = " + exception);
                this.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Register, "ScBfeService exception: \n" + exception));
                return SdCmdTbl.Status.Failed;
            }

        }

    }
}
