/*
 * Holds string names used as lookup keys for folders and a registry key, plus a small enum for
 * exception kinds. Each Folder constant's value is "EPClient.Folder." followed by the constant's
 * own name.
 */
namespace Alvovio.Diag.Products
{
	public static class Var
	{

		/// <summary>
		/// Folder keys follow one pattern, so a new entry keeps the prefix and repeats its own
		/// name.
		/// </summary>
		public static class Folder
		{
			public const string ConfigDir = "EPClient.Folder.ConfigDir";
			public const string LogDir = "EPClient.Folder.LogDir";
			public const string AVLogDir = "EPClient.Folder.AVLogDir";

			public const string LueDataDir = "EPClient.Folder.LueDataDir";

			public const string AVUserLogDir = "EPClient.Folder.AVUserLogDir";
			public const string InstallScriptsDir = "EPClient.Folder.InstallScriptsDir";
			public const string InstallDataDir = "EPClient.Folder.InstallDataDir";
			public const string AppDataDir = "EPClient.Folder.AppDataDir";
			public const string AppDataBaseDir = "EPClient.Folder.AppDataBaseDir";
			public const string SiloAppDataBaseDir = "EPClient.Folder.SiloAppDataBaseDir";
			public const string AVENGEDEFSDir = "EPClient.Folder.AVENGEDEFSDir";
			public const string cndcipsdefsDir = "EPClient.Folder.cndcipsdefsDir";
			public const string DefinitionsRootDir = "EPClient.Folder.DefinitionsRootDir";
			public const string InstallLogDir = "EPClient.Folder.InstallLogDir";
			public const string BaseDir = "EPClient.Folder.BaseDir";
			public const string InstallDir = "EPClient.Folder.InstallDir";
			public const string InstallDir64 = "EPClient.Folder.InstallDir64";
			public const string InstallDirSrtsp32 = "EPClient.Folder.InstallDirSrtsp32";
			public const string InstallDirSrtsp64 = "EPClient.Folder.InstallDirSrtsp64";
			public const string SiloBaseDir = "EPClient.Folder.SiloBaseDir";
			public const string CommonVirusDefsDir = "EPClient.Folder.CommonVirusDefsDir";
			}

		/// <summary>
		/// Full HKEY_LOCAL_MACHINE path of a registry key, written out with the root name spelled
		/// in full.
		/// </summary>
		public static class Key
		{
			public const string PathExpansionMapKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\CurrentVersion\Common Client\PathExpansionMap";
		}
	}

	public enum ExceptionType
	{
		/// <summary>
		/// First member, so it is the value of a default or unset ExceptionType.
		/// </summary>
		Unassigned,
		Directory,
		FileExtension,
		FileName,
	}


}
