/*
 * Detects an installed endpoint client from the Windows registry, works out its major release,
 * edition and working directories, and records them in the diagnostic database. OnInit probes
 * registry locations for a product version and sets early directory defaults. CollectProduct then
 * fills the shared static Local record, persists it with EPClientInfo.Write and stores policy,
 * registry-path and recognition values. ReadProduct later rebuilds Local from the database with
 * EPClientInfo.Read. Most directories come from a registry path-expansion map whose %NAME% tokens
 * are resolved against that same map. The class also supplies product metadata, security advisory
 * version ranges, debug UI hooks and autofix handlers.
 */
namespace Alvovio.Diag.Products
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using Alvovio.Diag;
	using Alvovio.Diag.Database;
	using Alvovio.Diag.Database.ProdScan;
	using Alvovio.Diag.Framework;
	using Alvovio.Diag.Framework.Win;
	using Alvovio.Diag.Os;
	using Alvovio.Diag.Tables;
	using Alvovio.Diag.Ui;
	using Alvovio.Help;
	using Alvovio.Help.DC;
	using static Alvovio.Help.UiProperties;

	public class EPClient : ProductWrite, ISfdcProduct, IAutofixProductPlugin
	{
		public const string ProductName = "EPClient_LT";
		public const string ProductShortName = "EPClient";
		public const string EpClientDisplayUiExt = "EpClientDisplayUiExt";
		internal const string _SfdcName = "Endpoint Protection";

		/// <summary>
		/// Pairs a registry key path with the registry view (native or WOW) it must be opened
		/// under, so OnInit can probe the same path in both views.
		/// </summary>
		public struct RegistryLocation
		{
			public string KeyPath;
			public SystemView SView;
			public RegistryLocation(string keyPath, SystemView sView)
			{
				KeyPath = keyPath;
				SView = sView;
			}
		}

		public enum MajorRelease
		{
			SEP_11_0,   // 11.0.xxxx
			SEP_12_0,   //Small Business Edition
			SEP_12_1,   // 12.1.0.xxxx and 12.1.1.xxxx
			SEP_12_1_2, // 12.1.2.xxxx
			SEP_12_1_3, // 12.1.3.xxxx
			SEP_12_1_4, // 12.1.4.xxxx
			SEP_12_1_5, // 12.1.5.xxxx
			SEP_12_1_6, // 12.1.6.xxxx and 12.1.7.xxxx
			SEP_14,     //version >=14.0
			// the names the reports compare against; SetMajorRelease sets none of the later ones
			Unknown = -1,
			Not_Specified = Unknown,
			SEP_14_2 = 9,
			SEP_14_5_0 = 10
		}

		public enum Edition
		{
			UNKNOWN,
			SMALL_BUSINESS,
			ENTERPRISE,
			ENTERPRISEREDUCED,
			CLOUD,
			DARKNETWORK
		}

		/// <summary>
		/// Snapshot of everything found about the local client. CollectProduct fills it and calls
		/// Write to persist it; ReadProduct calls Read to rebuild it. Directory fields travel
		/// through the plugin's directory mappings, and release and edition travel as integer
		/// database variables.
		/// </summary>
		public class EPClientInfo
		{
			/// <summary>
			/// Extra directories keyed by mapping name, for example "EPClient.Folder.SiloBaseDir".
			/// The keys themselves are persisted as a list so that Read can find them again.
			/// </summary>
			private Dictionary<string ,string> _otherdirs = new Dictionary<string ,string>();
			public ProductStatus Status { get; set; }
			public MajorRelease MajorRelease { get; set; }
			public SystemView SMCSystemView { get; set; }
			public Edition Edition { get; set; }
			public string ConfigDir { get; set; }    //configDir
			public string LogDir { get; set; }        //logdir
			public string AVLogDir { get; set; }     //avlogdir
			public string LueDataDir { get; set; }   //luedata
			public string AVUserLogDir { get; set; } //avuserlogdir
			public string InstallScriptsDir { get; set; } //installscriptsdir
			public string AppDataDir { get; set; } //appdata
			public string AppDataBaseDir { get; set; } //appdatabase
			public string SiloAppDataBaseDir { get; set; } //silo appdatabase
			public string DefinitionDir { get; set; }
			public string IPSDefinitionDir { get; set; }
			public string InstallLogDir { get; set; } //installlogdir
			public string InstallDataDir { get; set; } //installdata
			public string DefinitionsRootDir { get; set; }
			public Dictionary<string, string> Other32bitDirs
			{
				get
				{
					return _otherdirs;
				}
			}
			
			public string ProductVersion {get; set;}

			/// <summary>
			/// Mirror of Write. Each value is fetched under the same key Write used. A missing
			/// MajorRelease defaults to SEP_12_1 and a missing Edition defaults to UNKNOWN. Any
			/// directory whose mapping cannot be resolved comes back as null.
			/// </summary>
			public void Read(EPClient plugin)
			{
				Status = plugin.Status;

				MajorRelease = (MajorRelease)DbVar.Get<int>(plugin.Db, "EPClient.MajorRelease", (int)MajorRelease.SEP_12_1);
				Edition = (Edition)DbVar.Get<int>(plugin.Db, "EPClient.Edition", (int)Edition.UNKNOWN);

	            ConfigDir =   ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.ConfigDir");
				LogDir =      ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.LogDir");
				AVLogDir =    ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.AVLogDir");
				LueDataDir =  ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.LueDataDir");
				AVUserLogDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.AVUserLogDir");
				InstallScriptsDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.InstallScriptsDir");
				InstallDataDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.InstallDataDir");
				AppDataDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.AppDataDir");
				AppDataBaseDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.AppDataBaseDir");
				SiloAppDataBaseDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.SiloAppDataBaseDir");
				DefinitionDir=   ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.AVENGEDEFSDir");
				IPSDefinitionDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.cndcipsdefsDir");
				DefinitionsRootDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.DefinitionsRootDir");

				AVLogDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.AVLogDir");

				InstallLogDir = ReadMappedDir(plugin, SystemView.WOW, "EPClient.Folder.InstallLogDir");

				// The list is stored as semicolon-joined mapping names. For example,
				// "EPClient.Folder.BaseDir;EPClient.Folder.SiloBaseDir" yields two entries, and
				// each is re-resolved through its own mapping.
				string othermaps = DbVar.Get<string>(plugin.Db, "EPClient.OtherMappedDirs", "");
				if (!string.IsNullOrEmpty(othermaps))
				{
					string[] maps = othermaps.Split(new char[]{';'});
					foreach (string map in maps)
					{
						Other32bitDirs[map] = ReadMappedDir(plugin, SystemView.WOW, map);
					}
				}
			}

			/// <summary>
			/// Persists the snapshot into the plugin database. All variables are tagged with one
			/// shared ObjectName created here.
			/// </summary>
			public void Write(EPClient plugin)
			{
				ObjectName variableChangedByEPClientPlugin = new ObjectName();

				DbVar.Set<int>(plugin.Db, "EPClient.MajorRelease", (int)MajorRelease, variableChangedByEPClientPlugin);
				DbVar.Set<int>(plugin.Db, "EPClient.Edition", (int)Edition, variableChangedByEPClientPlugin);

				MapDir(plugin, SystemView.WOW, ConfigDir, "EPClient.Folder.ConfigDir");
				MapDir(plugin, SystemView.WOW, LogDir, "EPClient.Folder.LogDir");
				MapDir(plugin, SystemView.WOW, AVLogDir, "EPClient.Folder.AVLogDir");
				MapDir(plugin, SystemView.WOW, LueDataDir, "EPClient.Folder.LueDataDir");
				MapDir(plugin, SystemView.WOW, AVUserLogDir, "EPClient.Folder.AVUserLogDir");
				MapDir(plugin, SystemView.WOW, InstallScriptsDir, "EPClient.Folder.InstallScriptsDir");
				MapDir(plugin, SystemView.WOW, InstallDataDir, "EPClient.Folder.InstallDataDir");
				MapDir(plugin, SystemView.WOW, AppDataDir, "EPClient.Folder.AppDataDir");
				MapDir(plugin, SystemView.WOW, AppDataBaseDir, "EPClient.Folder.AppDataBaseDir");
				MapDir(plugin, SystemView.WOW, SiloAppDataBaseDir, "EPClient.Folder.SiloAppDataBaseDir");
				MapDir(plugin, SystemView.WOW, DefinitionDir, "EPClient.Folder.AVENGEDEFSDir");
				MapDir(plugin, SystemView.WOW, IPSDefinitionDir, "EPClient.Folder.cndcipsdefsDir");
				MapDir(plugin, SystemView.WOW, DefinitionsRootDir, "EPClient.Folder.DefinitionsRootDir");

				MapDir(plugin, SystemView.WOW, AVLogDir, "EPClient.Folder.AVLogDir");

				MapDir(plugin, SystemView.WOW, InstallLogDir, "EPClient.Folder.InstallLogDir");

				// Every key is added to the name list even when its directory is empty and so not
				// mapped. Read then resolves such a key to null.
				StringBuilder maps = new StringBuilder();
				foreach(KeyValuePair<string,string> kv in Other32bitDirs)
				{
					MapDir(plugin, SystemView.WOW, kv.Value, kv.Key);
					maps.AppendDelimited(kv.Key, ";");
				}
				DbVar.Set<string>(plugin.Db, "EPClient.OtherMappedDirs", maps.ToString(), variableChangedByEPClientPlugin);

			}

			/// <summary>
			/// Skips null or empty directories, so an empty field creates no mapping at all.
			/// </summary>
			private void MapDir(EPClient plugin, SystemView view, string dir, string name)
			{
				if (!string.IsNullOrEmpty(dir))
				{
					plugin.MapDir(view, dir, name);
				}
			}
 
			/// <summary>
			/// Returns null in three cases: the name has no mapping, the mapping has DirId 0, or
			/// the directory record is not found. Any exception is also turned into null, so Read
			/// never fails on one bad entry.
			/// </summary>
			private string ReadMappedDir(EPClient plugin, SystemView view, string name)
			{
				try
				{
					FsRegMap dirid = FsRegMap.Lookup(plugin.Db, name);
					if (dirid == null || dirid.DirId == 0)
					{
						return null;
					}
					IFileInfo dir = Os.FileInfo.Lookup(plugin.Db, dirid.DirId);
					if (dir != null)
					{
						return dir.NativePath;
					}
				}
				catch
				{
					return null;
				}
				return null;
			}
			
			public bool ComparewithProductVersion(string strVersion)
			{
				Version strCompareVersion = new Version(strVersion);
				Version strProductVersion = new Version(this.ProductVersion);
				
				if(strProductVersion >= strCompareVersion){
					return true;
				}
				else{
					return false;
				}
			}
		}

		/// <summary>
		/// Process-wide record shared by every EPClient instance. OnInit, CollectProduct and
		/// ReadProduct all write into it, and other members read release and edition from it.
		/// </summary>
		public static EPClientInfo Local = new EPClientInfo();

		#region Diag Function Implementation

		// Implements IProductPlugin

		public Tables.FlowDoc EpClientSummary
		{
			get
			{
				// A new document object is built on every access, from an embedded XAML resource.
				// CollectProduct writes it to the database.
				return new Tables.FlowDoc("EPClientSummary",
					SdResource.GetString(System.Reflection.Assembly.GetExecutingAssembly(), "Alvovio.Diag.Products.Scripts.INFO_EPClient.xaml"),
					new ObjectName(), SdProd.ProductShortName.Client_LT.ToString());
			}
		}

		public String SfdcName { get { return _SfdcName; } }
		public String SfdcFamily { get { return "Core"; } }
		public String SfdcFamilyLTID { get { return "SfdcFamilyCore_LT"; } }

		public override ProductBrand Brand { get { return ProductBrand.ALVOVIO; } }

		/// <summary>
		/// The setter ignores assignments, so the name always stays ProductName. ShortName, Type,
		/// IsDisplayed and Source below follow the same pattern.
		/// </summary>
		public override string Name
		{
			get{ return ProductName; }
			set{}
		}

		public override string ShortName
		{
			get{ return ProductShortName; }
			set{}
		}

		public override string FamilyName
		{
			get { return EPClient._SfdcName; }
		}

		public override string ShortDisplayName
		{
			get { return "Client_LT"; }
		}

		public override ProductType Type
		{
			get { return ProductType.ENDPOINT; }
			set {}
		}

		public override bool IsDisplayed
		{
			get { return true; }
			set {}
		}

		public override System.Collections.Generic.List<string> ProductFileXml
		{
			get
			{
				List<string> prodxml = new List<string>();
				prodxml.Add("EPClient.xml");
				return prodxml;
			}
		}
		
		static Database.ProdScan.CategoryType[] AdvScanCategories = 
						new Database.ProdScan.CategoryType[] { CategoryType.EPClient };
		/// <summary>
		/// Only the 64-bit .NET host loads the UI extension assembly. A load failure is swallowed,
		/// so the scan carries on without the extension. Mono and x86 hosts get nothing.
		/// </summary>
		public override void DisplayUiExt(UiDotNetType dotNet, IEnumerable<CategoryType> categories)
		{
			switch (dotNet)
			{
				case UiDotNetType.MONO_x64:
					// Do nothing, we don't have managed code on mono
					return;

				case UiDotNetType.NET_x64:
					try
					{
						ScanUiExt.Load("EPClientUi3.dll", "Alvovio.Diag.Products.EPWizProd", this,categories);
					}
					catch (Exception)
					{}
					break;
				case UiDotNetType.NET_x86:
					break;
			}
		}

		public override System.Reflection.Assembly Assembly
		{
			get { return Assembly.GetExecutingAssembly(); }
		}

		public override ObjectName Source
		{
			get { return new ObjectName(this); }
			set {}
		}

		/// <summary>
		/// Debug logging and advanced options are offered only when the product was detected as
		/// installed.
		/// </summary>
		public override bool HasDebugLogging
		{
			get { return IsInstalled; }
		}

		public override bool HasAdvancedDebugOptions
		{
			get { return IsInstalled; }
		}

		/// <summary>
		/// Builds a fresh model from the live system on every read, so the result reflects the
		/// current settings rather than a cached copy.
		/// </summary>
		public override DebugModel CurrentDebugSettings
		{
			get 
			{ 
				EpDebugModel2 dm = new EpDebugModel2();
				dm.ReadFromSystem();
				return dm;
			}
		}

	#endregion
	#region Recognized by Diag Agent and Diag Central

		protected override ICollection<SdProdVersion> RecognizedVersions
		{
			get { return EpClientRecognizedVersions.Versions; }
		}

		/// <summary>
		/// Each entry gives the product short name, the first affected version, the last affected
		/// version, an advisory identifier, a severity and a reference. The list depends on
		/// Local.Edition, so it is only accurate once Local has been filled by collection or by
		/// Read.
		/// </summary>
		protected override ICollection<SdSecurityAdvisory> SecurityAdvisories
		{
			get 
			{
				List<SdSecurityAdvisory> sas = new List<SdSecurityAdvisory>();
				sas.Add(new SdSecurityAdvisory(EPClient.ProductShortName, "11.0.0.0", "11.0.1000.1375", "SYM09-006", (int)SAseverity.HIGH, "http://www.alvovio.com/business/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=2009&suid=20090428_01"));
				// This range is left out for the SMALL_BUSINESS edition.
				if (Local.Edition != Edition.SMALL_BUSINESS)
				{
					sas.Add(new SdSecurityAdvisory(EPClient.ProductShortName, "11.0.0.0", "12.1.4112.4156", "SYM14-013", (int)SAseverity.HIGH, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20140804_00"));
				}
				sas.Add(new SdSecurityAdvisory(EPClient.ProductShortName, "12.1.0.0", "12.1.6168.6000", "SYM15-005", (int)SAseverity.HIGH, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20150617_00"));
				sas.Add(new SdSecurityAdvisory(EPClient.ProductShortName, "12.1.0.0", "12.1.6306.6100", "SYM15-007", (int)SAseverity.HIGH, "http://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20150730_00"));
				sas.Add(new SdSecurityAdvisory(EPClient.ProductShortName, "12.1.0.0", "12.1.6608.6300", "SYM15-011", (int)SAseverity.HIGH, "https://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20151109_00"));
				sas.Add(new SdSecurityAdvisory(EPClient.ProductShortName, "12.1.0.0", "12.1.6860.6400", "SYM16-003", (int)SAseverity.HIGH, "https://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20160317_00"));
				sas.Add(new SdSecurityAdvisory(EPClient.ProductShortName, "12.1.0.0", "12.1.7004.6500", "SYM16-010", (int)SAseverity.HIGH, "https://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20160628_00"));
				// This entry also carries a patched version inside its affected range.
				sas.Add(new SdSecurityAdvisory(EPClient.ProductShortName, "12.1.0.0", "12.1.7061.6600", "SYM16-015", (int)SAseverity.HIGH, "https://www.alvovio.com/security_response/securityupdates/detail.jsp?fid=security_advisory&pvid=security_advisory&year=&suid=20160919_00") {PatchedVersion="12.1.7004.6500"});
				return sas;
			}
		}

		public override ProductDataCollectionType DataCollectionDefault
		{
			get { return ProductDataCollectionType.FIRST_MGMT_GRP; }
		}

	#endregion
		/// <summary>
		/// Tries the CurrentVersion key in the native view, then the Smc key in the WOW view, then
		/// the Smc key in the native view. It stops at the first one that yields a non-empty
		/// ProductVersion. If no location has the value, Status keeps whatever it held before.
		/// </summary>
		public override void OnInit()
		{
			List<RegistryLocation> locations = new List<RegistryLocation>()
            {
				new RegistryLocation("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion", SystemView.NATIVE),
				new RegistryLocation("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\Smc", SystemView.WOW),
				new RegistryLocation("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\Smc", SystemView.NATIVE),        
            };
			foreach (RegistryLocation regLocation in locations)
			{
				FindProductVersion(regLocation);
				if (Status == ProductStatus.INSTALLED)
				{
					break;
				}
			}

			// Sets early defaults for the silo base directory and the log directory.
			// FindLocalProduct later overwrites them during collection.
			FindSiloBaseDirOnInit();
			FindLogDirOnInit();
		}

		/// <summary>
		/// A key that is present with a non-empty ProductVersion marks the product INSTALLED. The
		/// version is copied to both this plugin and Local. Any exception while reading marks it
		/// ABSENT.
		/// </summary>
		private void FindProductVersion(RegistryLocation regLocation)
		{
			try
			{
				using (RegKey skey = RegKey.Open(regLocation.KeyPath, regLocation.SView))
				{
					if (skey != null)
					{
						string productVersion = skey.GetStringValue("ProductVersion", "");
						if (productVersion != "")
						{
							Status = ProductStatus.INSTALLED;
							this.Version = productVersion;
							Local.ProductVersion = productVersion;
						}
					}
				}
			}
			catch
			{
				Status = ProductStatus.ABSENT;
			}
		}

		/// <summary>
		/// When BASEDIR resolves, both the base directory and its parent folder are recorded.
		/// Otherwise only the silo base directory gets a fixed default path.
		/// </summary>
		private void FindSiloBaseDirOnInit()
		{
			string basedir = FromPathExpansionMapOnInit("BASEDIR", SystemView.WOW);
			if(basedir != "")
			{
				Local.Other32bitDirs["EPClient.Folder.BaseDir"] = basedir;
				Local.Other32bitDirs["EPClient.Folder.SiloBaseDir"] = this.RemoveSILOFolder(basedir);
			}
			else
			{
				//Set default
				Local.Other32bitDirs["EPClient.Folder.SiloBaseDir"] = @"C:\Program Files (x86)\Alvovio\Alvovio Endpoint Protection\";
			}
		}
		/// <summary>
		/// Cuts the path at its last backslash. For example, "C:\A\B\Silo" becomes "C:\A\B". A path
		/// with no backslash gives an empty string.
		/// </summary>
		private string RemoveSILOFolder(string path)
		{
			//This method takes SIlO Path and returns EP Path without \SILO
			int lastIndex = path.LastIndexOf('\\');
            if (lastIndex >= 0)
            {
                return path.Remove(lastIndex);
            }
			return string.Empty;
		}

		/// <summary>
		/// Uses the expanded SEPLOGDIR value, or a fixed default under ProgramData when that value
		/// is empty or unreadable.
		/// </summary>
		private void FindLogDirOnInit()
		{
			string logdir = FromPathExpansionMapOnInit("SEPLOGDIR", SystemView.WOW);
			if(logdir != "")
			{
				Local.LogDir = logdir;
			}
			else
			{
				//Set default
		    	Local.LogDir = @"C:\ProgramData\Alvovio\Alvovio Endpoint Protection\CurrentVersion\Data\Logs";
			}
		}

		/// <summary>
		/// Reads a value straight from the live registry without recording it in the database. Any
		/// failure returns an empty string.
		/// </summary>
		private string FromPathExpansionMapOnInit(String regValue, SystemView view)
		{
			string path = string.Empty;
			
			try 
			{
				using (RegKey skey = RegKey.Open("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\Common Client\\PathExpansionMap", view))
				{
					if (skey != null)
					{
						path = skey.GetStringValue(regValue, "");
						if(!string.IsNullOrEmpty(path))
						{
							// Resolves exactly one %NAME% token per pass by looking up NAME in the
							// same map recursively. For example, "%A%\Logs" with A = "C:\X"
							// becomes "C:\X\Logs". A path with two or more tokens, or a single
							// stray %, has a third % found (the stray case restarts the search at
							// index 0), so the loop stops and leaves the text as it is.
							while (path.Contains("%"))
							{
								int firstpercent = 0;
								int secondpercent = 0;
								int thirdpercent = 0;
								firstpercent = path.IndexOf('%');
								secondpercent = path.IndexOf('%', firstpercent + 1);
								thirdpercent = path.IndexOf('%', secondpercent + 1);
								if (thirdpercent == -1)
								{
									string fierstPath = path.Substring(firstpercent, secondpercent - firstpercent + 1);
									path = path.Replace(fierstPath, FromPathExpansionMapOnInit(fierstPath.Trim(new char[] { '%' }), view));
								}
								else
								{
									break;
								}
							}
						}
					}
				}
			}
			catch(Exception)
			{
				return string.Empty;
			}
			return path;
		}


		/// <summary>
		/// Filled at the start of CollectProduct. SetAVLogDir uses it for 11.0 and 12.0 releases.
		/// </summary>
		private string CommonAppDataPath;
		/// <summary>
		/// The order matters. CommonAppDataPath must exist before FindLocalProduct runs. Local must
		/// be filled before Write persists it. SetSylinkRegistryPath must store its path before
		/// SetCurrentGroup reads it. SetRIdandRVersion needs the release and edition just found.
		/// </summary>
		public override void CollectProduct()
		{
			CommonAppDataPath = GetOSVarDir(OsVarTbl.VarType.PROGRAM_DATA_DIR, "CommonApplicationData");
			CollectProductInfo();
			if ( IsInstalled )
			{
				FindLocalProduct();
				Local.Write(this);
				SetSMCRegistryPath();
				SetSylinkRegistryPath();
				SetCurrentGroup();
				SetWizProdMode();
                EpClientSummary.Write(Db);
				SetRIdandRVersion();
			}
			// These links are written whether or not the product is installed. "EP_LT" maps to
			// "EPClient.0" and "EP_SBE_LT" maps to "EPClient.1".
			new BrileRoLink(BrileRoLink.Key.PROD_PRODID, "EP_LT", EPClient.ProductShortName + ".0", (int)Brand).Write(Db);
			new BrileRoLink(BrileRoLink.Key.PROD_PRODID, "EP_SBE_LT", EPClient.ProductShortName + ".1", (int)Brand).Write(Db);

			new BrileRoLink(BrileRoLink.Key.CASE_PRODID, "EP_LT", EPClient.ProductShortName + ".0", (int)Brand).Write(Db);
			new BrileRoLink(BrileRoLink.Key.APPTYPE, "EP_LT", EPClient.ProductShortName + ".0", (int)Brand).Write(Db);
			new BrileRoLink(BrileRoLink.Key.APPTYPE, "EP_SBE_LT", EPClient.ProductShortName + ".1", (int)Brand).Write(Db);
		}

		/// <summary>
		/// If an earlier collection ran in debug wizard mode, SetWizProdMode stored the flag. Here
		/// the UI hook is re-attached before Local is rebuilt from the database.
		/// </summary>
		public override void ReadProduct()
		{
			if (DbVar.Get<bool>(Db, EpClientDisplayUiExt))
			{
				AppUi.Current.DisplayUiExt += new AppUi.DisplayUiExtEventHandler(Current_DisplayUiExt);
			}

			Local.Read(this);
			SetRIdandRVersion();
		}

		/// <summary>
		/// SetMajorRelease must run first, because the view, edition and nearly every directory
		/// choice branch on Local.MajorRelease. SetSMCSystemView must come before SetEdition, which
		/// reads ProductType under that view.
		/// </summary>
		private void FindLocalProduct()
		{
			SetMajorRelease();
			SetSMCSystemView();
			SetEdition();
			SetConfigDir();
			SetLogDir();
			SetAVLogDir();
			SetLueDataDir();
			SetAVUserLogDir();
			SetInstallScriptsDir();
			SetInstallDataDir();
			SetAppDataDir();
			SetBaseDir();
			SetDir("INSTALLDIR", "EPClient.Folder.InstallDir");
			SetDir("INSTALLDIR64", "EPClient.Folder.InstallDir64");
			SetAppDataBaseDir();
			SetDefinitionDirs();

			SetInstallLogDir();
			SetInstallDirSrtsp32();
			SetInstallDirSrtsp64();
		}

		/// <summary>
		/// Records the three ProductVersion values that OnInit probes into the database, so they
		/// are kept with the collected data. Failures are ignored, and the installed status is then
		/// copied into Local.
		/// </summary>
		private void CollectProductInfo()
		{
			RegistryCollector collect = new RegistryCollector(Db);

			try
			{
				long regid = 0;
				regid = collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion", "ProductVersion", SystemView.NATIVE);
				StRegValue.Lookup(Db, regid);
				
				regid = collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC", "ProductVersion", SystemView.WOW);
				StRegValue.Lookup(Db, regid);
				
				regid = collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC", "ProductVersion", SystemView.NATIVE);
				StRegValue.Lookup(Db, regid);
			}
			catch (Exception)
			{}

			Local.Status = Status;
		}

		/// <summary>
		/// RVersion is first taken from the recognized-version entry whose string equals Version,
		/// if one exists. RId is then chosen by major release. For SMALL_BUSINESS on 12.1 through
		/// 12.1.5, fixed RId and RVersion values replace those.
		/// </summary>
		private void SetRIdandRVersion()
		{
			SdProdVersion recognized = EpClientRecognizedVersions.Versions.Find(x => x.VersionString.Equals(Version));
			if(recognized!=null)
				RVersion=recognized.RVersion;
			switch(Local.MajorRelease)
			{
				case EPClient.MajorRelease.SEP_12_1:
				case EPClient.MajorRelease.SEP_12_1_2:
				case EPClient.MajorRelease.SEP_12_1_3:
				case EPClient.MajorRelease.SEP_12_1_4:
					if(EPClient.Local.Edition == EPClient.Edition.SMALL_BUSINESS)
					{
						RId = 55357;
						RVersion = 60465;
					}
					else
					{
						RId = 54619;
					}
					break;
				case EPClient.MajorRelease.SEP_12_1_5:
					if(EPClient.Local.Edition == EPClient.Edition.SMALL_BUSINESS)
					{
						RId = 55357;
						RVersion = 63593;
					}
					else
					{
						RId = 54619;
					}
					break;
				case EPClient.MajorRelease.SEP_12_1_6:
					RId = 54619;
					break;
				case EPClient.MajorRelease.SEP_14:
				default:
					RId = 54619;
					break;
			}
		}

		/// <summary>
		/// Matches by string prefix in order. For example, "12.1.6608.6300" starts with "12.1.6"
		/// and becomes SEP_12_1_6. Any version matching no prefix, including "14.2.1", falls
		/// through to SEP_14. Only members SEP_11_0 through SEP_14 are ever assigned here.
		/// </summary>
		private void SetMajorRelease()
		{
			if (Version.StartsWith("11.0"))
			{
				Local.MajorRelease = MajorRelease.SEP_11_0;
			}
			else if (Version.StartsWith("12.0"))
			{
				Local.MajorRelease = MajorRelease.SEP_12_0;
			}
			else if (Version.StartsWith("12.1.0") || Version.StartsWith("12.1.1"))
			{
				Local.MajorRelease = MajorRelease.SEP_12_1;
			}
			else if (Version.StartsWith("12.1.2"))
			{
				Local.MajorRelease = MajorRelease.SEP_12_1_2;
			}
			else if (Version.StartsWith("12.1.3"))
			{
				Local.MajorRelease = MajorRelease.SEP_12_1_3;
			}
			else if (Version.StartsWith("12.1.4"))
			{
				Local.MajorRelease = MajorRelease.SEP_12_1_4;
			}
			else if (Version.StartsWith("12.1.5"))
			{
				Local.MajorRelease = MajorRelease.SEP_12_1_5;
			}
			else if (Version.StartsWith("12.1.6") || Version.StartsWith("12.1.7"))
			{
				Local.MajorRelease = MajorRelease.SEP_12_1_6;
			}
			else
			{
				Local.MajorRelease = MajorRelease.SEP_14;
			}
		}

		/// <summary>
		/// SEP_12_1 and SEP_12_1_2 read their SMC values from the native registry view. Every other
		/// release uses the WOW view.
		/// </summary>
		private void SetSMCSystemView()
		{
			RegistryCollector collect = new RegistryCollector(Db);

			switch (Local.MajorRelease)
			{
				case MajorRelease.SEP_12_1:
				case MajorRelease.SEP_12_1_2:
						Local.SMCSystemView = SystemView.NATIVE;
						break;
				default:
						Local.SMCSystemView = SystemView.WOW;
						break;
			}
		}

		/// <summary>
		/// Collects the BASEDIR path-expansion value and returns its raw text. SetEdition looks for
		/// a cloud marker in that path. It returns an empty string when the value cannot be
		/// collected.
		/// </summary>
		private string CollectCloudEdition()
		{
			string edition = string.Empty;
			try
			{
				RegistryCollector collect = new RegistryCollector(Db);
				long varid = collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\Common Client\\" + "PathExpansionMap", "BASEDIR", SystemView.WOW);
				StRegValue value = StRegValue.Lookup(Db, varid);
				edition = value.Value;
			}
			catch (Exception)
			{}

			return edition;
		}

		/// <summary>
		/// Releases 11.0 and 12.0 map straight to a fixed edition. Releases 12.1 to 12.1.5 check
		/// for cloud first and then the ProductType value. 12.1.6 checks for cloud and then the
		/// ReducedSize flag. SEP_14 uses its own flags. A release with no case keeps the edition it
		/// already had. The result is always written as a label at the end.
		/// </summary>
		private void SetEdition()
		{
			switch (Local.MajorRelease)
			{
				case MajorRelease.SEP_11_0:
					Local.Edition = Edition.ENTERPRISE;
					break;
				case MajorRelease.SEP_12_0:
					Local.Edition = Edition.SMALL_BUSINESS;
					break;
				case MajorRelease.SEP_12_1:
				case MajorRelease.SEP_12_1_2:
				case MajorRelease.SEP_12_1_3:
				case MajorRelease.SEP_12_1_4:
				case MajorRelease.SEP_12_1_5:
					// First try to determine if it's the Cloud edition
					string cloudEdition = CollectCloudEdition();
					if (!string.IsNullOrEmpty(cloudEdition))
					{
						// Only the all-lowercase and all-uppercase forms of "cloud" in the base
						// path are recognized.
						if (cloudEdition.Contains("cloud") || cloudEdition.Contains("CLOUD"))
						{
							Local.Edition = Edition.CLOUD;
							break;
						}
					}

					// Look for the product type indicating Enterprise vs SBE
					RegistryCollector collect = new RegistryCollector(Db);
					StRegValue value;
					string productType = string.Empty;
					try
					{
						long regid = collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC\\Common", "ProductType", Local.SMCSystemView);
						value = StRegValue.Lookup(Db, regid);
						productType = value.Value;
					}
					catch { }

					// A ProductType containing "sepe" means enterprise and one containing "sepsb"
					// means small business. An empty or unrecognized type means UNKNOWN.
					if (string.IsNullOrEmpty(productType)) { Local.Edition = Edition.UNKNOWN; }
					else if (productType.Contains("sepe")) { Local.Edition = Edition.ENTERPRISE; }
					else if (productType.Contains("sepsb")) { Local.Edition = Edition.SMALL_BUSINESS; }
					else { Local.Edition = Edition.UNKNOWN; }
					break;
				case MajorRelease.SEP_12_1_6:

					string cloudEdition6 = CollectCloudEdition();
					if (!string.IsNullOrEmpty(cloudEdition6))
					{
						if (cloudEdition6.Contains("cloud") || cloudEdition6.Contains("CLOUD"))
						{
							Local.Edition = Edition.CLOUD;
							break;
						}
					}

					RegistryCollector collect6 = new RegistryCollector(Db);
					StRegValue value6;
					bool rsize = false;
					try
					{
						long regid = collect6.CollectValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection", "ReducedSize", SystemView.NATIVE);
						value6 = StRegValue.Lookup(Db, regid);
						rsize = value6.BoolValue;
					}
					catch
					{
						Local.Edition = Edition.UNKNOWN;
					}

					if (rsize)
					{
						Local.Edition = Edition.ENTERPRISEREDUCED;
					}
					else
					{ 
						Local.Edition = Edition.ENTERPRISE;
					}
					break;
				case MajorRelease.SEP_14:
					SetEdition14Plus();
					break;
			}
			SetDbVarEdition();
		}

		/// <summary>
		/// Combines the two flags. ReducedSize alone gives ENTERPRISEREDUCED. DarkNetwork alone
		/// gives DARKNETWORK. Neither flag gives ENTERPRISE.
		/// </summary>
		private void SetEdition14Plus()
		{
			RegistryCollector collect = new RegistryCollector(Db);
			StRegValue value;

			bool isRSize = false;
			bool isDarkNetwork = false;
			try
			{
				long regid = collect.CollectValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection", "ReducedSize", SystemView.NATIVE);
				value = StRegValue.Lookup(Db, regid);
				isRSize = value.BoolValue;

				regid = collect.CollectValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection", "DarkNetwork", SystemView.NATIVE);
				value = StRegValue.Lookup(Db, regid);
				isDarkNetwork = value.BoolValue;

			}
			catch
			{
				Local.Edition = Edition.UNKNOWN;
			}

			if (isRSize && !isDarkNetwork)
			{
				Local.Edition = Edition.ENTERPRISEREDUCED;
				return;
			}
			if (!isRSize)
			{
				if (isDarkNetwork)
				{ 
					Local.Edition = Edition.DARKNETWORK;
					return;
				}
			}
			if (!isRSize && !isDarkNetwork)
			{
				Local.Edition = Edition.ENTERPRISE;
			}
		}

		/// <summary>
		/// Turns the edition into the localized label key stored under "EPClient.ProductEdition".
		/// Any unlisted value falls back to the unknown label.
		/// </summary>
		private void SetDbVarEdition()
		{
			switch (Local.Edition)
			{
				case Edition.ENTERPRISE:
					DbVar.Set<string>(Db, "EPClient.ProductEdition", "EnterPriseEdition_LT");
					break;
				case Edition.ENTERPRISEREDUCED:
					DbVar.Set<string>(Db, "EPClient.ProductEdition", "EnterPriseReducedEdition_LT");
					break;
				case Edition.SMALL_BUSINESS:
					DbVar.Set<string>(Db, "EPClient.ProductEdition", "SmallBusinessEdition_LT");
					break;
				case Edition.CLOUD:
					DbVar.Set<string>(Db, "EPClient.ProductEdition", "CloudEdition_LT");
					break;
				case Edition.DARKNETWORK:
					DbVar.Set<string>(Db, "EPClient.ProductEdition", "DarkNetworkEdition_LT");
					break;
				case Edition.UNKNOWN:
				default:
					DbVar.Set<string>(Db, "EPClient.ProductEdition", "UnknownType_LT");
					break;
			}
		}

		/// <summary>
		/// MajorRelease 0 is SEP_11_0, the first enum member, so this branch covers 11.0 and 12.0.
		/// Those releases use the directory recorded for the SAVCE installed-app entry. Later
		/// releases expand SEPCONFIGDIR. A failure stores an empty string.
		/// </summary>
		private void SetConfigDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease == 0 || Local.MajorRelease == EPClient.MajorRelease.SEP_12_0)
                {
                    IDirectoryInfo info = Os.DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\InstalledApps", "SAVCE");
                    tmp = info.NativePath;
                }
                else
                {
                    tmp = FromPathExpansionMap("SEPCONFIGDIR", SystemView.WOW);
                }

            }
            catch (Exception)
            {
            }
			Local.ConfigDir = tmp;
		}

		/// <summary>
		/// This replaces the LogDir default that OnInit set. If the lookup fails, the stored value
		/// becomes an empty string.
		/// </summary>
		private void SetLogDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease == 0 || Local.MajorRelease == EPClient.MajorRelease.SEP_12_0)
                {
                    IDirectoryInfo info = Os.DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\InstalledApps", "SAVCE");
                    tmp = info.NativePath;
                }
                else
                {
                    tmp = FromPathExpansionMap("SEPLOGDIR", SystemView.WOW);
                }
            }
            catch (Exception)
            {
            }
			Local.LogDir = tmp;
		}

		private void SetAVLogDir()
		{
			string tmp = "";
			try 
			{
				if (Local.MajorRelease == 0 || Local.MajorRelease == EPClient.MajorRelease.SEP_12_0)
				{
					// Path.Combine returns just the relative part when CommonAppDataPath is empty,
					// as it is after a failed OS lookup.
					tmp = Path.Combine(CommonAppDataPath, @"Alvovio\Alvovio Endpoint Protection\Logs");
				}
				else
				{
					tmp = FromPathExpansionMap("SAVLOGDIR", SystemView.WOW);
				}
			}
            catch (Exception)
            {
            }
			Local.AVLogDir = tmp;
		}

		/// <summary>
		/// Unlike SetConfigDir, this one and the setters like it leave the Local field untouched on
		/// 11.0 or 12.0, or when the lookup fails.
		/// </summary>
		private void SetLueDataDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease != 0 && Local.MajorRelease != EPClient.MajorRelease.SEP_12_0) // only for SEP 12.1 and beyond
                {
                    tmp = FromPathExpansionMap("LueData", SystemView.WOW);
					Local.LueDataDir = tmp;
                }
            }
            catch (Exception)
            {
            }
		}

		private void SetAVUserLogDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease != 0 && Local.MajorRelease != EPClient.MajorRelease.SEP_12_0) // only for SEP 12.1 and beyond
                {
                    tmp = FromPathExpansionMap("SAVUSERLOGDIR", SystemView.WOW);
					Local.AVUserLogDir = tmp;
                }
            }
            catch (Exception)
            {
            } 
		}

		private void SetInstallScriptsDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease != 0 && Local.MajorRelease != EPClient.MajorRelease.SEP_12_0) // only for SEP 12.1 and beyond
                {
					tmp = FromPathExpansionMap("SEPINSTALLSCRIPTSDIR", SystemView.WOW);
					Local.InstallScriptsDir = tmp;
                }
            }
            catch (Exception)
            {
            }
		}

		private void SetInstallDataDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease != 0 && Local.MajorRelease != EPClient.MajorRelease.SEP_12_0) // only for SEP 12.1 and beyond
                {
					tmp = FromPathExpansionMap("SEPINSTALLDATADIR", SystemView.WOW);
					Local.InstallDataDir = tmp;
                }
            }
            catch (Exception)
            {
            } 
		}

		private void SetAppDataDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease != 0 && Local.MajorRelease != EPClient.MajorRelease.SEP_12_0) // only for SEP 12.1 and beyond
                {
					tmp = FromPathExpansionMap("APPDATA", SystemView.WOW);
					Local.AppDataDir = tmp;
                }
            }
            catch (Exception)
            {
            } 
		}
	
		/// <summary>
		/// On 12.1 and later, a non-empty BASEDIR is also registered as a minidump search path. Its
		/// parent folder is stored as the silo base directory; for example, "C:\A\B\Bin" gives
		/// "C:\A\B". On older releases only BaseDir is set, and the silo entry from OnInit stays.
		/// </summary>
		public void SetBaseDir()
		{
			try
			{
				string directory = string.Empty;
                string tempdir = string.Empty;
                if (Local.MajorRelease == 0 || Local.MajorRelease == EPClient.MajorRelease.SEP_12_0) // only for SEP 12.0 or less
                {
                    IDirectoryInfo info = Os.DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\InstalledApps", "SAVCE");
					directory = info.NativePath;
                }
                else
                {
					directory = FromPathExpansionMap("BASEDIR", SystemView.WOW); //Path would be EP/SILO/BIN
					if(!string.IsNullOrEmpty(directory))
					{
						ScProcessAll.AddMinidumpPath(Db, directory, true);
					}
					//Set Path for Silo in Local
					tempdir = directory;
					int lastIndex = tempdir.LastIndexOf('\\');
					if (lastIndex >= 0)
                    {
                        tempdir = directory.Remove(lastIndex);
                    }
					Local.Other32bitDirs["EPClient.Folder.SiloBaseDir"] = tempdir;
                }
				Local.Other32bitDirs["EPClient.Folder.BaseDir"] = directory;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Resolves a path-expansion name and stores it under the given key in Other32bitDirs,
		/// returning the same string. It returns null only if storing throws.
		/// </summary>
		public string SetDir(string pathmap, string id)
		{
			try
            {
				string directory = FromPathExpansionMap(pathmap, SystemView.WOW);
				Local.Other32bitDirs[id] = directory;
				return directory;
			}
			catch
			{
			}
            return null;
		}

		/// <summary>
		/// The parent folder of APPDATABASE becomes the silo app-data base. For example,
		/// "C:\P\Data\Silo" gives "C:\P\Data". An APPDATABASE with no backslash is stored unchanged
		/// in both fields.
		/// </summary>
		private void SetAppDataBaseDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease != 0 && Local.MajorRelease != EPClient.MajorRelease.SEP_12_0) // only for SEP 12.1 and beyond
                {
					tmp = FromPathExpansionMap("APPDATABASE", SystemView.WOW);
					Local.AppDataBaseDir = tmp;
					//Set Silo App Data Base dir
					int lastIndex = tmp.LastIndexOf('\\');
					if (lastIndex >= 0)
					{
						tmp = tmp.Remove(lastIndex);
					}
					Local.SiloAppDataBaseDir = tmp;
                }
            }
            catch (Exception)
            {
            } 
		}

		/// <summary>
		/// Older releases read the virus and IPS definition folders from installed-app registry
		/// values, and only when those values are present. Newer releases append "\Definitions" to
		/// DEFINITIONSROOT. For example, "D:\R" gives "D:\R\Definitions" and a common virus-defs
		/// folder of "D:\R\Definitions\VirusDefs". The common entry is always written, empty if
		/// nothing was found.
		/// </summary>
		private void SetDefinitionDirs()
		{
			string tmp = "";
			long id;
			
			string commonVirusDefs = string.Empty;
			RegistryCollector collect = new RegistryCollector(Db);

			try
			{
				if (Local.MajorRelease == 0 || Local.MajorRelease == EPClient.MajorRelease.SEP_12_0) //only for 12.0 or less
				{
					id = collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\InstalledApps", "AVENGEDEFS", SystemView.NATIVE);
					StRegValue value = StRegValue.Lookup(Db, id);
					if (value.IsPresent())
					{
						tmp = value.ExpandedValue;
						Local.DefinitionDir = tmp;
						commonVirusDefs = tmp;
					}

					id= collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\InstalledApps", "SyvenorData-cndcipsdefs", SystemView.NATIVE);
					value = StRegValue.Lookup(Db, id);
					if (value.IsPresent())
					{
						tmp = value.ExpandedValue;
						Local.IPSDefinitionDir = tmp;
					}
				}
                else
                {
                    tmp = FromPathExpansionMap("DEFINITIONSROOT", SystemView.WOW) + "\\Definitions"; 
                    Local.DefinitionsRootDir = tmp;
					commonVirusDefs = tmp + "\\VirusDefs";
                }
            }
            catch (Exception)
            {
            }
			Local.Other32bitDirs["EPClient.Folder.CommonVirusDefsDir"] = commonVirusDefs;
		}

		private void SetInstallLogDir()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease != 0 && Local.MajorRelease != EPClient.MajorRelease.SEP_12_0) // only for SEP 12.1 and beyond
                {
					tmp = FromPathExpansionMap("SEPINSTALLLOGDIR", SystemView.WOW);
					Local.InstallLogDir= tmp;
                }
            }
            catch (Exception)
            {
            } 
		}

		/// <summary>
		/// Reads CurLocation from the native view first and falls back to the WOW view, recording
		/// which SMC key path held it. "managed" and "default", compared case-insensitively, get
		/// the localized-text suffix. Other locations are stored as they are. If neither view has
		/// the value, nothing is written.
		/// </summary>
		private void SetSMCRegistryPath()
		{
			RegistryCollector collect = new RegistryCollector(Db);
			try
			{
				long sval = collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC", "CurLocation", SystemView.NATIVE);
				StRegValue ident = StRegValue.Lookup(Db, sval);
				if (!ident.IsPresent())
				{
					sval = collect.CollectValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC", "CurLocation", SystemView.WOW);
					ident = StRegValue.Lookup(Db, sval);
					if (ident.IsPresent())
					{
						DbVar.Set<string>(Db, "EPClient.SMC.PrimaryRegPath", "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Alvovio\\Alvovio Endpoint Protection\\SMC", new ObjectName(this));
						DbVar.Set<string>(Db, "EPClient.Policy.Location", ident.Value, new ObjectName(this));
						// Add the _LT column to variable value
						if(ident.Value.ToLower() == "managed")
						{
							DbVar.Set<string>(Db, "EPClient.Policy.LocationLT", LtString.AppendLT(ident.Value), new ObjectName(this));
						}
						else if(ident.Value.ToLower() == "default")
						{
							DbVar.Set<string>(Db, "EPClient.Policy.LocationLT", LtString.AppendLT(ident.Value), new ObjectName(this));
						}
						else
						{
							DbVar.Set<string>(Db, "EPClient.Policy.LocationLT", ident.Value, new ObjectName(this));
						}
					}
				}
				else
				{
					DbVar.Set<string>(Db, "EPClient.SMC.PrimaryRegPath", "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\SMC", new ObjectName(this));
					DbVar.Set<string>(Db, "EPClient.Policy.Location", ident.Value, new ObjectName(this));
					// Add the _LT column to variable value
					if(ident.Value.ToLower() == "managed")
					{
						DbVar.Set<string>(Db, "EPClient.Policy.LocationLT", LtString.AppendLT(ident.Value), new ObjectName(this));
					}
					else if(ident.Value.ToLower() == "default")
					{
						DbVar.Set<string>(Db, "EPClient.Policy.LocationLT", LtString.AppendLT(ident.Value), new ObjectName(this));
					}
					else
					{
						DbVar.Set<string>(Db, "EPClient.Policy.LocationLT", ident.Value, new ObjectName(this));
					}
				}
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Collects the whole Sylink key, native view first and then the WOW view, and stores the
		/// path where it exists. If neither view has the key, an empty path is stored.
		/// </summary>
		private void SetSylinkRegistryPath()
		{
			RegistryCollector collect = new RegistryCollector(Db);
			StRegKey syLinkkey;
			string regpath = string.Empty;
			try
			{
                long sval = collect.CollectKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC\SYLINK\Sylink", SystemView.NATIVE, ScRegKey.CollectType.AllDepth, false);
				syLinkkey = StRegKey.Lookup(Db, sval);
				if (!syLinkkey.Exists)
				{
					sval = collect.CollectKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC\SYLINK\Sylink", SystemView.WOW, ScRegKey.CollectType.AllDepth, false);
					syLinkkey = StRegKey.Lookup(Db, sval);
					if (syLinkkey.Exists)
					{
						regpath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Alvovio\Alvovio Endpoint Protection\SMC\SYLINK\Sylink";
					}
				}
				else
				{
					regpath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\SMC\SYLINK\Sylink";
				}
				DbVar.Set<string>(Db, "EPClient.Sylink.PrimaryRegPath", regpath, new ObjectName(this));
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Depends on the path stored by SetSylinkRegistryPath. An empty CurrentGroup is recorded
		/// as the self-managed label.
		/// </summary>
		private void SetCurrentGroup()
		{
			RegistryCollector collect = new RegistryCollector(Db);
			StRegValue currentgroup;
			string primaryregpath = DbVar.Get<string>(Db, "EPClient.Sylink.PrimaryRegPath");
			try
			{
				long sval = collect.CollectValue(primaryregpath, "CurrentGroup", SystemView.NATIVE);
				currentgroup = StRegValue.Lookup(Db, sval);
				if (!string.IsNullOrEmpty(currentgroup.Value))
				{
					DbVar.Set<string>(Db, "EPClient.Policy.CurrentGroup", currentgroup.Value, new ObjectName(this));
				}
				else
				{
					DbVar.Set<string>(Db, "EPClient.Policy.CurrentGroup", "EPClient_Policy_SelfManaged_LT", new ObjectName(this));
				}
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Older releases take the directory of the SRTSP installed-app entry, and newer ones
		/// expand INSTALLDIR. The result is always stored, empty on failure. SetInstallDirSrtsp64
		/// below does the same with INSTALLDIR64.
		/// </summary>
		private void SetInstallDirSrtsp32()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease == 0 || Local.MajorRelease == EPClient.MajorRelease.SEP_12_0) // only for SEP 12.0 or less
                {
                    IDirectoryInfo info = Os.DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\InstalledApps", "SRTSP");
                    tmp = info.NativePath;
                }
                else
                {
					tmp = tmp = FromPathExpansionMap("INSTALLDIR", SystemView.WOW);
                }

            }
            catch (Exception)
            {
            }
			Local.Other32bitDirs["EPClient.Folder.InstallDirSrtsp32"] = tmp;
		}

		private void SetInstallDirSrtsp64()
		{
			string tmp = "";
            try
            {
                if (Local.MajorRelease == 0 || Local.MajorRelease == EPClient.MajorRelease.SEP_12_0) // only for SEP 12.0 or less
                {
                    IDirectoryInfo info = Os.DirectoryInfo.LookupFromRegistryValue(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\InstalledApps", "SRTSP");
                    tmp = info.NativePath;
                }
                else
                {
					tmp = tmp = FromPathExpansionMap("INSTALLDIR64", SystemView.WOW);
                }

            }
            catch (Exception)
            {
            }
			Local.Other32bitDirs["EPClient.Folder.InstallDirSrtsp64"] = tmp;
		}

		// IAutofixProductPlugin interface
		public IAutofixHandler LookupFix(string id)
		{
			switch (id)
			{
				case "RHC_SystemDateTime":
					return new RHC_SystemDateTime.Autofix(false);
				case "DisableAutoRun":
					return new AutoRunBP.AutoFix(false);
			}
			return null;
		}

		private void SetWizProdMode()
		{
			if (App.Current.CmdLine.IsCmdLineOption(CmdLineOption.NoRun))
			{
			// Make sure that nothing hooks into UI when only trying to update its content
				return;
			}
			// Besides hooking the UI now, this stores the flag so a later ReadProduct re-attaches
			// the same handler.
			if (App.Current.CmdLine.IsDebugWizardMode())
			{
				AppUi.Current.DisplayUiExt += new AppUi.DisplayUiExtEventHandler(Current_DisplayUiExt);
				DbVar.Set<bool>(Db, EpClientDisplayUiExt, true);
				AppUi.Current.Displayed = AppUi.UiType.DEBUG_WIZARD;
			}
		}

		/// <summary>
		/// Returns an empty string when the OS variable table has no usable value or the lookup
		/// throws.
		/// </summary>
		private string GetOSVarDir(OsVarTbl.VarType type, string varName)
		{
			string dir = "";
            try
            {
                dir = OsVarTbl.Get<string>(Db, type, varName);
            }
            catch (Exception)
            {
            }

			return dir;
		}

		/// <summary>
		/// Same token expansion as FromPathExpansionMapOnInit, but each value is read through the
		/// collector, so it is also recorded in the database. Nested tokens are resolved in the
		/// loop rather than by recursion. On an exception it returns whatever path held at that
		/// moment, which can be empty or partly expanded.
		/// </summary>
		private string FromPathExpansionMap(String regValue, SystemView view)
		{
			string path = string.Empty;
			try 
			{
				StRegValue spath = StRegValue.CollectValueOf(Db, "HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\Alvovio Endpoint Protection\\CurrentVersion\\Common Client\\PathExpansionMap", regValue, view);
				path = spath.ExpandedValue; //Use ExpandedValue as systemvars may be there in repository
				while (path.Contains("%"))
				{
					int firstpercent = 0;
					int secondpercent = 0;
					int thirdpercent = 0;
					firstpercent = path.IndexOf('%');
					secondpercent = path.IndexOf('%', firstpercent + 1);
					thirdpercent = path.IndexOf('%', secondpercent + 1);
					if (thirdpercent == -1)
					{
						string fierstPath = path.Substring(firstpercent, secondpercent - firstpercent + 1);
						spath = StRegValue.CollectValueOf(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Alvovio Endpoint Protection\CurrentVersion\Common Client\PathExpansionMap", fierstPath.Trim(new char[] { '%' }), view);
						path = path.Replace(fierstPath, spath.ExpandedValue);
					}
					else
					{
						break;
					}
				}
			}
			catch(Exception)
			{
				//Suppress
			}
			return path;
		}
		#region Advanced Debug Options

		/// <summary>
		/// Event version of DisplayUiExt. It copies the categories the user checked into a new list
		/// before loading the 64-bit extension.
		/// </summary>
		void Current_DisplayUiExt(UiDotNetType dotNet, UiProductScans uiProductScan)
		{
			switch (dotNet)
			{
				case UiDotNetType.MONO_x64:
					// Do nothing, we don't have managed code on mono
					return;

				case UiDotNetType.NET_x64:
					try
					{
						ScanUiExt.Load("EPClientUi3.dll", "Alvovio.Diag.Products.EPWizProd", this, new List<CategoryType>(uiProductScan.Checked));
					}
					catch (Exception)
					{}
					break;
				case UiDotNetType.NET_x86:
					break;
			}
		}

		/// <summary>
		/// Builds the advanced debug options view model from the same extension assembly the UI
		/// hooks load.
		/// </summary>
		public override IAdvancedDebugOptionsUi CreateAdvancedDebugOptionsUi()
		{
			return CreateUi<IAdvancedDebugOptionsUi>("EPClientUi3.dll", "Alvovio.Diag.Products.AdvDebugOptsVM");
		}

		#endregion
	}
}
