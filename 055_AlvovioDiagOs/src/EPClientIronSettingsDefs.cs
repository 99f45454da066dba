/*
 * A HawkingDef for IronSettingsDefs: IsDefInstalledPEM is given DEFINITIONSROOT and a Definitions
 * subpath, and CollectDefReg gives HawkingDefReg the matching SharedDefs key.
 */
namespace Alvovio.Diag.Os
{
    class EPClientIronSettingsDefs : HawkingDef
    {
        internal override bool 
        IsDefInstalled()
        {
            return IsDefInstalledPEM("DEFINITIONSROOT", "\\Definitions\\IronSettingsDefs");
        }

        internal override void
        CollectDefReg(HawkingDefReg hawkingDefReg)
        {
            hawkingDefReg.CollectFromRegKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\CurrentVersion\SharedDefs\IronSettingsDefs");
        }
    }
}
