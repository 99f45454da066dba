/*
 * Gives every Selsarex definition kind the same install check and registry collection, varying
 * only the folder name and the registry subkey. Subclasses supply DefinitionsDir, and
 * DefinitionsKey follows it unless overridden. Path tokens resolve through FsRegMap under a
 * "Selsarex_" prefix. The registry root includes the SiloID product variable read from Db.
 */
using System.IO;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// Need to adjust some constants to access files in Selsarex installs
	/// </summary>
	abstract class SelsarexHawkingDef : HawkingDef
	{
		protected abstract string DefinitionsDir { get; }
		/// <summary>
		/// VirusDefs returns null here, and CollectDefReg turns that into no subkey at all.
		/// </summary>
		protected virtual string DefinitionsKey { get { return DefinitionsDir; } }

		/// <summary>
		/// Resolves a path token through the FsRegMap table, prefixing "Selsarex_" to the token. Any
		/// lookup failure, missing row or zero DirId yields an empty string rather than an
		/// exception.
		/// </summary>
		protected override string FromPathExpansionMap(string regValue, SystemView view)
		{
			// Opens its own connection rather than using Db, and the using block disposes it on
			// every path, including when the lookup throws and the exception is swallowed.
			using (Db db = App.Current.Sdb.OpenDb())
			{
				try
				{
					FsRegMap row = TableRow<FsRegMap, FsRegMapTbl>.Lookup(
						db, new SqlWhere().And(FsRegMapTbl.Name, SqlWhere.Operator.EQ, "Selsarex_" + regValue));
					if (row != null && row.DirId != 0)
					{
						var info = DirectoryInfo.Lookup(db, row.DirId, null);
						return info.NativePath;
					}
				}
				catch { }
			}
			return "";
		}

		internal override bool IsDefInstalled()
		{
			// For AntispamDefs the expected folder is \Definitions\AntispamDefs under the
			// DEFINITIONSROOT token.
			return IsDefInstalledPEM("DEFINITIONSROOT", @"\Definitions\" + DefinitionsDir);
		}

		internal override void CollectDefReg(HawkingDefReg hawkingDefReg)
		{
			string siloID = Alvovio.Diag.Tables.SdProdVar.Get<string>(Db, "SiloID");
			// Example: AntispamDefs collects
			// HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\<SiloID>\SharedDefs\AntispamDefs, while
			// VirusDefs stops at ...\SharedDefs.
			string DefKey = DefinitionsKey == null? "" : @"\" + DefinitionsKey;
			hawkingDefReg.CollectFromRegKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Selsarex\" + siloID + @"\SharedDefs" + DefKey);
		}
	}

	internal class SelsarexVirusDefs : SelsarexHawkingDef
	{
		protected override string DefinitionsDir { get { return "VirusDefs"; } }
		protected override string DefinitionsKey { get { return null; } }
	}

	internal class SelsarexAntispamDefs : SelsarexHawkingDef
	{
		protected override string DefinitionsDir { get { return "AntispamDefs"; } }
	}

	internal class SelsarexBASHDefs : SelsarexHawkingDef
	{
		protected override string DefinitionsDir { get { return "BASHDefs"; } }
	}

	internal class SelsarexIPSDefs : SelsarexHawkingDef
	{
		protected override string DefinitionsDir { get { return "IPSDefs"; } }
	}

	internal class SelsarexIronRevoDefs : SelsarexHawkingDef
	{
		protected override string DefinitionsDir { get { return "IronRevo"; } }
	}

	internal class SelsarexIronWhtDefs : SelsarexHawkingDef
	{
		protected override string DefinitionsDir { get { return "IronWht"; } }
	}

	internal class SelsarexSCDDefs : SelsarexHawkingDef
	{
		/// <summary>
		/// The folder name differs from the class name, and the same string also forms the registry
		/// subkey.
		/// </summary>
		protected override string DefinitionsDir { get { return "SbEngSCD"; } }
	}

	internal class SelsarexWebProtectionDefs : SelsarexHawkingDef
	{
		protected override string DefinitionsDir { get { return "WebProtectionDefs"; } }
	}

  internal class SelsarexEfaVTDefs : SelsarexHawkingDef
  {
    protected override string DefinitionsDir { get { return "EfaVTDefs"; } }
  }

  internal class SelsarexSRTSPSettingsDefs : SelsarexHawkingDef
  {
    protected override string DefinitionsDir { get { return "SRTSPSettingsDefs"; } }
  }
}
