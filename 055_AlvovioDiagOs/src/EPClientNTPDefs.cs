namespace Alvovio.Diag.Os
{
    class EPClientNTPDefs : HawkingDef
    {
        internal override bool 
        IsDefInstalled()
        {
            // This check reads a registry value under InstalledApps rather than a folder under the
            // definitions root.
            return IsDefInstalled(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\InstalledApps", "SyvenorData-cndcipsdefs");
        }

        internal override void
        CollectDefReg(HawkingDefReg hawkingDefReg)
        {
            // This key sits under the shared Alvovio key, outside the Endpoint Protection branch
            // the other types use.
            hawkingDefReg.CollectFromRegKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\SharedDefs\SyvenorData-cndcipsdefs");
        }
    }
}
