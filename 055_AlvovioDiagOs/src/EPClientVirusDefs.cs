/*
 * A HawkingDef for VirusDefs: IsDefInstalledPEM is given DEFINITIONSROOT and
 * Definitions\VirusDefs. CollectDefReg hands HawkingDefReg the SharedDefs key itself rather than a
 * named subkey, so that key's own values are read.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DataCollector.FileSys;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    class EPClientVirusDefs : HawkingDef
    {
        internal override bool 
        IsDefInstalled()
        {
            return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\VirusDefs");
        }

        internal override void
        CollectDefReg(HawkingDefReg hawkingDefReg)
        {
            hawkingDefReg.CollectFromRegKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\CurrentVersion\SharedDefs");
        }
    }
}
