/*
 * Provides service-based detection for server products: the service's ImagePath in the 32-bit
 * registry view leads to the executable, its path up to "\Protect" is taken as the install
 * directory, and a version file under Protect confirms the product and supplies Version.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.Serialization;

using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Os;

using Db = Alvovio.Diag.Framework.Db;

namespace Alvovio.Diag.Products
{
	using FileInfo = Os.FileInfo;

	public abstract class Server : ProductWrite
	{
		/// <summary>
		/// Returns Installed only when the service executable and the version file both exist; any
		/// missing piece or exception gives NotInstalled.
		/// </summary>
		protected ProductStatus Detect(string serviceName, string versionFile, string mapDirName)
		{
			string svcRegistryPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\" + serviceName;

			try
			{
				// Without a database, detection still runs but nothing is collected or mapped.
				if (this.Db != null)
				{
					// Collect HK_L_M\SYSTEM\CurrentControlSet\services\<serviceName>
					StRegValue.CollectValueOf(this.Db, svcRegistryPath, "ImagePath", SystemView.System32);
				}

				// Any exception from opening or reading the key is swallowed by the empty catch,
				// giving NotInstalled.
				using (RegKey key = RegKey.Open(svcRegistryPath, SystemView.System32))
				{
					// HKLM\SYSTEM\CurrentControlSet\services\EvsalorManager : ImagePath
					string path = key.GetStringValue("ImagePath", null);
					if (path != null)
					{
						// The first element of the unquoted command line is the executable path
						// without quotes or arguments.
						string[] Unquote = Framework.WinApi.FileSystem.UnquoteCommandLine(path);
						if (Unquote != null && Unquote.Length > 0)
						{
							path = Unquote[0];
							if (path.Length > 3 && File.Exists(path))
							{
								const string @DETECT_PATH = "\\Protect";
								int index = path.IndexOf(@DETECT_PATH, StringComparison.Ordinal);
								// index > 0 rejects a "\Protect" at the very start of the path.
								if (index > 0)
								{
									// Example: "C:\DLP\Protect\PluginServer\EvsalorManager.exe"
									// gives dir "C:\DLP", and the version file is read from
									// "C:\DLP\Protect\<versionFile>".
									string dir = path.Remove(index);
									string versionFilePath = dir + @"\Protect\" + versionFile;
									if (File.Exists(versionFilePath))
									{
										Version = DlpLib.GetVersionFromFile(versionFilePath);
										// With no database, Version is still set before Installed
										// is returned.
										if (this.Db == null)
											return ProductStatus.Installed;

										// Collect <installation dir>\Protect\PluginServer\EvsalorManager.exe
										FileInfo.CollectValue(this.Db, path, SystemView.System32);

										// Collect <installation dir>
										MapDir(SystemView.System64, dir, mapDirName);
										return ProductStatus.Installed;
									}
								}
							}
						}
					}
				}
			}

				// ReSharper disable once EmptyGeneralCatchClause
			catch { }

			return ProductStatus.NotInstalled;
		}
	}
}
