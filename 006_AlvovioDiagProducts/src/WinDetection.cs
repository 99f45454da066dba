/*
 * Windows detection for server products: it parses the service's registry ImagePath to find the
 * install folder, which is the folder above the Protect subfolder. That folder and a version file
 * path are passed to InstallStatus. DetectionWin fixes the service name for the detection server,
 * and during collection it maps the logs folder under the path stored as Detection.InstallPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag.Products
{
	public abstract class ServerWin<T> : Server<T> where T : ProductWrite
	{
		protected ServerWin(T productWrite) : base(productWrite) { }
		/// <summary>
		/// Any step that finds nothing, and any exception, ends in NotInstalled.
		/// </summary>
		protected ProductStatus Detect(string serviceName, string versionFile, string mapDirName)
		{
			string serviceKey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\" + serviceName;
			try
			{
				//collect for offline debugging
				if (ProductWrite.Db != null)
					StRegValue.CollectValueOf(ProductWrite.Db, serviceKey, "ImagePath", SystemView.LocalSystem);

				using (RegKey key = RegKey.Open(serviceKey))
				{
					string imagePath = key.GetStringValue("ImagePath", null);
					if (imagePath != null)
					{
						string[] cmdLineSplitted = Framework.WinApi.FileSystem.UnquoteCommandLine(imagePath);
						if (cmdLineSplitted != null && cmdLineSplitted.Length > 0)
						{
							// Only the first token of the command line is the executable; any
							// arguments after it are dropped.
							imagePath = cmdLineSplitted[0];
							if (imagePath.Length > 3 && File.Exists(imagePath))
							{
								int idx = imagePath.IndexOf(@"\Protect", StringComparison.Ordinal);
								// The check idx > 0 rejects a path that starts with \Protect,
								// which would leave an empty install path; the search is ordinal,
								// so the case must match exactly.
								if (idx > 0)
								{
									// Example: "C:\EvsalorDlp\Protect\bin\x.exe" gives install
									// path "C:\EvsalorDlp" and version file
									// "C:\EvsalorDlp\Protect\" plus versionFile.
									string installPath = imagePath.Remove(idx);
									string versionInfoPath = installPath + @"\Protect\" + versionFile;
									return InstallStatus(versionInfoPath, installPath, mapDirName);
								}
							}
						}
					}
				}
			}
			catch { }

			return ProductStatus.NotInstalled;
		}
	}

	public class DetectionWin : ServerWin<Detection>, IDetectionProduct
	{
		private const string _ServiceRegistryName = "EvsalorMonitor";

		public DetectionWin(Detection productWrite) : base(productWrite) { }
		public void OnCollectProduct()
		{
			// Depends on Detection.InstallPath having been stored before collection; the log
			// folder is Protect\logs beneath it.
			var installPath = FsRegMap.GetPath(ProductWrite.Db, "Detection.InstallPath");
			ProductWrite.MapDir(SystemView.LocalSystem, System.IO.Path.Combine(installPath, @"Protect\logs"), "Detection.LogPath");
		}

		public IAdvancedScanOptionsUi OnCreateAdvancedScanOptionsUi() { return null; }
		public void OnDisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories) {}
		public ProductStatus Detect(string versionFile, string mapDirName)
		{
			return Detect(_ServiceRegistryName, versionFile, mapDirName);
		}
	}
}
