/*
 * Detects a DLP Enforce server installation on Windows and hooks its password and
 * database-credential UI extensions into the scan UI. Detection uses the shared service-based
 * Detect with the EvsalorManager service. The Oracle checks read the OracleServicePROTECT service
 * key, first to see whether the database exists and then to map its home directory from the
 * service ImagePath. UI pieces are loaded by name from DLPUiExt3.dll or DLP.dll at run time, so a
 * missing assembly or type yields no extension rather than an error. DLP_DisplayUiExt only runs
 * once OnInitUiExtForNet2 has subscribed it to AppUi.Current.DisplayUiExt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Globals;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag.Products
{
	using Db = Framework.Db;
	using FileInfo = Alvovio.Diag.Os.FileInfo;

	public class EnforceWin : ServerWin<Enforce>, IEnforceProduct, IMultiOsProductWrite
	{
		public SdSecureString Password { get; set; }

		public EnforceWin(Enforce productWrite)
			: base(productWrite)
		{
		}

		/// <summary>
		/// True when the OracleServicePROTECT service key opens to a non-null key in the 32-bit
		/// registry view; a null key or any exception reads as false.
		/// </summary>
		public bool IsEnforceDbPresentFromOs
		{
			get
			{
				try
				{
					const string @OracleServiceRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\OracleServicePROTECT";

					using (RegKey key = RegKey.Open(@OracleServiceRegPath, SystemView.System32))
					{
						if (key != null)
							return true;
					}
				}
				catch { }
				return false;
			}
		}

		public void EnableUiMenus()
		{
			// Without a .NET UI there is no menu to extend.
			if (SdFactory.Return<IUiProperties>().UiDotNet == UiDotNet.None) return;
			// The menu item is created with a flag saying whether the product status is Installed.
			AppUi.Current.ProactiveServiceMenuItems.Add(EnforceProactiveServiceMenu.Create(ProductWrite.Status == ProductStatus.Installed));
		}

		public void OnCollectProduct()
		{
			// The install root is read from the path recorded in the product database under
			// Enforce.InstallPath, and the Protect\logs folder below it is mapped as
			// Enforce.LogPath.
			string installPath = FsRegMap.GetPath(ProductWrite.Db, @"Enforce.InstallPath");
			ProductWrite.MapDir(SystemView.System32, Path.Combine(installPath, @"Protect\logs"), "Enforce.LogPath");
		}

		/// <summary>
		/// Returns true once the Oracle service ImagePath contains ORACLE.EXE past position 0, even
		/// if the later file check or mapping fails; only when that executable exists is the Oracle
		/// home mapped as Enforce.DBHome. Example: ImagePath "D:\ora\bin\ORACLE.EXE PROTECT" is cut
		/// to "D:\ora\bin\ORACLE.EXE", and the text before "\bin" gives the home "D:\ora".
		/// </summary>
		public bool IsOracleDataSaved()
		{
			bool isDbPresent = false;
			const string @OracleServiceRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\OracleServicePROTECT";
			try
			{
				StRegValue imagePathValue = StRegValue.CollectValueOf(ProductWrite.Db, OracleServiceRegPath, "ImagePath", SystemView.System32);
				if (!String.IsNullOrEmpty(imagePathValue.Value))
				{
					var index = imagePathValue.Value.IndexOf(@"ORACLE.EXE", StringComparison.OrdinalIgnoreCase);
					if (index > 0)
					{
						isDbPresent = true;
						var oeDbPath = imagePathValue.Value.Remove(index + "ORACLE.EXE".Length);
						var file = FileInfo.CollectValue(ProductWrite.Db, oeDbPath, SystemView.System32);
						if (file != null && file.Exists)
						{
							index = oeDbPath.IndexOf(@"\bin", StringComparison.OrdinalIgnoreCase);
							// oeDbPath is a prefix of the ImagePath, so the \bin index found in it
							// also holds for the full value; if \bin is absent, Remove(-1) throws
							// and the catch returns true without mapping the home.
							var oeDbHome = imagePathValue.Value.Remove(index);
							ProductWrite.MapDir(SystemView.System64, oeDbHome, "Enforce.DBHome");
						}
					}
				}
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch { }
			return isDbPresent;
		}

		/// <summary>
		/// Returns the database-credentials view model only when the Enforce database is present
		/// and a .NET UI exists. The type is loaded by name from DLPUiExt3.dll in the executable's
		/// directory; a missing type, one not implementing IAdvancedScanOptionsUi, or any load
		/// error gives null.
		/// </summary>
		public IAdvancedScanOptionsUi OnCreateAdvancedScanOptionsUi()
		{
			try
			{
				if (ProductWrite.IsEnforceDbPresent && SdFactory.Return<IUiProperties>().UiDotNet != UiDotNet.None)
				{
					Assembly DLPUiExt3 = VerifiedAssembly.LoadFrom(Path.Combine(App.Current.ExecutionDir, "DLPUiExt3.dll"));
					var dbcreds = DLPUiExt3.GetType("Alvovio.Diag.Products.DLPAdvScanOptsDbCredVM");
					if (dbcreds != null)
					{
						return Activator.CreateInstance(dbcreds) as IAdvancedScanOptionsUi;
					}
				}
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public ProductStatus Detect(string versionFile, string mapDirName)
		{
			// The EvsalorManager service is the detection anchor for the shared service-based
			// check.
			return Detect(_ServiceRegistryName, versionFile, mapDirName);
		}

		//Server Product
		public void OnInitUiExtForNet2()
		{
			AppUi.Current.DisplayUiExt += DLP_DisplayUiExt;
		}

		/// <summary>
		/// Only the Net3 UI loads the password extension here; Net2Ui and any other value do
		/// nothing.
		/// </summary>
		public void OnDisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories)
		{
			switch (dotNet)
			{
				case UiDotNetType.Net2Ui:
					break;
				case UiDotNetType.Net3Ui:
					ScanUiExt.Load("DLPUiExt3.dll", "Alvovio.Diag.Products.DLPPasswordUi3Ext", ProductWrite, categories);
					break;
			}
		}

		/// <summary>
		/// Returns at once unless Enforce is among the selected products. The DBPresent flag comes
		/// from a newly opened database, and a failed read leaves it false.
		/// </summary>
		private void DLP_DisplayUiExt(UiDotNetType dotNet, UiProductScans uiProductScan)
		{
			if (! AppUi.Current.SelectedProductsShortName.Contains(@"Enforce")) return;

			bool isDBPresent = false;
			bool isSqlScanChecked = uiProductScan.Checked.Contains(CategoryType.Sql);

			using (Db db = App.Current.Sdb.OpenDb())
			{
				try
				{
					isDBPresent = SdProdVar.Get<bool>(db, @"Enforce.DBPresent");
				}
				catch { }
			}

            // When Enforce is not installed, the extension is shown only if the database was
            // recorded as present and the SQL category is checked; an installed product always
            // continues.
            if (ProductWrite.Status != ProductStatus.Installed)
			{
				/* hide sql scan if database not present */
				if (!isDBPresent || ! isSqlScanChecked)
					return;
			}

			switch (dotNet)
			{
				case UiDotNetType.None:
					// Error case, unknown DotNetType
					break;

				case UiDotNetType.Net2Ui:
					// The checked categories are passed as a new list copied from
					// uiProductScan.Checked.
					ScanUiExt.Load("DLP.dll", "Alvovio.Diag.Products.DLPPasswordUiExt", ProductWrite, new List<CategoryType>(uiProductScan.Checked));
					break;

				case UiDotNetType.Net3Ui:
					ScanUiExt.Load("DLPUiExt3.dll", "Alvovio.Diag.Products.DLPPasswordUi3Ext", ProductWrite, new List<CategoryType>(uiProductScan.Checked));
					break;
			}
		}

		/// <summary>
		/// Behaves exactly like OnCreateAdvancedScanOptionsUi.
		/// </summary>
		public IAdvancedScanOptionsUi CreateAdvancedScanOptionsUi()
		{
			try
			{
				if (ProductWrite.IsEnforceDbPresent && SdFactory.Return<IUiProperties>().UiDotNet != UiDotNet.None)
				{
					Assembly DLPUiExt3 = VerifiedAssembly.LoadFrom(Path.Combine(App.Current.ExecutionDir, "DLPUiExt3.dll"));
					var dbcreds = DLPUiExt3.GetType("Alvovio.Diag.Products.DLPAdvScanOptsDbCredVM");

					if (dbcreds != null)
					{
						return Activator.CreateInstance(dbcreds) as IAdvancedScanOptionsUi;
					}
				}
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Same registry test as IsEnforceDbPresentFromOs: a non-null OracleServicePROTECT key
		/// means true, and anything else, including an exception, means false.
		/// </summary>
		protected bool OnIsEnforceDbPresent
		{
			get
			{ 
				try
				{
					const string @OracleServiceRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\OracleServicePROTECT";

					using (RegKey key = RegKey.Open(@OracleServiceRegPath, SystemView.System32))
					{
						if (key != null)
							return true;
					}
				}
				catch { }
				return false;
			}
		}

		/// <summary>
		/// Performs the same Oracle home extraction as IsOracleDataSaved but returns nothing and
		/// matches case-sensitively, so an ImagePath spelling oracle.exe in lower case maps
		/// nothing.
		/// </summary>
		protected void CollectOracleInfo()
		{
			try
			{
				const string @OracleServiceRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\OracleServicePROTECT";
				var imagePathValue = StRegValue.CollectValueOf(ProductWrite.Db, OracleServiceRegPath, "ImagePath", SystemView.System32);
				if (String.IsNullOrEmpty(imagePathValue.Value))
					return;

				const string oracleEXE = "ORACLE.EXE";
				var index = imagePathValue.Value.IndexOf(oracleEXE, StringComparison.Ordinal);
				if (index <= 0)
					return;

				var oeDbPath = imagePathValue.Value.Remove(index + oracleEXE.Length);
				var file = FileInfo.CollectValue(ProductWrite.Db, oeDbPath, SystemView.System32);
				if (file == null || !file.Exists)
					return;

				index = oeDbPath.IndexOf(@"\bin", StringComparison.Ordinal);
				var oeDbHome = imagePathValue.Value.Remove(index);
				ProductWrite.MapDir(SystemView.System64, oeDbHome, "Enforce.DBHome");
			}
				// ReSharper disable once EmptyGeneralCatchClause
			catch { }

		}

		private const string @_ServiceRegistryName = @"EvsalorManager";
	}
}
