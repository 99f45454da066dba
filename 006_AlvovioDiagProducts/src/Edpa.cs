/*
 * Plugin for a Windows endpoint agent that finds the agent through the service hosting edpa.exe,
 * records its version and install data in the diagnostics database, and offers one autofix. OnInit
 * must run before CollectProduct, because it fills the install path and service name fields and
 * sets Status to OK. CollectProduct writes the install mapping and service name only when that
 * path was set, and the summary document only when Status is OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using Alvovio.Help.DC;
using Alvovio.Diag.Database;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using DiagRsrcStr = Alvovio.Diag.Framework.SdResource;

namespace Alvovio.Diag.Products
{
	public class EDPA : ProductWrite, ISfdcProduct, Alvovio.Help.IAutofixProductPlugin
	{
		public const string ProductName = "EDPA_LT";
		public const string ProductShortName = "EDPA";
		private const string _SfdcName = "Data Loss Prevention Endpoint Prevent";
		/// <summary>
		/// Executable path taken from the service image path, with quotes removed; it stays null
		/// when OnInit finds no matching service, and then CollectProductInfo does nothing.
		/// </summary>
		private string _InstallPath;
		private string _ServiceName;

		public override ProductBrand Brand { get { return ProductBrand.AlvovioEnterprise; } }
		public override string Name { get { return ProductName; } set { } }
		public override string ShortName { get { return ProductShortName; } set { } }
		public override string FamilyName { get { return "DataLossPrev_LT"; } }
		public override string ShortDisplayName { get { return "EDPA_Short_LT"; } }
		public override ProductType Type { get { return ProductType.Gui; } set { } }
		public override bool IsDisplayed { get { return true;} set { } }
		public string SfdcName { get { return _SfdcName; } }
		public string SfdcFamily { get { return "SCT"; } }
		public string SfdcFamilyLTID { get { return SfdcFamily; } }

		public override List<string> ProductFileXml { get { return new List<string> {"EDPA.xml"}; } }
		protected override ICollection<SdProdVersion> RecognizedVersions { get { return DlpVersions.Versions(ProductShortName, ProductName, _SfdcName); } }
		public override Assembly Assembly { get { return Assembly.GetExecutingAssembly(); } }
		public override ObjectName Source { get { return new ObjectName(this); } set { } }

		public override void OnInit()
		{
			try
			{
				string serviceName = null;
				string imagePath = null;
				// Any failure in the lookup or in the steps below is swallowed, and Status and
				// Version keep the values they had before OnInit.
				if (Framework.WinApi.Service.GetServiceInfoFromProcessName("edpa.exe", ref serviceName, ref imagePath))
				{
					// A path of three characters or fewer, such as a bare drive root, is treated
					// as unusable.
					if (imagePath.Length > 3)
					{
						try
						{
							_InstallPath = Framework.WinApi.Path.UnquoteSpaces(imagePath);
							_ServiceName = serviceName;
							Version = FileVersionInfo.GetVersionInfo(_InstallPath).ProductVersion;
							Status = ProductStatus.OK;
						}
						catch
						{
							// The path and service name were already stored, so collection still
							// maps the install directory, but Status is not set to OK and no
							// version is reported.
							Version = null;
						}
					}
				}
			}
			catch { }
		}

		public override void ReadProduct() { }

		public override void CollectProduct()
		{
			new SdProdVar(ShortName, ShortName, SdProdVarTbl.ValueType.Dynamic, "Alvovio DLP Endpoint Agent").Write(Db);
			DbVar.Set(Db, ShortName, "Alvovio DLP Endpoint Agent", new ObjectName(this));

			// Uses the path found by OnInit; this runs whether or not the product was detected,
			// and it does nothing when no path was found.
			CollectProductInfo();

			var assembly = Assembly.GetExecutingAssembly();
			if (Status == ProductStatus.OK)
			{
				var names = assembly.GetManifestResourceNames();
				var stream = assembly.GetManifestResourceStream("Alvovio.Diag.Products.Scripts.INFO_EDPA.xaml");
				// The summary document is written only for a detected product, and its text is
				// loaded from the embedded INFO_EDPA.xaml resource.
				new FlowDoc("EDPASummary", DiagRsrcStr.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_EDPA.xaml"), new ObjectName(), SdProd.ProductShortName.EDPA.ToString()).Write(Db);
			}
			// Resource links are written even when the product was not detected.
			AddResourceLinks();
		}

		private void AddResourceLinks()
		{
			new BrileRoLink(BrileRoLink.Key.InstallGuide, "DataLossPrev_LT", "DLP.0", (int)Brand).Write(Db);
			new BrileRoLink(BrileRoLink.Key.Manuals, "DataLossPrev_LT", "DLP.0", (int)Brand).Write(Db);
			new BrileRoLink(BrileRoLink.Key.Tshoot, "DataLossPrev_LT", "DLP.0", (int)Brand).Write(Db);
		}

		private void CollectProductInfo()
		{
			try
			{
				if (_InstallPath != null)
				{
					IFileInfo isFileInfo = Alvovio.Diag.Os.FileInfo.CollectByPath(Db, _InstallPath, SystemView.X86_64OnAmd64);
					if (isFileInfo != null && isFileInfo.Exists)
					{
						string installDir = isFileInfo.Parent.NativePath;
						// The executable's parent folder is registered as "EDPA.InstallPath"; the
						// service name is then saved both as a product variable and as a database
						// variable under EDPASERVICE.
						MapDir(SystemView.LocalSystem, installDir, "EDPA.InstallPath");

						// Save EDPA service name
						new SdProdVar(ShortName, "EDPASERVICE", SdProdVarTbl.ValueType.Dynamic, _ServiceName).Write(Db);
						DbVar.Set(Db, "EDPASERVICE", _ServiceName, new ObjectName(this));
					}
				}
			}
			catch { }
		}

		public Alvovio.Help.IAutofixHandler LookupFix(string id)
		{
			// Only the system date/time check has a fix here; any other id returns null.
			switch (id)
			{
				case "RHC_SystemDateTime":
					return new RHC_SystemDateTime.Autofix();
				default:
					return null;
			}
		}
	}
}
