/*
 * Runs eight support-related collectors one after another through DirectCmd, with one fresh
 * ObjectName source shared by all and this collector as caller, and returns success without
 * examining their results.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    public class SystemForSupport : Collector
    {
        public override SdCmdTbl.Status Run()
        {
            ObjectName source = new ObjectName();

            (new NetConnections()).DirectCmd(source, this);
            (new ScServicesAll()).DirectCmd(source, this);
            (new ScSessions()).DirectCmd(source, this);
            (new ScNetShares()).DirectCmd(source, this);
            (new ScMsiProducts()).DirectCmd(source, this);
            (new ScTerminalServices()).DirectCmd(source, this);
            (new DcScheduledTasks()).DirectCmd(source, this);
            (new ScNetStats()).DirectCmd(source, this);
            // An exception from any DirectCmd call leaves Run before the remaining collectors.
            return SdCmdTbl.Status.EXECUTOR_COMPLETED_SUCCESS;
        }
    }
}
