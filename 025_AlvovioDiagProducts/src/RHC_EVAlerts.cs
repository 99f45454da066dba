/*
 * Builds a health report of alerts for an installation from data gathered earlier into the scan
 * database, from registry lookups, and from the live IIS 7 configuration. Run opens a transaction
 * and turns each stored key-value row into a report test. It then calls the mailbox, registry,
 * memory and IIS helpers in that order, choosing the IIS 6 or IIS 7 checks by the recorded IIS
 * version. Each helper adds a test only when it finds a problem, and clears the shared bNoTests
 * flag when it does. If nothing was added, Run adds one Ok test saying there are no alerts.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.WinApi.IIS7;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using IISDir = Alvovio.Diag.Tables.IISDir;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
	//------------------------------------------------------------------------
	// DECLARATION : RHC_EVAlerts
	//------------------------------------------------------------------------
	public class RHC_EVAlerts : Reporter
	{
		/// <summary>
		/// Set true at the start of Run and cleared by any step that adds a test. Run reads it last
		/// to decide on the no-alerts test, so any new check that adds a test must also clear it.
		/// </summary>
		private bool		bNoTests;
		// The vault web applications whose IIS directories both the IIS6 and the IIS7 checks read.
		private static readonly object[] EvWebApplications = { "EnterpriseVault", "EVAnon", "EnterpriseVaultDomino",
			"MonitoringWebApp", "EVBAAdmin", "EVBADiscovery", "EVIndexing", "FSAReporting" };
		//------------------------------------------------------------------------
		// ShortName
		//------------------------------------------------------------------------
		public override string ShortName
		{
			get
			{
				// The same code that Run uses as the Product filter for the key-value lookup.
				return "EV";			
			}
		}
		//------------------------------------------------------------------------
		// Category
		//------------------------------------------------------------------------
		public override CategoryType Category
		{
			get
			{
				return CategoryType.ConfigurationManagement; 
			}
		}
		//------------------------------------------------------------------------
		// Overview
		//------------------------------------------------------------------------
		public override string Overview
		{
			get
			{
				// Both Overview and Problem return an empty string for this reporter.
				string overview = "";
				return overview;
			}
		}
		//------------------------------------------------------------------------
		// Problem
		//------------------------------------------------------------------------
		public override string Problem
		{
			get
			{
				string problem = "";
				return problem;
			}
		}
		//------------------------------------------------------------------------
		// Title
		//------------------------------------------------------------------------
		public override string Title
		{
			get
			{
				// Returns a localization key, not display text. The Ok title is used only when the
				// overall Status is Ok; any other status gets the error title.
				if (Status == SdRptTbl.StatusType.Ok)
					return "RHC_EVAlerts_TitleOk_LT";
				else
					return "RHC_EVAlerts_TitleErr_LT";
			}
		}
		//------------------------------------------------------------------------
		// RptKbList
		//------------------------------------------------------------------------
		public override List<RptKb> RptKbList
		{
			get
			{
				List<RptKb>	rptKbList	= new List<RptKb>();
				RptKb		rptKb;

				// One knowledge-base entry is attached whatever the status, and a new list is
				// built on each read.
				rptKb						= NewKb("RHC_EVAlerts_KBTitle1_LT", 0, "", "DOC7427");
				rptKbList.Add(rptKb);
				return rptKbList;
			}
		}

		//------------------------------------------------------------------------
		// Run
		//------------------------------------------------------------------------
		public override SdCmdTbl.Status Run()
		{
            // The transaction is ended on both the success path and the exception path, so each
            // return below follows a TransactionEnd.
            Sql.TransactionBegin(Db);
			try 
			{
				// The progress mode is indeterminate, and no step below reports progress against
				// the 100.
				App.Current.ProgressSubItem.Reset(ProgressModeType.Indeterminate, 
					"RHC_EVAlerts_Progrss_LT", 100);

				// Start as if nothing will be reported. The key-value branch and each helper clear
				// this when they add a test.
				bNoTests = true;
				SqlWhere where = new SqlWhere();
				where.And(SdKeyValueTbl.LookupName,	SqlWhere.Operator.Equal, "EVAlerts");
				where.And(SdKeyValueTbl.Product,	SqlWhere.Operator.Equal, "EV");
				// Reads rows stored earlier under lookup name EVAlerts for product EV; each one
				// becomes a test as it stands.
				ICollection<SdKeyValue> listKeyValues = SdKeyValue.LookupList(Db, where);
				// A null or empty result leaves bNoTests true, so the no-alerts test can still be
				// added at the end.
				if (listKeyValues == null || listKeyValues.Count <= 0)
				{
					bNoTests = true;
				}
				else 
				{
					bNoTests = false;
					foreach(SdKeyValue keyValue in listKeyValues)
					{
						// Key and Value become the test name and text. The stored status is mapped
						// by ConvertStatus, so a row with status None shows as Error.
						AddTest(new RptTestSingleCol(keyValue.Key,
							ConvertStatus(keyValue.Status), keyValue.Value));
					}
				}

				// Each helper catches and logs its own exceptions, so a failure in one still lets
				// the later ones run.
				AddExchangeMbxAlert();

				AddRegKeyAlert();

				AddMemoryAlerts();

				// IIS checks run only when IIS is recorded as installed.
				if (SdProd.IsInstalled(Db, "MsftIIS"))
				{
					var iisVer = new SdVersion(SdVersion.Type.Dotted, SdProd.GetVersion(Db, "MsftIIS"));
					// Dotted comparison: a recorded 6.0 is Less than 7.0 and takes the IIS 6
					// checks, while 7.0 or 7.5 takes the IIS 7 checks.
					if (iisVer.CompareTo("7.0") == SdVersion.Result.Less)
					{
						AddIIS6Alerts();
					}
					else
					{
						AddIIS7Alerts();
					}
				}

				// True here only if no key-value row was found and no helper added a test.
				if ( bNoTests )
				{
					AddTest(new RptTestSingleCol("EVNoAlerts", SdRptTbl.StatusType.Ok, "RHC_NOEVAlerts_LT"));		// loc
				}

                Sql.TransactionEnd(Db);
				return SdCmdTbl.Status.Ok;
			}
			catch(Exception e) 
			{
				// Reached by failures not caught inside a helper, such as in the key-value lookup
				// or the IIS version read. The message is logged, the transaction is closed and
				// the run ends as Aborted.
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
				Sql.TransactionEnd(Db);
				
				return SdCmdTbl.Status.Aborted;
			} 
		}

		//------------------------------------------------------------------------
		// ConvertStatus
		//------------------------------------------------------------------------
		private SdRptTbl.StatusType ConvertStatus(SdKeyValueTbl.Status status)
		{
			// Maps a stored key-value status to a report status. None counts as Error, and any
			// value not listed falls through to Information.
			switch (status) 
			{
				case SdKeyValueTbl.Status.None:  
					return SdRptTbl.StatusType.Error ;
				case SdKeyValueTbl.Status.Warning: 
					return SdRptTbl.StatusType.Warning ;
				case SdKeyValueTbl.Status.Ok:
					return SdRptTbl.StatusType.Ok;
			}
			return SdRptTbl.StatusType.Information ;
		}

		//------------------------------------------------------------------------
		// AddExchangeMbxAlert
		//------------------------------------------------------------------------
		private void AddExchangeMbxAlert()
		{
			try 
			{
				// The total count only gates the first alert; the two filtered counts below are
				// checked independently of each other.
				int totalRowCnt = Sql.ExecuteScalar<int>(Db, "SELECT COUNT(*) FROM dbo_ExchangeMailboxEntry");
				// Counts entries with a non-empty PolicyTargetGroupEntryId and ExchangeMbxType 1
				// whose MbxExchangeState and MbxArchivingState are both 0.
				int provisionedRowCnt = Sql.ExecuteScalar<int>(Db, "SELECT COUNT(*) FROM dbo_ExchangeMailboxEntry " +
					"WHERE PolicyTargetGroupEntryId <>'' AND ExchangeMbxType = 1 AND MbxExchangeState = 0 " + 
					"AND MbxArchivingState = 0");
				// provisionedRowCnt counts rows of the same table, so it can only be above 0 when
				// totalRowCnt is too.
				if ( totalRowCnt > 0 && provisionedRowCnt > 0 )
				{
					AddTest(new RptTestSingleCol("ExchMbxNotEnabled", SdRptTbl.StatusType.Warning,
						LtString.Format("RHC_ExchMbxNotEnabled_LT", provisionedRowCnt)));
					bNoTests    = false;
				}
				// Uses the same type and state filter but with an empty PolicyTargetGroupEntryId
				// and no archiving-state condition. It reports under the same test name,
				// ExchMbxNotEnabled, with a different message.
				int notProvisionedRowCnt = Sql.ExecuteScalar<int>(Db, "SELECT COUNT(*) FROM dbo_ExchangeMailboxEntry " +
					"WHERE PolicyTargetGroupEntryId ='' AND ExchangeMbxType = 1 AND MbxExchangeState = 0");
				if ( notProvisionedRowCnt > 0 )
				{
					AddTest(new RptTestSingleCol("ExchMbxNotEnabled", SdRptTbl.StatusType.Warning,
						LtString.Format("RHC_ExchMbxNotProvisioned_LT", notProvisionedRowCnt)));
					bNoTests    = false;
				}
			}
			catch ( Exception e )
			{
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
			}
		}

		//------------------------------------------------------------------------
		// AddIIS6Alerts
		//------------------------------------------------------------------------
		private void AddIIS6Alerts()
		{
			try 
			{
				// EV iis properties
				SqlWhere iissqlwhere;
				ICollection<IISDir> iislistdir;
				// Only directory rows whose name is in EvWebApplications are read. If none exist,
				// the method returns without adding anything.
				iissqlwhere = new SqlWhere(IISDirTbl.Name,
					SqlWhere.Operator.In, EvWebApplications);
				iislistdir = IISDir.LookupList(Db,iissqlwhere);
				if (iislistdir == null || iislistdir.Count <= 0)
					return;
				foreach (IISDir iisdir in iislistdir)
				{
					// A directory without an AccessFlags property is skipped rather than reported.
					IISProperty tmpiisprop = iisdir.LookupProperty(Db, "AccessFlags", false);
					if (tmpiisprop == null)
						continue;
					IISAccessFlags iisaccessflags = (IISAccessFlags)tmpiisprop.GetIntValue();
					if (iisdir.Name.CompareTo("FSAReporting") == 0)
					{
	                    // IIS 5.1 and 6.0 FSAReporting is Read, Write, Script
						IISAccessFlags foo = IISAccessFlags.AccessRead | IISAccessFlags.AccessWrite | IISAccessFlags.AccessScript;
						// FSAReporting also needs Write, so Read|Script without Write fails here
						// although it would pass for the other directories.
						if ((iisaccessflags & (foo)) != foo) //foo="Read, Write, Script"
						{
							AddTest(new RptTestSingleCol("EVIISAccessFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisaccessflags).ToString("G"))));
							bNoTests    = false;
						}
					}
					else
					{
	                    // EV on IIS 5.1 and 6.0 is Read, Script
						IISAccessFlags foo = IISAccessFlags.AccessRead | IISAccessFlags.AccessScript;
						// The test passes when every required bit is set and ignores extra bits:
						// Read|Script|Execute passes, while Read alone fails and is reported with
						// its flags in G format.
						if ((iisaccessflags & (foo)) != foo) //foo="Read, Script"
						{
							AddTest(new RptTestSingleCol("EVIISAccessFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisaccessflags).ToString("G")))); 
							bNoTests    = false;
						}
					}
				}

				// A second pass over the same rows checks AuthFlags separately, so one directory
				// can get both an access alert and an auth alert.
				foreach (IISDir iisdir in iislistdir)
				{
					IISProperty tmpiisprop = iisdir.LookupProperty(Db, "AuthFlags", false);
					if (tmpiisprop == null)
						continue;
					IISAuthFlags iisauthflags = (IISAuthFlags)tmpiisprop.GetIntValue();
					// Names are matched exactly. EVIndexing, and any name without a case, gets no
					// auth check.
					switch ( iisdir.Name )
					{
					case "FSAReporting":
					case "MonitoringWebApp":
					case "EVBAAdmin":
					case "EVBADiscovery":
						// FSA IIS5.1/6.0 node is (NTLM)
						if ((iisauthflags & (IISAuthFlags.AuthNTLM)) != IISAuthFlags.AuthNTLM)
						{
							// Auth failures use the access-flags message key, with the auth flags
							// in G format.
							AddTest(new RptTestSingleCol("EVIISAuthFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisauthflags).ToString("G"))));	
							bNoTests    = false;
						}
						break;
					case "EVAnon":
					case "EnterpriseVaultDomino":
						// EVAnon and EnterpriseVaultDomino IIS nodes are (Anonymous)
						if ((iisauthflags & (IISAuthFlags.AuthAnonymous)) != IISAuthFlags.AuthAnonymous)
						{
							AddTest(new RptTestSingleCol("EVIISAuthFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisauthflags).ToString("G"))));	
							bNoTests    = false;
						}
						break;
					case "EnterpriseVault":
						// EV IIS 5.1/6.0 is (Basic,NTLM)
						IISAuthFlags foo = IISAuthFlags.AuthBasic | IISAuthFlags.AuthNTLM;
						// Both Basic and NTLM must be set, so NTLM alone is reported.
						if ((iisauthflags & (foo)) != foo) //foo = "Basic, NTLM"
						{
							AddTest(new RptTestSingleCol("EVIISAuthFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisauthflags).ToString("G"))));	
							bNoTests    = false;
						}
						break;
					}
				}
				
			}
			catch ( Exception e )
			{
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
			}
		}

		//------------------------------------------------------------------------
		// AddIIS7Alerts
		//------------------------------------------------------------------------
		private void AddIIS7Alerts()
		{
			try
			{
				// Reads the live sites section of the applicationHost configuration through the
				// IIS administration COM API, not the scan database.
				var adminMan = new AppHostAdminManager();
				IAppHostElement rootElement = adminMan.GetAdminSection("system.applicationHost/sites",
					"MACHINE/WEBROOT/APPHOST");

				IAppHostElementCollection valueCollection = rootElement.Collection;

				// siteIndex holds the site count, which is read once before the loop.
				for (uint siteIndex = valueCollection.Count, rootIndex = 0; rootIndex < siteIndex; rootIndex++)
				{
					IAppHostElement siteElement = valueCollection[rootIndex];
					string siteName = ScIISLogs.GetIIS7Property(siteElement, "Name");
					IAppHostElementCollection siteElementCollection = siteElement.Collection;
					for (uint count = siteElementCollection.Count, index = 0; index < count; index++)
					{
						IAppHostElement appElement = siteElementCollection[index];
						string appPath = ScIISLogs.GetIIS7Property(appElement, "path");
						// Only leading slashes are trimmed. The root application "/" becomes empty
						// and is skipped, and a nested path such as "/apps/EVAnon" becomes
						// "apps/EVAnon", which matches no name.
						string appName = appPath.TrimStart('/');
						if (!string.IsNullOrEmpty(appName))
						{
							var appList = new List<string> { "EnterpriseVault", "EVAnon",
                                "EnterpriseVaultDomino", "MonitoringWebApp", "EVBAAdmin", "EVBADiscovery", "EVIndexing", "FSAReporting" };
							int appIndex = appList.FindIndex(p => p == appName);
							if (appIndex >= 0)
                            {
								// Example: site "Default Web Site" with path "/EVAnon" gives
								// MACHINE/WEBROOT/APPHOST/Default Web Site/EVAnon, the
								// configuration path for that application.
								string configPath = string.Format("MACHINE/WEBROOT/APPHOST/{0}{1}", siteName, appPath);
								
								var adminMan2 = new AppHostAdminManager();
								IAppHostElement rootElement2 = adminMan2.GetAdminSection(
									"system.webServer/handlers",
									configPath);

								if ( rootElement2 != null)
								{
									// Reads the accessPolicy of the handlers section. An empty or
									// absent value is not reported.
									string accessPolicy = ScIISLogs.GetIIS7Property(rootElement2, "accessPolicy");
									// if the property exist and it not contains "Read, Script"
									if ( string.IsNullOrEmpty(accessPolicy) == false )
									{
										// This is a plain substring test: "Read, Script, Execute"
										// passes, while "Read" or "Script, Read" is reported with
										// the raw policy text.
										if ( accessPolicy.Contains("Read, Script") == false )
										{
											AddTest(new RptTestSingleCol("EVIISAccessFlags",
												SdRptTbl.StatusType.Error, 
												LtString.Format("RHC_EVIISAccessFlags_LT", appName, (accessPolicy))));
											bNoTests    = false;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Because of the return, a failure here also skips the database-based checks
				// below.
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, ex.Message).Write(Db);
				return;
			}

			// This part repeats the IIS 6 database checks on AccessFlags and AuthFlags for the
			// same directory names.
			try
			{
				// EV iis properties
				SqlWhere iissqlwhere;
				ICollection<IISDir> iislistdir;
				// The IN list holds the vault web application names, so only those directories are
				// looked up.
				iissqlwhere = new SqlWhere(IISDirTbl.Name,
					SqlWhere.Operator.In, EvWebApplications);
				iislistdir = IISDir.LookupList(Db,iissqlwhere);

				if (iislistdir == null || iislistdir.Count <= 0)
					return;

				foreach (IISDir iisdir in iislistdir)
				{
					IISProperty tmpiisprop = iisdir.LookupProperty(Db, "AccessFlags", false);
					if (tmpiisprop == null)
						continue;
					IISAccessFlags iisaccessflags = (IISAccessFlags)tmpiisprop.GetIntValue();
					// FSAReporting again needs Read, Write and Script, and the other directories
					// need Read and Script. Any missing bit is reported.
					if (iisdir.Name.CompareTo("FSAReporting") == 0)
					{
	                    // IIS 7.0 FSAReporting is Read, Write, Script
						IISAccessFlags foo = IISAccessFlags.AccessRead | IISAccessFlags.AccessWrite | IISAccessFlags.AccessScript;
						if ((iisaccessflags & (foo)) != foo) //foo="Read, Write, Script"
						{
							AddTest(new RptTestSingleCol("EVIISAccessFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisaccessflags).ToString("G")))); 
							bNoTests    = false;
						}
					}
					else
					{
	                    // EV on IIS 7.0 is Read, Script
						IISAccessFlags foo = IISAccessFlags.AccessRead | IISAccessFlags.AccessScript;
						if ((iisaccessflags & (foo)) != foo) //foo="Read, Script"
						{
							AddTest(new RptTestSingleCol("EVIISAccessFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisaccessflags).ToString("G")))); 
							bNoTests    = false;
						}
					}
				}

				foreach (IISDir iisdir in iislistdir)
				{
					IISProperty tmpiisprop = iisdir.LookupProperty(Db, "AuthFlags", false);
					if (tmpiisprop == null)
						continue;
					IISAuthFlags iisauthflags = (IISAuthFlags)tmpiisprop.GetIntValue();
					
					// Uses the same auth rules as AddIIS6Alerts: NTLM for the four listed
					// applications, Anonymous for EVAnon and EnterpriseVaultDomino, and Basic plus
					// NTLM for EnterpriseVault.
					switch ( iisdir.Name )
					{
					case "FSAReporting":
					case "MonitoringWebApp":
					case "EVBAAdmin":
					case "EVBADiscovery":
						// FSA IIS5.1/6.0, IIS7.0 node is (NTLM)
						if ((iisauthflags & (IISAuthFlags.AuthNTLM)) != IISAuthFlags.AuthNTLM)
						{
							AddTest(new RptTestSingleCol("EVIISAuthFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisauthflags).ToString("G"))));	
							bNoTests    = false;
						}
						break;
					case "EVAnon":
					case "EnterpriseVaultDomino":
						// EVAnon and EnterpriseVaultDomino IIS nodes are (Anonymous)
						if ((iisauthflags & (IISAuthFlags.AuthAnonymous)) != IISAuthFlags.AuthAnonymous)
						{
							AddTest(new RptTestSingleCol("EVIISAuthFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisauthflags).ToString("G"))));	
							bNoTests    = false;
						}
						break;
					case "EnterpriseVault":
						// EV IIS 7.0 is (Basic,NTLM)
						IISAuthFlags foo = IISAuthFlags.AuthBasic | IISAuthFlags.AuthNTLM;
						if ((iisauthflags & (foo)) != foo) 
						{
							AddTest(new RptTestSingleCol("EVIISAuthFlags", SdRptTbl.StatusType.Error, 
								LtString.Format("RHC_EVIISAccessFlags_LT", iisdir.Name, (iisauthflags).ToString("G"))));
							bNoTests    = false;
						}
						break;
					}
				}

			}
			catch ( Exception e )
			{
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
			}
		}

		//------------------------------------------------------------------------
		// AddRegKeyAlert
		//------------------------------------------------------------------------
		private void AddRegKeyAlert()
		{
			try 
			{
				StRegKey ClusterKey;
				// Looked up through Db in the native registry view. The existence of the
				// Clustering key alone raises a warning.
				ClusterKey = StRegKey.LookupByPath(Db, new RegPath("HKEY_LOCAL_MACHINE\\SOFTWARE\\KVS\\Enterprise Vault\\Clustering"), 
					SystemView.Native);
				if ( ClusterKey.Exists ) 
				{
					AddTest(new RptTestSingleCol("ClusterRegKey", SdRptTbl.StatusType.Warning, "RHC_ClusterRegKey_LT"));		// loc
					bNoTests    = false;
				}

				ClusterKey = StRegKey.LookupByPath(Db, new RegPath("HKEY_LOCAL_MACHINE\\SOFTWARE\\KVS\\Enterprise Vault\\Agents"), 
					SystemView.Native);
				// For the Agents and AdminService keys only the presence of the named value
				// matters, not its data. The key variable is reused for each path.
				if (ClusterKey.Exists) 
				{
					StRegValue tmpRegV = ClusterKey.GetValue(@"RestoreShortcutBody");
					if ( tmpRegV.Exists )
					{
						AddTest(new RptTestSingleCol("RestoreShortcutBody", SdRptTbl.StatusType.Warning, "RHC_RestoreShortcutBody_LT"));		// loc
						bNoTests    = false;
					}
				}

				ClusterKey = StRegKey.LookupByPath(Db, 
					new RegPath("HKEY_LOCAL_MACHINE\\SOFTWARE\\KVS\\Enterprise Vault\\AdminService"), 
					SystemView.Native);
				if (ClusterKey.Exists) 
				{
					// The value name is looked up as spelled, and the test uses the same spelling.
					StRegValue tmpRegV = ClusterKey.GetValue(@"NoMornitor");
					if ( tmpRegV.Exists )
					{
						AddTest(new RptTestSingleCol("NoMornitor", SdRptTbl.StatusType.Warning, "RHC_NoMornitor_LT"));		// loc
						bNoTests    = false;
					}
				}
			}
			catch ( Exception e )
			{
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
			}
		}

		//------------------------------------------------------------------------
		// AddMemoryAlerts
		//------------------------------------------------------------------------
		private void AddMemoryAlerts()
		{
			// Check memory
			try 
			{
				// The memory figures come from the stored record for the execution directory.
				Memory memory = DbVarClass<Memory>.Lookup(Db, App.Current.ExecutionDir);
				// The ratio is used virtual memory over physical memory. For example, 10 GB used
				// with 8 GB physical gives 1.25 and adds nothing, 11 GB gives 1.375 and a warning,
				// and 13 GB gives 1.625 and an error.
				float ratio = (float)(memory.TotalVirtual - memory.AvailVirtual) / memory.TotalPhys;
				// Both bounds are strict, so a ratio of exactly 1.5 adds no test.
				if (ratio > 1.25f && ratio < 1.5f)
				{
					AddTest(new RptTestSingleCol("VirtualMemAlerts", SdRptTbl.StatusType.Warning, "RHC_VirtualMemAlerts_LT"));		// loc
					bNoTests    = false;
				}
				else if (ratio > 1.5f)
				{
					AddTest(new RptTestSingleCol("VirtualMemAlerts", SdRptTbl.StatusType.Error, "RHC_VirtualMemAlertsExceed_LT"));		// loc
					bNoTests    = false;
				}
			}
			catch ( Exception e )
			{
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
			}
		}
	}
}
