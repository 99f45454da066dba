/*
 * A HawkingDef for STICDefs: IsDefInstalledPEM is given DEFINITIONSROOT and a Definitions subpath,
 * and CollectDefReg gives HawkingDefReg the matching SharedDefs key.
 */
namespace Alvovio.Diag.Os
{
    class EPClientSTICDefs : HawkingDef
    {
        internal override bool 
        IsDefInstalled()
        {
            return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\STICDefs");
        }

        internal override void
        CollectDefReg(HawkingDefReg hawkingDefReg)
        {
            hawkingDefReg.CollectFromRegKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\CurrentVersion\SharedDefs\STICDefs");
        }
    }
}
