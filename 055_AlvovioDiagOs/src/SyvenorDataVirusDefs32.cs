/*
 * Checks for and collects the 32-bit virus definitions, choosing registry locations by the
 * architecture of the SdSystem record keyed by the execution directory. A 32-bit system uses the
 * plain Alvovio keys; any other architecture uses the Wow6432Node view with the
 * "SyvenorData-virusdefs32" name.
 */
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
	public class SyvenorDataVirusDefs32 : HawkingDef
	{
		/// <summary>
		/// Marks these definitions as belonging to the Win32 catalog whatever the host
		/// architecture.
		/// </summary>
		public override SyvenorDef.CatalogType CatalogOs { get { return SyvenorDef.CatalogType.Win32; } }

		internal override bool IsDefInstalled()
		{
			var sys = Alvovio.Diag.Framework.App.Current.ExecutionDir;
			SdSystem sysDir = DbVarClass<SdSystem>.Lookup(Db, sys);
			if (sysDir.Architecture == SdOs.OsArchitecture.Bits32)
				return IsDefInstalled(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\InstalledApps",
					"AVENGEDEFS");
			else
				return IsDefInstalled(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\InstalledApps",
					"SyvenorData-virusdefs32");
		}
		internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
		{
			var sys = Alvovio.Diag.Framework.App.Current.ExecutionDir;
			SdSystem sysDir = DbVarClass<SdSystem>.Lookup(Db, sys);
			if (sysDir.Architecture == SdOs.OsArchitecture.Bits32)
				hawkingDefReg.CollectFromRegKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\SharedDefs");
			else
				hawkingDefReg.CollectFromRegKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\SharedDefs\SyvenorData-virusdefs32");
		}
	}
}
