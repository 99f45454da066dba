/*
 * Checks the web server setup for the management console, using data already collected in the
 * database, and records the findings as report tests. Run first finds the IIS site entries that
 * have a server or secure binding on the console's configured port and stores their row ids in
 * SEPMSites. The app pool, permission, anonymous access, path and script map checks each loop over
 * that list and add nothing for sites when it is empty. Each per-site check builds folder paths
 * from the site path plus /ROOT and a folder name, looks up the matching IISDir rows, and compares
 * stored properties with expected values. The app pool checks are skipped when no IIS version is
 * recorded or the version contains ' 5.0'. The script map check is skipped when inetinfo.exe
 * reports a 7.x version.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;
using Alvovio.Help.DC;
using Alvovio.Diag.Os;
using AccessFlags = Alvovio.Diag.Os.IISAccessFlags;
using AuthFlags = Alvovio.Diag.Os.IISAuthFlags;
using IISDir = Alvovio.Diag.Tables.IISDir;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Products;
using Microsoft.Win32;
using Alvovio.Diag;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Reporter whose display strings are localisation keys. Several of them are pipe-delimited,
	/// with a value such as a pool id or account name inserted between the bars.
	/// </summary>
	public class RHC_IISStatus : Reporter 
	{
        /// <summary>
        /// Row ids of site entries whose binding port matched the console port. SepMPortAndWebSite
        /// fills it, and ChkAppPools, ChkPerms, ChkAnonAccess, ChkVDirPaths and ChkScriptMaps read
        /// it, so it must be filled before they run. One id is added per matching binding, so a
        /// site can appear more than once.
        /// </summary>
        private List<long> SEPMSites;
        /// <summary>
        /// Numeric values of the stored AppPoolIdentityType property. ChkAppPoolIdentity casts the
        /// stored integer to this type, so any number outside 0 to 3 falls to its default branch.
        /// </summary>
        private enum AppPoolIdentityType
        {
            LocalSystem = 0,
            LocalService = 1,
            NetworkService = 2,
            SpecifiedUserAccount = 3
        };
        public override string TitleForReporting
        {
            get { return "Is the Internet Explorer correctly configured for Alvovio Endpoint Protection Manager console?"; }
        }

        public override string ShortName
        {
            get { return "EPConsole"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.OPERATING_SYSTEMS; }
        }
        public override string Overview
        {
            get
            {
                return "";
            }
        }
        public override string Problem
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// OK gives the title key with an empty middle field, and Warn puts 'not' into that field.
        /// Any other status, Info included, returns the unknown key.
        /// </summary>
        public override string Title
        {
            get
            {
                if (Status == SdRptTbl.StatusType.OK)
                {
                    return "| EPConsole_RHC_IISStatusTitle_LT||EPConsole_LT|";
                }
                else if (Status == SdRptTbl.StatusType.Warn)
                {
                    return "| EPConsole_RHC_IISStatusTitle_LT|not|EPConsole_LT|";
                }
                return "EPConsole_RHC_IISStatusUnknown_LT";
            }
        }
        public override List<RptKb> RptKbList
        {
            get
            {
                // A new list holding one knowledge-base entry is built on every read.
                return new List<RptKb>()
			    {
				    NewKb("EPConsole_RHC_IISStatus_KBTitle1_LT", 0, "", "TECH104777")
			    };
            }
        }
		public RHC_IISStatus()
		{
            // Starting with an empty list means the per-site checks loop zero times, rather than
            // failing on null, if the port lookup adds nothing.
            SEPMSites = new List<long>();
		}
		
		/// <summary>
		/// Order matters: SepMPortAndWebSite must run first because it fills SEPMSites.
		/// ChkAppPoolIdentity and ChkLocalPriv do not depend on that list. The method always
		/// returns NoError, since results are recorded only as tests.
		/// </summary>
		public override SdCmdTbl.Status Run()
		{
            SepMPortAndWebSite();
            string IISVersion = SdProd.GetVersion(Db, "MsftIIS");
            // A null or empty version skips both app pool checks, and so does any version
            // containing ' 5.0', for example 'IIS 5.0'. A version such as ' 15.0' still runs them,
            // because its space is followed by 1, not 5.
            if (!string.IsNullOrEmpty(IISVersion) && !IISVersion.Contains(" 5.0"))
            {
                ChkAppPools();
                ChkAppPoolIdentity();
            }
            ChkPerms();
            ChkLocalPriv();
            ChkAnonAccess();
            ChkVDirPaths();
            ChkScriptMaps();
            return SdCmdTbl.Status.NoError;
		}
        /// <summary>
        /// Check to see if the WebSite for the Primary Site is correct, and if not tries to figure out what is
        /// reports the situation
        /// </summary>
        private void SepMPortAndWebSite()
        {
            // Any exception here is swallowed. No IISWebsite test is added, and SEPMSites keeps
            // whatever ids were added before the failure.
            try
            {
                // The port configured for the console's IIS side, compared with each binding's
                // parsed port.
                SEPMConfigPort portConfig = SEPMConfigPort.LookupConfigPort(Db, "SEPM", "IIS");
                bool bFound = false;
                // Both binding properties are colon-separated text. Because RemoveEmptyEntries
                // drops empty fields, a value like ':443:' splits to the single field '443'.
                ICollection<IISProperty> IISProperties = IISProperty.LookupList(Db, new SqlWhere("Name in ('ServerBindings', 'SecureBindings')")); //"Port:HostName"
                foreach (IISProperty IISProperty in IISProperties)
                {
                    String[] strArray = IISProperty.Value.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (strArray != null && strArray.Length >= 1)   //changed from 2 to try catching port only vs ip:port
                    {
                        // The first field is parsed as the port, so "80" and "80:host" both
                        // match; for an IP-first binding the second field is used, and a binding
                        // with no readable port is skipped.
                        int port;
                        if (!int.TryParse(strArray[0], out port) && !(strArray.Length >= 2 && int.TryParse(strArray[1], out port)))
                            continue;
                        // A match adds the property's parent row, the site entry, so later checks
                        // can build folder paths from that site's path.
                        if (port == portConfig.Port)
                        {
                            bFound = true;
                            SEPMSites.Add(IISProperty.ParentId);
                        }
                    }
                }
                // One site-level test results: OK if at least one binding matched the port, Warn
                // otherwise.
                if (bFound)
                {
                    string EPMTestSucceeded = "EPConsole_RHC_IISStatus_WebSiteTest_LT"; // Web server is configured to run the Endpoint Protection Manager website
                    AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("IISWebsite", SdRptTbl.StatusType.OK, EPMTestSucceeded));
                }
                else
                {
                    string EPMTestFailed = "EPConsole_RHC_IISStatus_WebSiteTestNo_LT"; // WARNING: Web server is not configured to run the Endpoint Protection Manager website
                    AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("IISWebsite", SdRptTbl.StatusType.Warn, EPMTestFailed));
                }
            }
            catch (Exception ) {}
        }
        /// <summary>
        /// For each matched site, finds the distinct AppPoolId values on the site's console folders
        /// and adds one test per pool. The first site with no AppPoolId rows gets a single Warn,
        /// and the loop then stops, so any later sites are not checked.
        /// </summary>
        private void ChkAppPools()
        {
            //Check the app pool settings ... check for 1 and default app pool
            if (SEPMSites != null && SEPMSites.Count > 0)
            {
                foreach (long ParentId in SEPMSites)
                {
                    IISDir Vdir = IISDir.LookupByRowId(Db, ParentId);
                    // Quoted IISDir row ids for the site entry, its ROOT and its console folders,
                    // inserted into the query text.
                    string strClause = BuildInClause(Vdir.Path);
                    Sql AppPoolSql = new Sql(Db, "IISPropertyTbl");
                    string AppPoolQuery = string.Format("select Distinct Value from IISPropertyTbl where Name='AppPoolId' and ParentIdFk in({0})", strClause);
                    DataTable AppPoolResults = null;
                    AppPoolResults = Sql.ExecuteRows(Db, AppPoolQuery, DbException.Throw.Yes);
                    if (AppPoolResults == null || AppPoolResults.Rows.Count <= 0)  //found rowsCnt seems sufficient to prove sqlRslt ok.
                    {
                        // The break ends the loop over all sites, not just this one.
                        AddTest(new RptTestSingleCol("IISAppPool", SdRptTbl.StatusType.Warn, "EPConsole_RHC_IISStatus_AppPoolTest2_LT"));  //App Pool not found failure
                        break;
                    }
                    else
                    {
                        foreach (DataRow powerPlanRow in AppPoolResults.Rows)
                        {
                            string AppPoolID = powerPlanRow[0].ToString();
                            bool bDefaultPool = false;
                            // The default pool is matched by the prefix 'DefaultAppPool;', so the
                            // stored value has to carry the trailing ';'. Any other value counts
                            // as a custom pool.
                            if (AppPoolID.StartsWith("DefaultAppPool;"))
                            {
                                bDefaultPool = true;
                            }
                            // The location list covers every folder in the id set, not only the
                            // folders that use this pool, because the lookup is not filtered by
                            // pool.
                            List<string> Locations = GetAppPoolLocations(bDefaultPool, strClause);
                            AddAppPoolTest(AppPoolID, Locations, bDefaultPool);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a comma-separated list of quoted IISDir row ids for a site. It first makes a Path
        /// filter of the site path, its /ROOT and /ROOT/&lt;name&gt; for each console folder name,
        /// then joins the RowIds of the rows found. For a site 'W3SVC/1' with names 'root' and
        /// 'api', it looks up 'W3SVC/1', 'W3SVC/1/ROOT' and 'W3SVC/1/ROOT/api' and returns text
        /// like "'5', '6', '9'". Paths with no row drop out, and if none match it returns an empty
        /// string.
        /// </summary>
        private  string BuildInClause(string RootLocation)
        {
            // Doubling single quotes stops a path that contains an apostrophe from closing the SQL
            // literal early. A null path becomes empty.
            string safeRoot = (RootLocation ?? string.Empty).Replace("'", "''");
            StringBuilder strClause = new StringBuilder();
            strClause.Append(string.Format("'{0}'", safeRoot));
            string strAdd = "";
            foreach (string strVDir in EPConsoleVDirs.VDirNames)
            {
                // Any name starting with 'root' maps to the /ROOT folder itself. Several such
                // names repeat that path, which an 'in' list accepts.
                if (strVDir.StartsWith("root"))
                    strAdd = string.Format(", '{0}/ROOT'", safeRoot);
                else
                    strAdd = string.Format(", '{0}/ROOT/{1}'", safeRoot, strVDir);

                strClause.Append(strAdd);
            }
            string wClause = string.Format("Path in ( {0} )   ", strClause.ToString());
            Sql sqlQuery = new Sql(Db, IISDirTbl.ToString());
            sqlQuery.Where.Clause = wClause;
            ICollection<IISDir> IISDirs = IISDir.LookupList(sqlQuery);
            StringBuilder strClause2 = new StringBuilder();
            bool bFirst = true;
            foreach (IISDir IISDirPath in IISDirs)
            {
                // Only the first id has no leading comma, giving "'5', '6'" style output that can
                // be placed straight inside in(...).
                if (bFirst)
                {
                    strClause2.Append(string.Format("'{0}'", IISDirPath.RowId));
                    bFirst = false;
                }
                else
                {
                    strClause2.Append(string.Format(", '{0}'", IISDirPath.RowId));
                }
            }
            return strClause2.ToString();
        }

        
        /// <summary>
        /// Reads the IISDir rows for the id list from BuildInClause again and returns their Path
        /// values, in the order the lookup gives them.
        /// </summary>
        private List<string> GetAppPoolLocations(bool bDefaultPool, string inClause)
        {
            List<string> Locations = new List<string>();
            Sql sqlQuery = new Sql(Db);
            sqlQuery.Where.Clause = string.Format("RowId in ({0})", inClause);
            ICollection<IISDir> IISDirs = IISDir.LookupList(sqlQuery);
            foreach (IISDir IISDirPath in IISDirs)
            {
                Locations.Add(IISDirPath.Path);
            }
            
            return Locations;
        }

        /// <summary>
        /// Adds one table per pool, with the pool id inserted into the pipe-delimited description.
        /// Every location row gets the same status: OK for the default pool and Warn for a custom
        /// one. An empty location list still adds the table, just with no rows.
        /// </summary>
        private  void AddAppPoolTest(string AppPoolID, List<string> Locations, bool bDefaultPool)
        {
            string desc = "| EPConsole_RHC_IISStatus_AppPoolTest1_LT|" + AppPoolID + "|";
            var test = new RptTestMultipleCol("AppPoolTest", desc, new List<TestColHeader> { new TestColHeader("Location_LT") });

            // Warn if custom app pool...
            SdRptTbl.StatusType status = SdRptTbl.StatusType.Warn;
            if (bDefaultPool)
            {
                // OK if the default app pool.
                status = SdRptTbl.StatusType.OK;
            }
            foreach (string Location in Locations)
            {
                test.AddTestRow(new TestRow(status, Location));
            }
            AddTest(test);
        }

        /// <summary>
        /// Reads the identity type from the IISDir row named DefaultAppPool. That row is found by
        /// name, not per site, so the check runs once whatever SEPMSites holds. LocalSystem and
        /// NetworkService are OK, a specified user account is Info, and LocalService or any other
        /// number is Warn. If the row is absent no test is added, and any exception is swallowed.
        /// </summary>
        private void ChkAppPoolIdentity()
        {
            try
            {
                //Find the identity account name.
                SqlWhere whr = new SqlWhere("Name='DefaultAppPool'");
                IISDir DefaultAppPoolSec = IISDir.Lookup(Db, whr);

                if (DefaultAppPoolSec != null)
                {
                    IISProperty AppPoolIdentityTypeProp = DefaultAppPoolSec.LookupProperty(Db, "AppPoolIdentityType", false);

                    //Convert the db value to the IIS AppPoolIdentityType value
                    AppPoolIdentityType eAppPoolIdentityType = (AppPoolIdentityType)AppPoolIdentityTypeProp.GetIntValue();

                    switch (eAppPoolIdentityType)
                    {
                        case AppPoolIdentityType.LocalSystem:
                        case AppPoolIdentityType.NetworkService:
                            {
                                // Enum.GetName supplies the member name, for example
                                // 'NetworkService' for a stored 2, as the inserted field.
                                string desc = "| EPConsole_RHC_IISStatus_AppPoolIDTest1_LT|" + System.Enum.GetName(typeof(AppPoolIdentityType), eAppPoolIdentityType) + "|";
                                AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("AppPoolIdentityTest", SdRptTbl.StatusType.OK, desc));
                                break;
                            }
                        case AppPoolIdentityType.SpecifiedUserAccount:
                            {
                                string desc = "| EPConsole_RHC_IISStatus_AppPoolIDTest2_LT|" + System.Enum.GetName(typeof(AppPoolIdentityType), eAppPoolIdentityType) + "|";
                                AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("AppPoolIdentityTest", SdRptTbl.StatusType.Info, desc));
                                break;
                            }
                        default:
                            {
                                // At the momment IIS will never create any AppPool using the following identities so just warn.
                                string desc = "| EPConsole_RHC_IISStatus_AppPoolIDTest3_LT|" + System.Enum.GetName(typeof(AppPoolIdentityType), eAppPoolIdentityType) + "|";
                                AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("AppPoolIdentityTest", SdRptTbl.StatusType.Warn, desc));
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// For each site, adds one table comparing each default console folder's AccessFlags with
        /// its expected execution permissions. A row is OK when every expected bit is set, and
        /// extra bits are allowed. For example, expected Read|Script passes against actual
        /// Read|Script|Write but warns against Read alone.
        /// </summary>
        private void ChkPerms()
        {
            if (SEPMSites != null && SEPMSites.Count > 0)
            {
                foreach (long ParentId in SEPMSites)
                {
                    IISDir Vdir = IISDir.LookupByRowId(Db, ParentId);
                    var test = new RptTestMultipleCol("ChkPermissions", "EPConsole_RHC_IISStatus_VDirPermsTest1_LT", new List<TestColHeader>
				    {
					    new TestColHeader("Location_LT"),
					    new TestColHeader("Expected_LT"),
					    new TestColHeader("Actual_LT")
				    });
                    foreach (EPConsoleVDir SecObj in EPConsoleVDirs.DefaultVDirs)
                    {
                        // Check if we could find the directory?
                        try
                        {
                            string strPath = string.Empty;
                            // 'root' maps to the site's /ROOT and any other name to /ROOT/<name>.
                            // The later checks use the same mapping, so their rows use the same
                            // paths.
                            if (SecObj.Name.CompareTo("root") == 0)
                                strPath = string.Format("{0}/ROOT", Vdir.Path);
                            else
                                strPath = string.Format("{0}/ROOT/{1}", Vdir.Path, SecObj.Name);

                            IISDir iisVdir = IISDir.LookupByPath(Db, strPath);
                            if (iisVdir == null)
                            {
                                // On these not-found rows, the expected column uses the enum's
                                // ToString text, while matched rows use the key from
                                // AccessFlagString.
                                test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath, SecObj.ExecutionPerms.ToString(), "EPConsole_RHC_IISStatus_NotFound_LT"));
                                continue;
                            }

                            IISProperty dirAccessFlags = iisVdir.LookupProperty(Db, "AccessFlags", false);
                            if (dirAccessFlags == null)
                            {
                                test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath, SecObj.ExecutionPerms.ToString(), "EPConsole_RHC_IISStatus_NotFound_LT"));
                                continue;
                            }
                            AccessFlags actualPerms = (AccessFlags)dirAccessFlags.GetIntValue();
                            //strPath -- cause there might be more than one virtual directory that is the same
                            if ((actualPerms & SecObj.ExecutionPerms) == SecObj.ExecutionPerms)
                            {
                                test.AddTestRow(new TestRow(SdRptTbl.StatusType.OK, strPath, AccessFlagString(SecObj.ExecutionPerms), AccessFlagString(actualPerms)));
                            }
                            else
                            {
                                test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath, AccessFlagString(SecObj.ExecutionPerms), AccessFlagString(actualPerms)));
                            }
                        }
                        catch (Exception )
                        {
                            // The exception row labels the location as the site path plus the
                            // folder's Path field, not the Name-based strPath used by the other
                            // rows.
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, Vdir.Path + "/" + SecObj.Path,
                                AccessFlagString(SecObj.ExecutionPerms), "EPConsole_RHC_IISStatus_NotFound_LT"));
                            continue;
                        }
                    }
                    AddTest(test);
                }
            }
        }
        /// <summary>
        /// Maps flags to one of three keys, testing the widest set first. Read+Execute+Script gives
        /// script-and-exe, Read+Script gives script-only, and anything else gives none. For
        /// example, Read|Execute without Script gives none.
        /// </summary>
        private string AccessFlagString(AccessFlags value)
        {
            if ((value & (AccessFlags.AccessRead | AccessFlags.AccessExecute | AccessFlags.AccessScript)) == (AccessFlags.AccessRead | AccessFlags.AccessExecute | AccessFlags.AccessScript))
            {
                return "EPConsole_RHC_IISStatus_ScriptAndExe_LT";
            }
            if ((value & (AccessFlags.AccessRead | AccessFlags.AccessScript)) == (AccessFlags.AccessRead | AccessFlags.AccessScript))
            {
                return "EPConsole_RHC_IISStatus_ScriptOnly_LT"; // Script
            }
            return "EPConsole_RHC_IISStatus_None_LT";
        }

        private void ChkLocalPriv()
        {
            // The host OS is read from the stored system record. Linux hosts get no privilege
            // tests.
            SdSystem SdSys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            if (SdSys.OsType == SdOs.OsType.Linux)
                return;
            // Checks the memory quota right and the process level token right.
            CheckPriv("SeIncreaseQuotaPrivilege", "EPConsole_RHC_IISStatus_LocalPrivTest1_LT");
            CheckPriv("SeAssignPrimaryTokenPrivilege", "EPConsole_RHC_IISStatus_LocalPrivTest2_LT");
        }

        /// <summary>
        /// Checks one privilege for both built-in service accounts. If both hold it, one OK test
        /// names both accounts; if neither does, one Warn test names both. Otherwise it adds two
        /// tests, one per account. For example, if only LOCAL SERVICE holds it, LOCAL SERVICE gets
        /// OK and NETWORK SERVICE gets Warn.
        /// </summary>
        private void CheckPriv(string PrivName, string PrivFullName)
        {
            bool localServicePriv = LSAUserRights.CheckUserPrivilege(Db, "LOCAL SERVICE", PrivName);
            bool networkServicePriv = LSAUserRights.CheckUserPrivilege(Db, "NETWORK SERVICE", PrivName);

            //if both rights
            if (localServicePriv)
            {
                if (networkServicePriv)
                {
                     string desc = "| EPConsole_RHC_IISStatus_LocalPrivTest3_LT|" + PrivFullName + "|LOCAL SERVICE, NETWORK SERVICE|";
                     AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("LSAPolicy", SdRptTbl.StatusType.OK, desc));
                     return;
                }
            }
            //if no rights
            if (networkServicePriv == false && localServicePriv == false)
            {
                 string desc = "| EPConsole_RHC_IISStatus_LocalPrivTest4_LT|" + PrivFullName + "|LOCAL SERVICE, NETWORK SERVICE|" ;
                 AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("LSAPolicy", SdRptTbl.StatusType.Warn, desc));
                 return;
            }
            //if local service has right
            if (localServicePriv)
            {
                string desc = "| EPConsole_RHC_IISStatus_LocalPrivTest3_LT|" + PrivFullName + "|LOCAL SERVICE|";
                AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("LSAPolicy", SdRptTbl.StatusType.OK, desc));
            }
            else
            {
                string desc = "| EPConsole_RHC_IISStatus_LocalPrivTest4_LT|" + PrivFullName + "|LOCAL SERVICE|";
                AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("LSAPolicy", SdRptTbl.StatusType.Warn, desc));
            }
            //if network service has right
            if (networkServicePriv)
            {
                string desc = "| EPConsole_RHC_IISStatus_LocalPrivTest3_LT|" + PrivFullName + "|NETWORK SERVICE|";
                AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("LSAPolicy", SdRptTbl.StatusType.OK, desc));
            }
            else
            {
                string desc = "| EPConsole_RHC_IISStatus_LocalPrivTest4_LT|" + PrivFullName + "|NETWORK SERVICE|";
                AddTest(new Alvovio.Diag.Framework.RptTestSingleCol("LSAPolicy", SdRptTbl.StatusType.Warn, desc));
            }
        }

        /// <summary>
        /// For each site, adds one table showing whether anonymous access is enabled on each
        /// default console folder, and under which account. A missing folder or AuthFlags property
        /// gives a Warn row marked not found.
        /// </summary>
        private void ChkAnonAccess()
        {
            if (SEPMSites != null && SEPMSites.Count > 0)
            {
                foreach (long ParentId in SEPMSites)
                {
                    IISDir Vdir = IISDir.LookupByRowId(Db, ParentId);
                    var test = new RptTestMultipleCol("ChkAnnonAccess", "",
                        new List<TestColHeader> 
				        {
					        new TestColHeader("Location_LT"),
					        new TestColHeader("Status_LT"),
					        new TestColHeader("AnnonUser_LT")
				        }
                    );
                    foreach (EPConsoleVDir SecObj in EPConsoleVDirs.DefaultVDirs)
                    {
                        string strPath = string.Empty;
                        if (SecObj.Name.CompareTo("root") == 0)
                            strPath = string.Format("{0}/ROOT", Vdir.Path);
                        else
                            strPath = string.Format("{0}/ROOT/{1}", Vdir.Path, SecObj.Name);

                        IISDir iisVdir = IISDir.LookupByPath(Db, strPath);
                        if (iisVdir == null)
                        {
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath,
                                "EPConsole_RHC_IISStatus_NotFound_LT", ""));
                            continue;
                        }

                        IISProperty dirprop = iisVdir.LookupProperty(Db, "AuthFlags", false);
                        if (dirprop == null)
                        {
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath,
                               "EPConsole_RHC_IISStatus_NotFound_LT", ""));
                            continue;
                        }
                        AuthFlags dirAuthFlag = (AuthFlags)dirprop.GetIntValue();
                        // Only bit 1 of AuthFlags is tested. A stored 5 (1|4) counts as enabled,
                        // and a stored 4 counts as disabled.
                        if ((1 & (int)dirAuthFlag) == 1)
                        {
                            //anonymous allowed
                            IISProperty anonymousUserName = iisVdir.LookupProperty(Db, "AnonymousUserName", false);
                            // The anonymous account name fills the third column when it is stored,
                            // and is blank otherwise.
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.OK, strPath,
                                "EPConsole_RHC_IISStatus_Enabled_LT", anonymousUserName != null ? anonymousUserName.Value : ""));
                        }
                        else
                        {
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath,
                                "EPConsole_RHC_IISStatus_Disabled_LT", ""));
                        }
                    }       //close vdir
                    // The title is set after the rows are added, replacing the empty title given
                    // when the table was built.
                    test.Title = "EPConsole_RHC_IISStatus_AnnonAccess1_LT"; 		// Checking for Anonymous Access Control for IIS Virtual Directories
                    AddTest(test);
                }
            }
        }

        /// <summary>
        /// Get the binary paths of the EPMgr V-directories and check them with the installation dir from the registry
        /// </summary>
        private void ChkVDirPaths()
        {
            // For each site, compares each default folder's stored Path with the expected path:
            // the mapped install folder plus \Inetpub\ and the folder's Path field. For example,
            // an install folder C:\App and a folder Path 'web' give C:\App\Inetpub\web.
            if (SEPMSites != null && SEPMSites.Count > 0)
            {
                foreach (long ParentId in SEPMSites)
                {
                    IISDir Vdir = IISDir.LookupByRowId(Db, ParentId);
                    var test = new RptTestMultipleCol("ChkVDirPaths", "",
                        new List<TestColHeader> 
				        {
					        new TestColHeader("Location_LT"),
					        new TestColHeader("Status_LT"),
					        new TestColHeader("Expected_LT")
				        }
                    );

                    // The install folder is read again for each site. The value is the same each
                    // time because it does not depend on the site.
                    string ePathAPP = Alvovio.Diag.Tables.FsRegMap.GetPath(Db, "EPConsole.Folder.TargetDir");
                    foreach (EPConsoleVDir SecObj in EPConsoleVDirs.DefaultVDirs)
                    {

                        string FilePath = String.Format("{0}\\Inetpub\\{1}", ePathAPP, SecObj.Path);
                        string strPath = string.Empty;
                        if (SecObj.Name.CompareTo("root") == 0)
                            strPath = string.Format("{0}/ROOT", Vdir.Path);
                        else
                            strPath = string.Format("{0}/ROOT/{1}", Vdir.Path, SecObj.Name);
                        IISDir iisVdir = IISDir.LookupByPath(Db, strPath);
                        if (iisVdir == null)
                        {
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath,
                                "EPConsole_RHC_IISStatus_NotFound_LT", FilePath));
                            continue;
                        }
                        IISProperty dirpath = iisVdir.LookupProperty(Db, "Path", false);
                        if (dirpath == null)
                        {
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath,
                               "EPConsole_RHC_IISStatus_NotFound_LT", FilePath));
                            continue;
                        }
                        //Trim off the end bit ';'
                        string dbPath = dirpath.Value.TrimEnd(';');
                        if (FilePath.CompareTo(dbPath) == 0)
                        {
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.OK, strPath,
                              "Correct_LT", FilePath));
                        }
                        else
                        {
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath,
                              "Incorrect_LT", FilePath));
                        }
                    }
                    test.Title = "EPConsole_RHC_IISStatus_VDirPathTest1_LT"; // Verify EPMgr User Directory path
                    AddTest(test);
                }
            }
        }

        /// <summary>
        /// Check the IIS script maps for the correct .net mapping
        /// </summary>
        private void ChkScriptMaps()
        {
            // Does nothing when no site matched or when IsIISThatChkWorksOn returns false.
            if (SEPMSites == null || SEPMSites.Count <= 0)
                return;
            if (!IsIISThatChkWorksOn())
                return;

            //if not 2008, then use the standard array
            List<EPConsoleVDirApp> EPConsoleVDirs;
            SdSystem SdSys = DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir);
            // Windows 2008 R2 and 2012 use their own list of expected maps. Every other OS type
            // uses the default list.
            if (SdSys.OsType == SdOs.OsType.Windows2008R2 || SdSys.OsType == SdOs.OsType.Windows2012)
            {
                EPConsoleVDirs = EPConsoleVDirApps.VDirApps2008;
            }
            else
            {
                EPConsoleVDirs = EPConsoleVDirApps.VDirAppsDefault;
            }

            string ePathAPP = Alvovio.Diag.Tables.FsRegMap.GetPath(Db, "EPConsole.Folder.TargetDir");
            foreach (long ParentId in SEPMSites)
            {
                IISDir Vdir = IISDir.LookupByRowId(Db, ParentId);
                var test = new RptTestMultipleCol("ChkScriptMap", "",
                    new List<TestColHeader> 
				    {
					    new TestColHeader("Location_LT"),
					    new TestColHeader("Status_LT"),
					    new TestColHeader("ScriptMap_LT")
				    }
                );
                foreach (EPConsoleVDirApp SecObj in EPConsoleVDirs)
                {
                    string Query = "";
                    string strPath = string.Empty;
                    if (SecObj.VDirName.CompareTo("root") == 0)
                        strPath = string.Format("{0}/ROOT", Vdir.Path);
                    else
                        strPath = string.Format("{0}/ROOT/{1}", Vdir.Path, SecObj.VDirName);
                    // Each ScriptMap is a format string that takes the install folder as {0}. When
                    // sfnName is set, quotes next to commas are also removed, so 'x,"C:\a.dll",1'
                    // becomes 'x,C:\a.dll,1'.
                    if (!SecObj.sfnName)
                    {
                        Query = string.Format(SecObj.ScriptMap, ePathAPP);
                    }
                    else
                    {
                        Query = string.Format(SecObj.ScriptMap, ePathAPP);
                        Query = Query.Replace(",\"", ",");
                        Query = Query.Replace("\",", ",");
                    }

                    IISDir iisVdir = IISDir.LookupByPath(Db, strPath);
                    // A missing folder or ScriptMaps property is reported as not found.
                    IISProperty dirscriptmaps = iisVdir == null ? null : iisVdir.LookupProperty(Db, "ScriptMaps", false);
                    if (dirscriptmaps == null)
                    {
                        test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath,
                            "EPConsole_RHC_IISStatus_NotFound_LT", Query));
                        continue;
                    }
                    string[] dbmaps = dirscriptmaps.GetValues();
                    bool bFound = false;
                    // The folder is OK as soon as one stored entry equals the expected text,
                    // compared case-sensitively. If no entry matches, one Warn row is added
                    // instead.
                    foreach (string val in dbmaps)
                    {
                        if (Query.CompareTo(val) == 0)
                        {
                            test.AddTestRow(new TestRow(SdRptTbl.StatusType.OK, strPath,
                                "Correct_LT", Query));
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        test.AddTestRow(new TestRow(SdRptTbl.StatusType.Warn, strPath,
                            "Incorrect_LT", Query));
                    }
                }       //close vdir
                // The title is set after the rows, as in the other per-site tables.
                test.Title = "EPConsole_RHC_IISStatus_ScriptMapsTest1_LT"; // Check IIS Script Maps
                AddTest(test);
            }
        }

        /// <summary>
        /// Depending on the IIS version make sure we know what to look for
        /// </summary>
        /// <returns></returns>
        private bool IsIISThatChkWorksOn()
        {
            // Returns false only when inetinfo.exe, found in the InstallPath from the 64-bit
            // registry view, has a product version starting with '7.'. Any other version, and any
            // failed lookup, returns true, so the script map check runs.
            try
            {
                IDirectoryInfo iisFolder = Alvovio.Diag.Os.DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp", "InstallPath", SystemView.Default64bit);
                
                IFileInfo iisStatusIndex = Alvovio.Diag.Os.FileInfo.LookupByName(Db, iisFolder, "inetinfo.exe", SystemView.Default64bit);
                
                if (iisStatusIndex.Version.ProductVersion.StartsWith("7."))
                {
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
