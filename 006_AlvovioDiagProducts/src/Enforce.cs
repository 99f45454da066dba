/*
 * Defines the Enforce server product, which adds database-dependent scan categories, UI extensions
 * and a proactive service report to the usual detect-and-collect flow. A platform helper chosen in
 * the constructor does the detection, collection and OS checks. CollectProduct stores an
 * "Enforce.DBPresent" flag from the helper, and the IsEnforceDbPresent property reads that flag
 * back to decide whether SetScanCategories fills the list exposed as
 * CategoriesWithAdvancedScanOptions. Collection also stores a database credential filled from the
 * collected configuration. The proactive report action is loaded from an extension DLL after
 * reading a product or a saved report and after a scan completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Alvovio.Help.DC;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using DiagRsrcStr = Alvovio.Diag.Framework.SdResource;
using IfcProductWrite = Alvovio.Diag.ProductWrite;

using Alvovio.Help.UI;
using static Alvovio.Help.UiProperties;

namespace Alvovio.Diag.Products
{
	public class Enforce : IfcProductWrite, ISfdcProduct
	{
		public const string ProductName = "Enforce_LT";
		public const string ProductShortName = "Enforce";
		internal const string SfdcNameStr = "Data Loss Prevention Enforce";
		internal const string VersionFileStr = "manager.ver";
		private readonly IEnforceProduct _EnforceProduct;

		/// <summary>
		/// Starts empty and is replaced by the fixed category list only once the Enforce database
		/// is known to be present.
		/// </summary>
		internal List<CategoryType> ScanCategories { get; set; }
		public SdSecureString Password { get; set; }

		public override ProductBrand Brand { get { return ProductBrand.AlvovioEnterprise; } }
		public override string Name { get { return ProductName; } set { } }
		public override string ShortName { get { return ProductShortName; } set { } }
		public override string FamilyName { get { return "DataLossPrev_LT"; } }
		public override string ShortDisplayName { get { return "Enforce_Short_LT"; } }
		public override ProductType Type { get { return ProductType.Gui; } set { } }
		public override bool IsDisplayed { get { return true; } set { } }
		public string SfdcName { get { return SfdcNameStr; } }
		public string SfdcFamily { get { return "SCT"; } }
		public string SfdcFamilyLTID { get { return SfdcFamily; } }

		protected override ICollection<SdProdVersion> RecognizedVersions { get { return DlpVersions.Versions(ProductShortName, ProductName, SfdcNameStr); } }

		public override List<string> ProductFileXml { get { return new List<string> {"Enforce.xml"}; } }
		public override Assembly Assembly { get { return Assembly.GetExecutingAssembly(); } }
		public override ObjectName Source { get { return new ObjectName(this); } set { } }
		public override IEnumerable<CategoryType> CategoriesWithAdvancedScanOptions
		{
			get { return ScanCategories; }
		}

		public Enforce()
		{
			// Initialised here so CategoriesWithAdvancedScanOptions returns an empty list rather
			// than null before SetScanCategories has run.
			ScanCategories = new List<CategoryType>();

			if (Globals.OsProperties.Current.CodePlatform == Globals.PlatformId.Windows)
				_EnforceProduct = new EnforceWin(this); 
			else
				_EnforceProduct = new EnforceLinux(this);
		}

		public override void OnInit()
		{
			// The UI extension is initialised before detection.
			_EnforceProduct.OnInitUiExtForNet2();

			Status = _EnforceProduct.Detect(VersionFileStr, "Enforce.InstallPath");
			// Menus are enabled before the status check, so they are enabled whether or not
			// detection succeeds.
			_EnforceProduct.EnableUiMenus();
			if (Status != ProductStatus.OK)
				return;

		    // Categories are only offered when detection succeeded and the stored or OS-derived
		    // database flag is true.
		    if (IsEnforceDbPresent)
		        SetScanCategories(true);
		}

		public override void ReadProduct()
		{
			// Called before the IsInstalled check so RId is set even for products that are not
			// installed.
			SetRIDs();

			if (!IsInstalled)
				return;

			// Categories are refreshed only when the database home directory has a mapping in Db.
			var dir = FsRegMap.Lookup(Db, "Enforce.DBHome", FsRegMapTbl.LinkType.Dir, null);
			if (dir != null)
			{
			    SetScanCategories(IsEnforceDbPresent);
			}

			// The report action is marshalled to the UI thread, because it is run from product
			// reading rather than from a UI event.
			UiProperties.Current.InvokeUiThread(AddProactiveServiceReport, true);
		}

		public override void OnSavedReportOpened()
		{
			AddProactiveServiceReport();
		}

		public override void OnScanCompleted(Set<CategoryType> categories)
		{
			AddProactiveServiceReport();
		}

		/// <summary>
		/// Does nothing for the .NET 2.0 UI; otherwise it loads the action type by name from the
		/// extension DLL in the execution directory and runs it. Any exception is reported instead
		/// of thrown, so callers continue.
		/// </summary>
		private void AddProactiveServiceReport()
		{
			try
			{
				if (SdFactory.Return<Globals.IUiProperties>().UiDotNet == Globals.UiDotNet.Dotnet20)
					return;
				IAction action = Help.Factory.ObjectFactory.CreateFromFile<IAction>(System.IO.Path.Combine(App.Current.ExecutionDir, "DLPUiExt3.dll"), "Alvovio.Diag.Products.ShowDLPProactiveServiceReport");
				if (action != null) action.Run();
			}
			catch (Exception ex)
			{
				ex.ReportToAlvovio();
			}
		}

		public override void CollectProduct()
		{
			// Written before detection so the variable exists even if the product is not found.
			new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.Dynamic, "Alvovio DLP Enforce Server").Write(Db);
			DbVar.Set(Db, ShortName, "Alvovio DLP Enforce Server", new ObjectName(this));

			SetRIDs();

			string isEnforceDbPresent;
			// The flag is stored as the string "true" or "false" and is read back as a bool by
			// IsEnforceDbPresent.
			if (_EnforceProduct.Detect(VersionFileStr, "Enforce.InstallPath") == ProductStatus.OK)
			{
				_EnforceProduct.OnCollectProduct();
				isEnforceDbPresent = _EnforceProduct.IsOracleDataSaved() ? "true" : "false";
				new SdProdVar(ShortName, "Enforce.DBPresent", SdProdVarTbl.ValueType.Dynamic, isEnforceDbPresent).Write(Db);

				new FlowDoc("EnforceSummary",
					 DiagRsrcStr.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_Enforce.xaml"), 
					 new ObjectName(),
					 SdProd.ProductShortName.Enforce.ToString()).Write(Db);
			}

			// Runs whatever the detection result; when this call wrote no flag, the value comes
			// from what Db already holds, or from the OS fallback if reading fails.
			SetScanCategories(IsEnforceDbPresent);

			// The credential is filled from the configuration collected for this product and
			// stored as its string form under an empty object name.
			DlpOracleCredential credential = DlpOracleCredential.Create(true);
			credential.FillFromConfig(this.Db, this.ShortName);
			DbVar.Set(this.Db, "Enforce.DatabaseCredential", credential.ToString(), new ObjectName());
		}

		public override void DisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories)
		{
			// Only the .NET 4.5 UI loads the password extension; every other UI type gets no
			// extension.
			switch (dotNet)
			{
				case UiDotNetType.DotNet45:
					Ui.ScanUiExt.Load("DLPUiExt3.dll", "Alvovio.Diag.Products.DLPPasswordUi3Ext", this, categories);
					break;
			}
		}

		public override Help.IAdvancedScanOptionsUi CreateAdvancedScanOptionsUi()
		{
			return _EnforceProduct.OnCreateAdvancedScanOptionsUi();
		}

		private void SetScanCategories(bool isEnforcePresent)
		{
			// A false argument leaves the current list unchanged rather than clearing it, so
			// categories set earlier survive.
			if (!isEnforcePresent)
				return; // nothing to do
			
			ScanCategories = new List<CategoryType>
			{
				CategoryType.BasicEnforceConfiguration, //BasicEnforceConfiguration
				CategoryType.EnforceConfigData, //EnforceConfigData
				CategoryType.RepositoryData, //RepositoryData
				CategoryType.EnforceServerConfig, //EnforceServerConfig
				CategoryType.EnforceServerConfigFiles, // EnforceServerConfigFiles
				CategoryType.EndpointServerConfig //EndpointServerConfig
			};
		}

		internal bool IsEnforceDbPresent
		{
			get
			{
				try
				{
					// The product's own Db is used when it is set; otherwise the user's database
					// is opened just for this read and disposed afterwards.
					if (Db != null)
					{
						return SdProdVar.Get<bool>(Db, "Enforce.DBPresent");
					}
					using (Db db = Globals.UserSdb.Current.Sdb.OpenDb())
					{
						return SdProdVar.Get<bool>(db, "Enforce.DBPresent");
					}
				}
				catch
				{
					// Any failure to read the stored flag, such as no database being available,
					// falls back to the helper's OS-based check.
					return _EnforceProduct.IsEnforceDbPresentFromOs;
				}
			}
		}

		private void SetRIDs()
		{
			// Same prefix scheme as the detection product, but with this product's own numbers;
			// unmatched versions leave RVersion unchanged.
			RId = 56500;
			if (Version == null) return;
			if (Version.StartsWith("12.0")) RVersion = 62525;
			else if (Version.StartsWith("11.0")) RVersion = 59681;
			else if (Version.StartsWith("10.0")) RVersion = 58580;
			else if (Version.StartsWith("9.0")) RVersion = 57590;
			else if (Version.StartsWith("8.0")) RVersion = 56504;
			else if (Version.StartsWith("7.0")) RVersion = 56501;
			else if (Version.StartsWith("6.0")) RVersion = 56513;
		}
	}
}
