/*
 * A HawkingDef for ccSubSDK_SCD_Defs: IsDefInstalledPEM is given DEFINITIONSROOT and a Definitions
 * subpath, and CollectDefReg gives HawkingDefReg the matching SharedDefs key.
 */
namespace Alvovio.Diag.Os
{
    class EPClientSCDDefs : HawkingDef
    {
        internal override bool 
        IsDefInstalled()
        {
            return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\ccSubSDK_SCD_Defs");
        }

        internal override void
        CollectDefReg(HawkingDefReg hawkingDefReg)
        {
            hawkingDefReg.CollectFromRegKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\CurrentVersion\SharedDefs\ccSubSDK_SCD_Defs");
        }
    }
}
