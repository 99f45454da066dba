/*
 * Runs a set of SQL Server checks against each configured server and gathers the results into six
 * report sections: permissions, connectivity, version, reporting services, collation and database
 * compatibility. RunTests builds the server list, opens a handle per server through
 * EVUtils.GetSqlDb and calls the Chk methods in a fixed order. Each Chk method appends lines to
 * its own TestsSingleCol field. These section objects are shared by all servers, so lines from
 * every server pile up in the same section. UpdateResultList then wraps each section in one
 * TestResult. The reporting, SQLXML and FIPS checks read the remote machine's registry and files
 * over WMI, not through the SQL connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Management;
using Microsoft.Win32;
using Alvovio.Diag.Framework;
using Grid = Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;




namespace Alvovio.Diag.Products
{

    /// <summary>
    /// Call RunTests once per instance. ResultList is never cleared, so a second call appends six
    /// more results, and the sections still hold the lines from the first run.
    /// </summary>
    public class RptSQLForEV
    {
        private Db Database = null;
        /// <summary>
        /// Login name looked up in syslogins by the creator check and shown in the permission
        /// lines.
        /// </summary>
        private string VSA = null;
        /// <summary>
        /// Filled by SetSQLServerList. The order of its entries sets the order of the per-server
        /// lines in every section.
        /// </summary>
        private List<string> SQLServers = null;
        List<TestResult> ResultList = null;
        /// <summary>
        /// Compared with EVVersionType.EV12_0 to pick the version rules and to decide whether the
        /// SQLXML and MSXML6 checks run.
        /// </summary>
        private EVVersionType EVVersion;
        /// <summary>
        /// Each of the six TestsSingleCol fields collects the lines for one section across all
        /// servers. AddTestToAll writes one line into all six.
        /// </summary>
        private TestsSingleCol SqlPermTest;
        private TestsSingleCol SqlConnTest;
        private TestsSingleCol SqlVersionTest;
        private TestsSingleCol SqlReportingTest;
        private TestsSingleCol SqlCollationTest;
        private TestsSingleCol SqlCompatibilityTest;

        /// <summary>
        /// db is used for product variables, registry lookups, log entries and for
        /// EVUtils.GetSqlDb. The sections are created here, so lines can be added before any check
        /// runs.
        /// </summary>
        public RptSQLForEV(Db db, EVVersionType EVVer, string user)
        {
            Database = db;
            VSA = user;
            EVVersion = EVVer;
            ResultList = new List<TestResult>();
            this.SqlPermTest = new TestsSingleCol(true);
            this.SqlConnTest = new TestsSingleCol(true);
            this.SqlVersionTest = new TestsSingleCol(true);
            this.SqlReportingTest = new TestsSingleCol(true);
            this.SqlCollationTest = new TestsSingleCol( true ) ;
            this.SqlCompatibilityTest = new TestsSingleCol( true );

        }
        public List<TestResult> RunTests()
        {
            // An exception escaping a per-server check puts a Fail line for that server into every
            // section and the loop goes on with the next server. The sections are published by the
            // UpdateResultList call after the outer catch.
            try
            {
                SetSQLServerList();
                // When no server is found, one Pass line goes into every section, so the report
                // still shows all six sections.
                if( SQLServers == null || SQLServers.Count <= 0 )
                {
                    AddTestToAll( SdRptTbl.StatusType.Pass, "SqlServerNotSpecified_LT" );
                    UpdateResultList();
                    return ResultList;

                }
                foreach( string SqlServer in SQLServers )
                {

                    // A null handle means no database connection is available for this server. The
                    // server gets a Fail line in every section, and all its other checks are
                    // skipped.
                    CommonDb SqlDb = EVUtils.GetSqlDb( Database, SqlServer );

                    if( SqlDb == null )
                    {

                        AddTestToAll( SdRptTbl.StatusType.Fail, LtString.Format( "SqlConnFail_LT", SqlServer) );
                        continue;
                    }

                    try
                    {
                        // Connectivity opens its own connections by server name, independently of
                        // SqlDb.
                        ChkSQLServerConnectivity(SqlServer);

                        // majorVersion stays 0 when the version query returns no rows, and then
                        // both version-gated permission checks are skipped. For example,
                        // "10.50.1600.1" gives 10, so both run; "9.00.5000.00" gives 9, so only
                        // the VIEW SERVER STATE check runs.
                        int majorVersion = 0;
                        ChkSqlServerVersion( SqlDb, out majorVersion );
                        ChkSQLServerCreatorPermission(SqlDb);

                        // HAS_PERMS_BY_NAME, which the next check queries, first appeared in SQL
                        // Server 2005 (major version 9).
                        if (majorVersion >= 9)
                        {
                            ChkSQLServerVSAPermission(SqlDb);
                        }

                        if (majorVersion >= 10)
                        {
                            ChkSQLServerALTERPermission(SqlDb);
                        }

                        // Takes the server name rather than SqlDb because it reads the remote
                        // registry, not the database.
                        ChkSQLServerReportingService(SqlServer);
                        ChkEVCollation(SqlDb);
                        ChkSQLServerCompatibility(SqlDb);
                    }
                    catch( Exception e )
                    {
                        // Lines already added for this server by earlier checks stay in place. A
                        // server can therefore show some results followed by this Fail line, which
                        // carries the exception text.
                        AddTestToAll( SdRptTbl.StatusType.Fail, string.Format( "{0}: {1}", SqlServer, e.Message ) );
                    }
                }

            }
            catch( Exception ) { }
            // Runs even after the outer try has thrown, so the caller gets the sections in
            // whatever state they reached.
            UpdateResultList( );
            return ResultList;
        }
        /// <summary>
        /// Adds one TestResult per section in a fixed order: permissions, connectivity, version,
        /// reporting, collation, compatibility. Each entry takes its status from its section
        /// object's Status, so it reflects the lines added across all servers.
        /// </summary>
        private void UpdateResultList()
        {
            ResultList.Add(new TestResult("ChkSqlPerm", SqlPermTest.Status, "SQLHEADERPermissions_LT", SqlPermTest));
            ResultList.Add(new TestResult("ChkSqlConn", SqlConnTest.Status, "SQLHEADERConnectivity_LT", SqlConnTest));
            ResultList.Add(new TestResult("ChkSqlVers", SqlVersionTest.Status, "SQLHEADERVersion_LT", SqlVersionTest));

            List<RptKb> rptKbList = new List<RptKb>();
            // Only the reporting services section gets a knowledge-base reference, attached
            // through EVUtils.AddTestEX.
            rptKbList.Add(new RptKb("EVCompChart11_LT", new ObjectName("EV"), 222, "", @"http://support.example/docs/TECH38537"));

            // All three branches below add exactly one reporting entry at this position, so the
            // order of the six entries does not change.
            TestResultEx trReportTR = EVUtils.AddTestEX(rptKbList, SqlReportingTest, SqlReportingTest.Status, "SQLHEADERReportingServices_LT");
            if (trReportTR != null)  // tr should be nonnull here, but just making sure.
            {
                if (trReportTR.Tests.AreTestsPresent) // There ought be tests, but just making sure.
                {
                    ResultList.Add(trReportTR);
                }
                else  // No tests in trReportTR, so add the plain report entry.
                {
                    ResultList.Add(new TestResult("ChkSqlRpt", SqlReportingTest.Status, "SQLHEADERReportingServices_LT", SqlReportingTest));
                }
            }
            else  // trReportTR == null - shouldn't happen, but just in case.
            {
                ResultList.Add(new TestResult("ChkSqlRpt", SqlReportingTest.Status, "SQLHEADERReportingServices_LT", SqlReportingTest));
            }
            ResultList.Add(new TestResult("ChkSqlCollation", SqlCollationTest.Status, "SQLHEADERCollation_LT", SqlCollationTest));
            ResultList.Add(new TestResult("ChkSqlCompatibility", SqlCompatibilityTest.Status, "SQLHEADERDatabaseCompatibility_LT", SqlCompatibilityTest));
        }

        /// <summary>
        /// Used for lines about a whole run or a whole server, such as a failed connection or an
        /// empty server list. Unlike the per-check lines, these are written with nowrap.
        /// </summary>
        private void AddTestToAll( SdRptTbl.StatusType type, string str )
        {
            if( this.SqlPermTest != null )
            {
                this.SqlPermTest.AddTest( type, str, Grid.TextCell.WrapType.nowrap );
            }
            if( this.SqlConnTest != null )
            {
                this.SqlConnTest.AddTest( type, str, Grid.TextCell.WrapType.nowrap );
            }
            if( this.SqlVersionTest != null )
            {
                this.SqlVersionTest.AddTest( type, str, Grid.TextCell.WrapType.nowrap );
            }
            if( this.SqlReportingTest != null )
            {
                this.SqlReportingTest.AddTest( type, str, Grid.TextCell.WrapType.nowrap );
            }
            if( this.SqlCollationTest != null )
            {
                this.SqlCollationTest.AddTest( type, str, Grid.TextCell.WrapType.nowrap );
            }
            if( this.SqlCompatibilityTest != null )
            {
                this.SqlCompatibilityTest.AddTest( type, str, Grid.TextCell.WrapType.nowrap );
            }
        }




        /// <summary>
        /// Reads the dbcreator flag from syslogins for the VSA login. A null VSA is searched as an
        /// empty name, and each quote is doubled for the SQL literal, so ab'c becomes 'ab''c'.
        /// </summary>
        private void ChkSQLServerCreatorPermission( CommonDb SqlDb )
        {
            string sqlQuery = string.Format(@"
                            select sl.dbcreator from syslogins sl
                            where sl.name ='{0}'", ( VSA ?? string.Empty ).Replace( "'", "''" ) ) ;
            
            DataTable dtCreator = Sql.ExecuteRows( SqlDb, sqlQuery, DbException.Throw.Yes ) ;

            // No row means the login was not found, which is reported the same way as lacking the
            // role. Both outcomes are Info lines, never Fail.
            if( dtCreator.Rows.Count > 0 )
            {
                if( Convert.ToInt32( dtCreator.Rows[0][0] ) == 1 )
                {
                    this.SqlPermTest.AddTest( SdRptTbl.StatusType.Info, LtString.Format( "SQLSERCreator_LT", VSA, SqlDb.DataSource ), Grid.TextCell.WrapType.wrap );
                }
                else
                {
                    this.SqlPermTest.AddTest( SdRptTbl.StatusType.Info, LtString.Format( "NOSQLSERCreator_LT", VSA, SqlDb.DataSource ), Grid.TextCell.WrapType.wrap );
                }
            }
            else
            {
                this.SqlPermTest.AddTest( SdRptTbl.StatusType.Info, LtString.Format( "NOSQLSERCreator_LT", VSA, SqlDb.DataSource ), Grid.TextCell.WrapType.wrap );
            }

        }
 

        /// <summary>
        /// Adds one line to the version section and passes out the major version, which RunTests
        /// uses to choose which permission checks to run.
        /// </summary>
        private void ChkSqlServerVersion( CommonDb SqlDb , out int majorVersion )
        {
            // Set first so the caller sees 0 on the early return below.
            majorVersion = 0;

	        const string sqlquery =
			        @" SELECT SERVERPROPERTY('productversion')as SQLVersion,  
                                        SERVERPROPERTY ('edition') as SQLEdition" ;

            DataTable dtVersion = Sql.ExecuteRows( SqlDb, sqlquery, DbException.Throw.Yes ) ;
            // With no rows, the version section gets no line for this server.
            if( dtVersion == null || dtVersion.Rows.Count <= 0 )
                return ;

            string sqlVersion = dtVersion.Rows[0][ "SQLVersion" ].ToString();
            string versionInfo ;
            // Matches the productversion string to a known release. versionInfo receives the text
            // shown in the pass line.
            MsftSQL.Versions ver = SqlServerVersion.Find( sqlVersion, out versionInfo );

            // For example, "11.0.2100.60" splits into four tokens, giving a major version of 11.
            string[] sVersionTokens = sqlVersion.Split( '.' );
            // int.Parse throws on a version string with no numeric first part. That exception
            // leaves this method and is caught in RunTests, which reports a Fail line for this
            // server and goes on with the next one.
            majorVersion = int.Parse( sVersionTokens[ 0 ] );
            int.Parse( sVersionTokens[ 1 ] );

            string edition = dtVersion.Rows[0][ "SQLEdition" ].ToString();
            // string.Contains is ordinal, so only the upper-case text WORKGROUP in the edition
            // string sets this flag.
            bool workGroup = edition.Contains( "WORKGROUP" );

            // For EV12_0 and later the edition is not considered. 2008 R2 or newer gets Info,
            // older known releases get FYI, and anything below SQLv7 gets Fail.
            if( EVVersion >= EVVersionType.EV12_0 )
            {
                // 2014 support (13.0) is not added to SQL server 
                // Script engine. For now we can assume (13.0) as a valid SQL server 
                // version
                if( ver >= MsftSQL.Versions.SQLServer2008R2 )
                {
                    this.SqlVersionTest.AddTest( SdRptTbl.StatusType.Info, LtString.Format( "SqlVersionPass_LT", SqlDb.DataSource, versionInfo, sqlVersion, edition ), Grid.TextCell.WrapType.wrap );
                }
                else
                {
                    // Every known release below 2008 R2, service packs included (SQL 7 to 2008 SP4).
                    if( ver >= MsftSQL.Versions.SQLv7 )
                    {

                        this.SqlVersionTest.AddTest( SdRptTbl.StatusType.FYI, "SqlVersionFail_LT", Grid.TextCell.WrapType.wrap );
                    }
                    else
                    {
                        this.SqlVersionTest.AddTest( SdRptTbl.StatusType.Fail, "SqlVersionFail_LT", Grid.TextCell.WrapType.wrap );
                    }
                }
                // Returning here keeps the older rule set below from adding a second line for the
                // same server.
                return ;
            }
            if( workGroup )  // If WorkGroup edition, then just a warning - it migth work, or it might not.
            {
                this.SqlVersionTest.AddTest( SdRptTbl.StatusType.FYI, LtString.Format( "SqlVersionWorkgroup_LT", sqlVersion ), Grid.TextCell.WrapType.wrap );
            }
            else
            {
                // For a non-workgroup edition before EV12_0, 2005 or newer gets Info and anything
                // older gets Fail.
                if( ver >= MsftSQL.Versions.SQLServer2005 )
                {
                    this.SqlVersionTest.AddTest( SdRptTbl.StatusType.Info, LtString.Format( "SqlVersionPass_LT", SqlDb.DataSource, versionInfo, sqlVersion, edition ), Grid.TextCell.WrapType.wrap );
                    return;
                }      
                this.SqlVersionTest.AddTest( SdRptTbl.StatusType.Fail, "SqlVersionFail_LT", Grid.TextCell.WrapType.wrap );
            }

        }
        /// <summary>
        /// HAS_PERMS_BY_NAME with null securable and class checks a server-level permission for the
        /// login of SqlDb's connection. VSA only appears in the message text.
        /// </summary>
        private void ChkSQLServerVSAPermission( CommonDb SqlDb )
        {

            const string sqlquery = "SELECT HAS_PERMS_BY_NAME(null,null,'VIEW SERVER STATE')";
            DataTable dtVersion = Sql.ExecuteRows( SqlDb, sqlquery, DbException.Throw.Yes ) ;

            // An empty result is treated as lacking the permission and reported as Fail.
            if( dtVersion.Rows.Count > 0 )
            {
                if( Convert.ToInt32( dtVersion.Rows[0][0] ) == 1 )
                {
                    this.SqlPermTest.AddTest( SdRptTbl.StatusType.Info, LtString.Format( "SQLSERVERVIEWSERVERSTATE_LT", VSA, SqlDb.DataSource ), Grid.TextCell.WrapType.wrap );
                }
                else
                {
                    this.SqlPermTest.AddTest( SdRptTbl.StatusType.Fail, LtString.Format( "NOSQLSERVERVIEWSERVERSTATE_LT", VSA, SqlDb.DataSource ), Grid.TextCell.WrapType.wrap );
                }
            }
            else
            {
                this.SqlPermTest.AddTest( SdRptTbl.StatusType.Fail, LtString.Format( "NOSQLSERVERVIEWSERVERSTATE_LT", VSA, SqlDb.DataSource ), Grid.TextCell.WrapType.wrap );
            }
        }

        /// <summary>
        /// Same pattern as the VIEW SERVER STATE check, for ALTER ANY LOGIN. RunTests calls it only
        /// for major version 10 and up.
        /// </summary>
        private void ChkSQLServerALTERPermission( CommonDb SqlDb )
        {

            const string sqlquery = "SELECT HAS_PERMS_BY_NAME(null,null,'ALTER ANY LOGIN')";
            DataTable dtVersion = Sql.ExecuteRows( SqlDb, sqlquery, DbException.Throw.Yes ) ;

            if( dtVersion.Rows.Count > 0 )
            {
                if( Convert.ToInt32( dtVersion.Rows[0][0] ) == 1 )
                {
                    this.SqlPermTest.AddTest(SdRptTbl.StatusType.Info,
                        LtString.Format("SQLSERALTER_LT", VSA, SqlDb.DataSource),
                        Grid.TextCell.WrapType.wrap);
                }
                else
                {
                    this.SqlPermTest.AddTest(SdRptTbl.StatusType.Fail,
                        LtString.Format("NOSQLSERALTER_LT", VSA, SqlDb.DataSource),
                        Grid.TextCell.WrapType.wrap);
                }
            }
            else
            {
                this.SqlPermTest.AddTest(SdRptTbl.StatusType.Fail,
                    LtString.Format("NOSQLSERALTER_LT", VSA, SqlDb.DataSource),
                    Grid.TextCell.WrapType.wrap);
            }
        }

        /// <summary>
        /// Makes two separate connection attempts with integrated security: one forcing named pipes
        /// (DBNMPNTW), the other forcing TCP/IP (DBMSSOCN). Any exception from an attempt is
        /// swallowed and counts as "(No)".
        /// </summary>
        private void ChkSQLServerConnectivity(string SqlServer)
        {
            bool namedPipesTest = false;
            bool TCPIPTest = false;

            string NPTestResult = "(No)";
            string TCPTestResult = "(No)";
            try
            {
                CommonDb sqlDb = new CommonDb(DBType.SQLServer);

                string connectStr = String.Format("Integrated Security=SSPI;Data Source={0};Network Library=DBNMPNTW;", SqlServer);
                sqlDb.OpenMSSQLWithConnectString(connectStr);

                if (sqlDb.IsConnectionOpen)
                {
                    namedPipesTest = true;
                    NPTestResult = "(Yes)";
                }
            }
            catch {}

            try
            {
                CommonDb sqlDb = new CommonDb(DBType.SQLServer);

                string connectStr = String.Format("Integrated Security=SSPI;Data Source={0};Network Library=DBMSSOCN;", SqlServer);
                sqlDb.OpenMSSQLWithConnectString(connectStr);
                if (sqlDb.IsConnectionOpen)
                {
                    TCPIPTest = true;
                    TCPTestResult = "(Yes)";
                }
            }
            catch {}

            // For example: "SQL01: Named Pipes (Yes), TCP/IP (No)".
            string resultStr = String.Format("{0}: Named Pipes {1}, TCP/IP {2}", SqlServer, NPTestResult, TCPTestResult);

            // Fail only when both protocols fail. One working protocol is enough for Info.
            if ( (! TCPIPTest) && (! namedPipesTest) )
            {
                this.SqlConnTest.AddTest(SdRptTbl.StatusType.Fail, resultStr, Grid.TextCell.WrapType.wrap);
            }
            else
            {
                this.SqlConnTest.AddTest(SdRptTbl.StatusType.Info, resultStr, Grid.TextCell.WrapType.wrap);
            }
        }
        /// <summary>
        /// Rebuilds SQLServers from scratch on every call, so the list never carries entries over
        /// from an earlier run.
        /// </summary>
        private void SetSQLServerList()
        {

            SQLServers = new List<string>();
            /* First try to find SQL servername from prodvars */
            try
            {

                    // The product variable may name several servers, which
                    // EVUtils.GetServerListFromCSString splits into list entries.
                    string svr = SdProdVar.Get<string>( Database , "EVSQL", "EV" ) ;
                    if( !string.IsNullOrEmpty( svr ) )
                        SQLServers.AddRange( EVUtils.GetServerListFromCSString( svr ) ) ;
                   

                    // The registry value is a fallback, read only when the product is installed on
                    // this machine and the product variable gave no servers.
                    if( SdProd.IsInstalled( Database, "EV" ) )
                    {
                        if( SQLServers == null || SQLServers.Count <= 0 )
                        {
                            StRegValue reg = StRegValue.LookupByPath( Database, @"HKEY_LOCAL_MACHINE\Software\KVS\Enterprise Vault\Directory\DirectoryService", "SQLServer Name", Alvovio.Diag.Framework.SystemView.LocalWOW64 ) ;

                            if( reg != null && reg.Exists )
                            {
                                svr = reg.Value ;
                                int ind = SQLServers.IndexOf( reg.Value );
                                if( ind < 0 )
                                    SQLServers.Add( reg.Value );
                      
                            }
                        }
                    }
           
            }
            catch( Exception Ex ) { }
        }

        /// <summary>
        /// Adds reporting services, SQLXML, MSXML6 and FIPS lines for one server. Any exception
        /// becomes a single FYI line, and lines added before it stay.
        /// </summary>
        private void ChkSQLServerReportingService(string serverName)
        {
            string SQLReportingServiceVersion;

            try
            {
                string serverNameOnly = serverName;
                // Registry and WMI calls target the machine, so the instance part is dropped:
                // "SQL01\INST1" becomes "SQL01".
                if (serverNameOnly.Contains("\\"))
                {
                    string [] TokenSqlInstance = serverNameOnly.Split('\\');
                    if (TokenSqlInstance.Length > 0)
                    {
                        serverNameOnly = TokenSqlInstance[0];
                    }
                }

                bool IsRunning = IsReportingInstalled(serverNameOnly, out SQLReportingServiceVersion);
                // The value comes from IsReportingInstalled, which is true when the reporting
                // services instance-names key can be enumerated on the remote machine.
                if( IsRunning )
                {
                    this.SqlReportingTest.AddTest( SdRptTbl.StatusType.Info, LtString.Format( "SQLSERVERREPORTINGSERVICE_LT", serverName, SQLReportingServiceVersion  ), Grid.TextCell.WrapType.wrap);
                }
                else
                {
                    this.SqlReportingTest.AddTest( SdRptTbl.StatusType.FYI, LtString.Format( "NOSQLSERVERREPORTINGSERVICE_LT", serverName ), Grid.TextCell.WrapType.wrap);
                }

                // The SQLXML and MSXML6 requirements are checked only for versions before EV12_0.
                if( this.EVVersion < EVVersionType.EV12_0 )
                {
                    bool bMxmlPresent;
                    int nMajorVersion;
                    ChkAddtionalReq(serverNameOnly, out bMxmlPresent, out nMajorVersion);
                    if (false == bMxmlPresent)
                    {
                        this.SqlReportingTest.AddTest(SdRptTbl.StatusType.FYI, LtString.Format("SqlMSXMLError_LT", serverName), Grid.TextCell.WrapType.wrap);
                    }
                    // nMajorVersion stays 0 when the SQLXML version cannot be read, so that case
                    // also gives the NOSQLXML line. A read version "4.0.1" gives 4, which is below
                    // 9 and likewise adds it.
                    if (nMajorVersion < 9)
                    {
                        this.SqlReportingTest.AddTest(SdRptTbl.StatusType.FYI, LtString.Format("NOSQLXML_LT", serverName), Grid.TextCell.WrapType.wrap);
                    }
                }

                bool bEnabled;
                // Only bEnabled is used. The FIPS line is added only when reporting services was
                // found and the policy is on; otherwise nothing is added.
                IsFIPSEnabled(serverNameOnly, out bEnabled);
                if (IsRunning)
                {
                    if (true == bEnabled)
                    {
                        this.SqlReportingTest.AddTest(SdRptTbl.StatusType.Info, LtString.Format("FIPS_LT", serverName, SQLReportingServiceVersion), Grid.TextCell.WrapType.wrap);
                    }
                }
            }
            catch( Exception Ex )
            {
                this.SqlReportingTest.AddTest( SdRptTbl.StatusType.FYI, LtString.Format( "SqlReportingFail_LT", serverName ), Grid.TextCell.WrapType.wrap );
            }

        }

        /// <summary>
        /// Returns true as soon as the instance-names key can be enumerated. Version is filled on a
        /// best-effort basis and may be empty even when true is returned.
        /// </summary>
        private bool IsReportingInstalled(string serverName, out string Version)
        {
            Version = string.Empty;
            String SQLReportingService = string.Empty;
            string SQLServerVersion = string.Empty;

            // If the first WMI registry connection fails, a second one is tried with the flag set
            // to true. Both failing counts as not installed.
            WMIRegHelper regHelper = new WMIRegHelper(serverName, false);
            if (!regHelper.IsConnected)
            {
                regHelper = new WMIRegHelper(serverName, true);
            }
            if (false == regHelper.IsConnected)
            {
                return false;
            }
            bool bInstalled = false;
            const string _SQLRSService = @"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\RS";
            string[] valueNames;
            int[] valueTypes;

            if (false == regHelper.EnumValues(
                WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE,
                _SQLRSService,
                out valueNames,
                out valueTypes))
            {
                return false;
            }
            else
            {
                bInstalled = true;
            }

            // The version is read from the Reporting Services key first. If that fails, the
            // instance id stored in the MSSQLSERVER value of the instance-names key is used to
            // build a path. For an id X this gives SOFTWARE\Microsoft\Microsoft SQL
            // Server\X\MSSQLServer\CurrentVersion, whose CurrentVersion value is read.
            const string _RSServiceFolder = @"SOFTWARE\Microsoft\Microsoft SQL Server\Reporting Services";

            string SQLVersion = string.Empty;

            if (false == regHelper.GetStringValue(
                WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE,
                _RSServiceFolder,
                "Version",
                out SQLVersion))
            {
                if (true == regHelper.GetStringValue(
                    WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE,
                    _SQLRSService,
                    "MSSQLSERVER",
                    out SQLReportingService))
                {
                    string SQLReportingVersion = string.Format(@"SOFTWARE\Microsoft\Microsoft SQL Server\{0}\MSSQLServer\CurrentVersion", SQLReportingService);
                    if (true == regHelper.GetStringValue(
                        WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE,
                        SQLReportingVersion,
                        "CurrentVersion",
                        out SQLServerVersion))
                    {
                        Version = SQLServerVersion;
                    }
                }
            }
            else
            {
                Version = SQLVersion;
            }
            return bInstalled;
        }

        /// <summary>
        /// Both outputs start at their "missing" values, false and 0, and are raised only by
        /// successful reads. Any failure leaves the values reached so far, and the caller turns
        /// them into FYI lines.
        /// </summary>
        private void ChkAddtionalReq(string serverName, out bool bbMSXML6Present, out int nSQLXMLMajorVer)
        {
            bbMSXML6Present = false;
            nSQLXMLMajorVer = 0;

            try
            {
                WMIRegHelper regHelper = new WMIRegHelper(serverName, false);
                if (!regHelper.IsConnected)
                {
                    regHelper = new WMIRegHelper(serverName, true);
                }
                if (false == regHelper.IsConnected)
                {
                    return;
                }
                const string _SQLXMLSetup = @"SOFTWARE\Microsoft\Microsoft SQL Server\SQLXML4\CurrentVersion";

                string SQLXMLVersion = string.Empty;

                if (true == regHelper.GetStringValue(
                    WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE,
                    _SQLXMLSetup,
                    "Version",
                    out SQLXMLVersion))
                {
                    string[] tokens = SQLXMLVersion.Split('.');
                    // int.Parse throws on a non-numeric first token. The catch below logs it, and
                    // nSQLXMLMajorVer stays 0.
                    nSQLXMLMajorVer = int.Parse(tokens[0]);
                }

                string SystemRoot;
                if (true == regHelper.GetStringValue(
                    WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE,
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion",
                    "SystemRoot",
                    out SystemRoot))
                {
                    // Built from the remote SystemRoot, so "C:\Windows" gives
                    // "C:\Windows\System32\MSXML6.DLL".
                    string M6FullPath = string.Format(@"{0}\System32\MSXML6.DLL", SystemRoot);

                    WMIHelper wmiHelper = new WMIHelper(serverName, false);
                    if (!wmiHelper.IsConnected)
                    {
                        wmiHelper = new WMIHelper(serverName, true);
                    }
                    if (!wmiHelper.IsConnected)
                    {
                        return;
                    }

                    // WQL string literals need each backslash doubled, so the NAME compared is
                    // C:\\Windows\\System32\\MSXML6.DLL.
                    string QueryString = string.Format("Select VERSION from CIM_DataFile where NAME='{0}'",
                            M6FullPath.Replace("\\", "\\\\"));

                    if (wmiHelper.RunQuery(QueryString))
                    {
                        ManagementObject wmiObject = wmiHelper.Next();
                        // Any returned CIM_DataFile row counts as present. The file's version is
                        // not checked.
                        if (null != wmiObject)
                        {
                            bbMSXML6Present = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are written to the diagnostics database's command log, not to the report.
                new CmdLogEntry( new ObjectName( this ), SdCmdLogTbl.EntryType.Error, "SQLXML:" + e.Message ).Write( this.Database );
            }
        }

        /// <summary>
        /// Reads the FIPSAlgorithmPolicy DWORD under Lsa. If that read fails or gives -1, it reads
        /// Enabled under the FIPSAlgorithmPolicy subkey instead. bEnabled is true only when the
        /// value finally held is 1. Exceptions are logged and leave bEnabled false.
        /// </summary>
        private bool IsFIPSEnabled(string serverName, out bool bEnabled)
        {
            bool bRet = false;
            bEnabled = false;

            try
            {
                string RegPath = @"System\CurrentControlSet\Control\Lsa";
                long value = 0;

                WMIRegHelper regHelper = new WMIRegHelper(serverName, false);
                if (!regHelper.IsConnected)
                {
                    regHelper = new WMIRegHelper(serverName, true);
                }
                if (!regHelper.IsConnected)
                {
                    return false;
                }

                if (false == regHelper.GetDWORDValue(
                    WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE,
                    RegPath,
                    "FIPSAlgorithmPolicy",
                    out value)
                    || -1 == value)
                {
                    bRet = true;
                    RegPath = string.Empty;
                    RegPath = @"System\CurrentControlSet\Control\Lsa\FIPSAlgorithmPolicy";
                    if (true == regHelper.GetDWORDValue(
                        WMIRegHelper.RegHive.HKEY_LOCAL_MACHINE,
                        RegPath,
                        "Enabled",
                        out value))
                    {
                        bRet = true;
                    }
                }
                if( 1 == value)
                {
                    bEnabled = true;
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry( new ObjectName( this ), SdCmdLogTbl.EntryType.Error, "FIPS " + e.Message ).Write( this.Database );
            }

            return bRet;
        }
        /// <summary>
        /// Compares the server's default collation with the collation of each database whose name
        /// starts with EV or EnterpriseVault. Each database gets its own Pass or Fail line.
        /// </summary>
        private void ChkEVCollation(CommonDb SqlDb)
        {
            try
            {
                string sqlquery = "SELECT CONVERT(char(128), SERVERPROPERTY('collation'))";
                DataTable collation = Sql.ExecuteRows(SqlDb, sqlquery, DbException.Throw.Yes);
                // CONVERT to char(128) pads with spaces, so both sides are trimmed before
                // comparing.
                string masterCollation = collation.Rows[0][0].ToString().Trim();

                sqlquery = string.Empty;
                sqlquery = "select NAME from sysdatabases where Name like 'EV%' or Name like 'EnterpriseVault%'";
                collation.Clear();
                collation = Sql.ExecuteRows(SqlDb, sqlquery, DbException.Throw.Yes);

                DataTable dataBasecollation;
                // No matching database gives a single Pass line for this server.
                if (collation != null && collation.Rows.Count > 0)
                {
                    foreach (DataRow dr in collation.Rows)
                    {
                        sqlquery = string.Empty;
                        sqlquery = string.Format("SELECT DATABASEPROPERTYEX('{0}', 'Collation')",
                        dr["NAME"].ToString().Replace("'", "''"));

                        dataBasecollation = Sql.ExecuteRows(SqlDb, sqlquery, DbException.Throw.Yes);

                        // string.Equals is an exact, case-sensitive comparison. For example,
                        // "SQL_Latin1_General_CP1_CI_AS" against "Latin1_General_CI_AS" gives a
                        // Fail line that names both collations.
                        if (string.Equals(masterCollation, dataBasecollation.Rows[0][0].ToString().Trim()))
                        {
                            SqlCollationTest.AddTest(SdRptTbl.StatusType.Pass,
                                LtString.Format("SQLSERVERCOLLATION_LT", SqlDb.DataSource, dr["NAME"].ToString()),
                                Grid.TextCell.WrapType.wrap);
                        }
                        else
                        {
                            SqlCollationTest.AddTest(SdRptTbl.StatusType.Fail,
                                LtString.Format("SQLSERVERBadCOLLATION_LT", SqlDb.DataSource, masterCollation, dr["NAME"].ToString(), dataBasecollation.Rows[0][0].ToString()),
                                Grid.TextCell.WrapType.wrap);
                        }
                    }
                }
                else
                {
                    SqlCollationTest.AddTest(SdRptTbl.StatusType.Pass,
                        LtString.Format("SQLSERVERCompatibility_ERROR_LT", SqlDb.DataSource),
                        Grid.TextCell.WrapType.wrap);
                }
            }
            catch (Exception ex)
            {
                // Unlike most checks, a failure here ends the check quietly, keeping any lines
                // already added, and never reaches the catch in RunTests.
                return;
            }
        }
        /// <summary>
        /// Flags databases whose name contains EnterpriseVault or EV and whose compatibility level
        /// is below 90. The section gets one summary line per server.
        /// </summary>
        private void ChkSQLServerCompatibility( CommonDb SqlDb )
        {
            string strSqlQuery = @"select name, compatibility_level as Result from sys.databases with (nolock) where name like '%EnterpriseVault%' or name like '%EV%'"  ;

            DataTable dtCompatibility = Sql.ExecuteRows( SqlDb, strSqlQuery, DbException.Throw.Yes ) ;
            // No matching database is reported as Fail.
            if( dtCompatibility.Rows.Count <= 0 )
            {
                SqlCompatibilityTest.AddTest( SdRptTbl.StatusType.Fail, LtString.Format( "SQLSERVERCompatibility_ERROR_LT", SqlDb.DataSource ), Grid.TextCell.WrapType.wrap );
                return;
            }

            bool retVal = true ;
            string dbNames = string.Empty;
            foreach( DataRow dr in dtCompatibility.Rows )
            {
                // Level 90 is the SQL Server 2005 compatibility level. For example, databases A at
                // 80 and B at 100 give dbNames "A" and one FYI line. A second low database C would
                // give "A, C".
                if( Convert.ToInt32( dr["Result"] ) < 90 )
                {
                    retVal = false ;
                    if( string.IsNullOrEmpty( dbNames ) )
                    {
                        dbNames = dr["name"].ToString();
                    }
                    else
                    {
                        dbNames += string.Format( ", {0}", dr["name"].ToString() );
                    }
                }
            }   

            if( retVal == false)
            {
                  SqlCompatibilityTest.AddTest( SdRptTbl.StatusType.FYI, LtString.Format( "SQLSERVERCompatibility_WARNING_LT", SqlDb.DataSource, dbNames ), Grid.TextCell.WrapType.wrap );
            }
            else
            {
                  SqlCompatibilityTest.AddTest( SdRptTbl.StatusType.Info, LtString.Format( "SQLSERVERCompatibility_Ok_LT", SqlDb.DataSource ), Grid.TextCell.WrapType.wrap );
            }

        }

    }
}
