/*
 * Runs extra diagnostic queries against the console's database when an application setting asks
 * for it, and stores the results in the local data store as tables, grid views and collected XML
 * files. Run calls GetSEPMDBInfo, which reads credentials and the database URL from the
 * application variables, finds the install folder and version, and then calls ExecuteDBQueries.
 * The fields that GetSEPMDBInfo fills are read by everything after it, so that call order is
 * required. ExecuteDBQueries splits the URL into server, port and database and picks a vendor
 * branch: SQL Server is queried over an ADO.NET connection, while SYBASE is queried by running an
 * external command-line tool whose text output is parsed back into tables. The shared
 * collectorStatus field carries the outcome back to Run.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using System.Text;
using Alvovio.Diag;
using Alvovio.Help;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.WinApi;
using System.Data.Common;

namespace Alvovio.Diag.Products
{
    public class AdditionalDBQueries : Collector
    {
        /// <summary>
        /// Label shown for this collector's progress, looked up through the translation table by
        /// its resource key.
        /// </summary>
        public override string ProgressOperation
        {
            get
            {
                return LtStringEx.Translate("AdditionalDBQueries_LT", null, null);
            }
        }

        /// <summary>
        /// This starts as Failed. Run returns whatever the steps below leave here: a database
        /// branch that has run its queries sets Success; the other paths leave Failed or set Error.
        /// </summary>
        SdCmdTbl.Status collectorStatus = SdCmdTbl.Status.Failed;

        /// <summary>
        /// Set by GetSEPMDBInfo from the version check. In this class it is only named in user
        /// messages and log lines when URL parsing fails.
        /// </summary>
        string ServerXmlConfFile;
        /// <summary>
        /// Raw database URL from the application variables. The vendor is chosen by substring tests
        /// on it, and server, port and database are taken from fixed positions after splitting it.
        /// </summary>
        string DBURL;
        string UserName;
        /// <summary>
        /// Install folder from the path mapping. The properties file, the XML config path and the
        /// dbisqlc.exe path used by RunDBISQLTool are all built under it.
        /// </summary>
        string TargetDir;
        string ServerConfFile;
        string DbiSqlcExe;
        string DBVendor;
        /// <summary>
        /// Chooses which set of split positions ExecuteDBQueries uses to read the URL. It is
        /// assigned on every path through the version check in GetSEPMDBInfo.
        /// </summary>
        bool IsVersion11 = false;
        /// <summary>
        /// When true, the SQL Server connection string uses Trusted_Connection with no user or
        /// password, and a domain segment is required whenever the URL contains a domain marker.
        /// </summary>
        bool TrustedAuthentication;
        /// <summary>
        /// Set only when dbisqlc.exe exists in the client bin folder named in the properties file.
        /// The SYBASE branch throws if it is false.
        /// </summary>
        bool DbToolsInstalled;
        /// <summary>
        /// Defaults to true when the setting is absent. It gates the XML settings-object export in
        /// both vendor branches.
        /// </summary>
        bool collectXmlSchemas;

        /// <summary>
        /// May be null if the setting is absent. It is read through GetStringInsecure to build the
        /// SQL login string and the tool arguments, and MaskPassword checks it for null first.
        /// </summary>
        SdSecureString Password;
        SdVersion EPConsoleVersion;

        /// <summary>
        /// Any exception thrown by the setup or query code reaches this catch, is logged with its
        /// message and stack trace, is reported, and sets Error. Otherwise the method returns
        /// whatever status the branches left. For example, the SYBASE branch throws when the tools
        /// are missing, so that run ends as Error.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {

            try
            {
                GetSEPMDBInfo();
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.StackTrace).Write(Db);
                e.ReportToAlvovio(Db);
                collectorStatus = SdCmdTbl.Status.Error;
            }

            return collectorStatus;
        }

        /// <summary>
        /// Gathers connection settings and install facts into the fields, then hands off to
        /// ExecuteDBQueries. Each early return leaves collectorStatus where that path set it.
        /// </summary>
        void GetSEPMDBInfo()
        {
            // The setting defaults to false, so nothing runs unless it is set explicitly. This
            // return leaves the initial Failed status.
            if (!App.Current.VarList.Get<bool>("SEPMDB.RunAdditionalDbQueries", false)) return;

            Password = App.Current.VarList.Get<SdSecureString>("SEPMDB.DBPassword", null);
            UserName = App.Current.VarList.Get<string>("SEPMDB.DBUser", "");
            TrustedAuthentication = App.Current.VarList.Get<bool>("SEPMDB.TrustedCrendentials", false);
            collectXmlSchemas = App.Current.VarList.Get<bool>("SEPMDB.CollectXMLSchemas", true);
            DBURL = App.Current.VarList.Get<string>("SEPMDB.DBURL", "");

            // With no URL there is nothing to parse, so the run stops here with InsufficientPrivs
            // before any folder or version lookup.
            if (string.IsNullOrEmpty(DBURL))
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, "SEPM Database URL not found.").Write(Db);
                collectorStatus = SdCmdTbl.Status.InsufficientPrivs;
                return;
            }

            TargetDir = FsRegMap.GetPath(Db, "EPConsole.Folder.TargetDir");
            ServerConfFile = Path.Combine(TargetDir , @"tomcat\etc\conf.properties");
            // The version is read before the tool lookup but is only used by the comparisons
            // below.
            EPConsoleVersion = new SdVersion(SdVersion.Type.General, SdProd.GetVersion(Db, "EPConsole"));

            // The value comes from a properties file, where ':' may appear escaped as '\:'. The
            // replacement turns C\:\dir back into C:\dir so File.Exists sees a usable path.
            string toolslocation = ConfigFileInfo.LookupProperty(ServerConfFile, "scm.db.client.bin");
            if (!string.IsNullOrEmpty(toolslocation))
                toolslocation = toolslocation.Replace("\\:", ":");
            DbToolsInstalled = false;
            // The tool counts as installed only if the exact file is found. DbiSqlcExe keeps that
            // full path.
            if (File.Exists(toolslocation + @"\dbisqlc.exe"))
            {
                DbiSqlcExe = toolslocation + @"\dbisqlc.exe";
                DbToolsInstalled = true;
            }
            
            // A version above 11.0.7000.975 uses the first URL layout and server.xml. Otherwise a
            // second comparison against 12.0 sets the flag, and both of those cases use Root.xml.
            SdVersion.Result res = EPConsoleVersion.CompareTo("11.0.7000.975");
            if (res == SdVersion.Result.GreaterThan)
            {
                IsVersion11 = true;
                ServerXmlConfFile = Path.Combine(TargetDir , @"tomcat\conf\server.xml");
            }
            else
            {
                res = EPConsoleVersion.CompareTo("12.0");

                if (res == SdVersion.Result.GreaterThan)
                {
                    IsVersion11 = true;
                    ServerXmlConfFile = Path.Combine(TargetDir, @"tomcat\conf\Catalina\localhost\Root.xml");
                }
                else
                {
                    IsVersion11 = false;
                    ServerXmlConfFile = Path.Combine(TargetDir , @"tomcat\conf\Catalina\localhost\Root.xml");
                }
            }
            // Runs only when the URL was present. Every field it reads has been assigned by this
            // point.
            ExecuteDBQueries();
        }
        
   
        

        /// <summary>
        /// Derives vendor, server, port and database from DBURL, then runs that vendor's query set.
        /// Unparsable or unsupported URLs show a message and return, leaving the status at Failed.
        /// Each vendor section writes its own tables and views and sets Success when it gets
        /// through.
        /// </summary>
        void ExecuteDBQueries()
        {
            // connstring starts null and is only filled in the SQL Server section. The other three
            // are assigned on every path that reaches the vendor sections.
            string server, port, database, connstring = null;
            // Set when the URL names an instance. The port is then left out of the data source,
            // because the instance name is used instead.
            bool Instancename = false;

            if (IsVersion11)
            {
                if (DBURL.Contains(":sqlserver:"))
                {
                    DBVendor = "Microsoft SQL Server";
                    string[] dburl_version11 = DBURL.Split(new Char[] { ':', '/', ';' });
                    server = dburl_version11[5];
                    port = dburl_version11[6];
                    database = dburl_version11[7];

                    // A URL with fewer than nine segments makes this index throw. That exception
                    // goes to Run's catch and ends the run as Error.
                    string instanceSegment = dburl_version11[8];

                    if (instanceSegment.StartsWith("instance"))
                    {
                        string[] servertmp = instanceSegment.Split(new Char[] { '=' });
                        try
                        {
                            server = server + @"\" + servertmp[1];
                            Instancename = true;
                        }
                        catch (Exception ex)
                        {
                            Ui.LtMessageBox.Show(LtString.Format("UnknownDBInstance_LT", ServerXmlConfFile), null);
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warning, "Unable to determine database instance name" + ex.ToString()).Write(Db);
                            return;
                        }

                    }
                    
                    // This layout looks for the marker with two semicolons, which leaves an empty
                    // entry, so the domain segment is searched at positions 10 and 11. If neither
                    // holds domain=, the user is told and the run returns with Failed.
                    if (DBURL.Contains(";;domain=") && TrustedAuthentication)
                    {
                        if (dburl_version11[10].Contains("domain="))
                        {
                            string[] tmpDomain = dburl_version11[10].Split(new Char[] { '=', '<' });
                        }
                        else if (dburl_version11[11].Contains("domain="))
                        {
                            string[] tmpDomain = dburl_version11[11].Split(new Char[] { '=', '<' });
                        }
                        else
                        {
                            Ui.LtMessageBox.Show(LtString.Format("DBDomain_TrustedAuthError_LT", ServerXmlConfFile), null);
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Unable to set database domain for trusted authentication from file " + ServerXmlConfFile).Write(Db);
                            return;
                        }
                    }
                }
                else if (DBURL.Contains(":sybase:"))
                {
                    DBVendor = "SYBASE";
                    string[] dburl_version11 = DBURL.Split(new Char[] { ':', '/', ';' });
                    server = dburl_version11[3];
                    port = dburl_version11[4];
                    database = dburl_version11[5];
                }
                else
                {
                    // The resource key is passed as the text itself here, with no LtString.Format
                    // wrapping.
                    Ui.LtMessageBox.Show("UnknownDatabase_LT", null);
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Unsupported system/database installed").Write(Db);
                    return;
                }
            }
            else
            {
                if (DBURL.Contains(":sqlserver:"))
                {
                    DBVendor = "Microsoft SQL Server";
                    string[] dburl = DBURL.Split(new Char[] { ':', '/', ';' });
                    // Older major releases keep the same positions as the first layout. Later ones
                    // move server and port one slot left and take the database from a key=value
                    // segment.
                    if (EPConsole.Local.MajorRelease <= EPConsole.MajorRelease.SEP_12_1_6)
                    {
                        server = dburl[5];
                        port = dburl[6];
                        database = dburl[7];
                    }
                    else
                    {
                        server = dburl[4];
                        port = dburl[5];
                        database = dburl[7].StartAfter("=");
                    }
                    string instanceSegment;
                    // Unlike the first layout, a missing segment 8 is tolerated: N/A never starts
                    // with instance, so the server is used as-is.
                    try
                    {
                        instanceSegment = dburl[8];
                    }
                    catch
                    {
                        instanceSegment = "N/A";
                    }

                    if (instanceSegment.StartsWith("instance"))
                    {
                        string[] servertmp = instanceSegment.Split(new Char[] { '=' });
                        try
                        {
                            server = server + @"\" + servertmp[1];
                            Instancename = true;
                        }
                        catch (Exception ex)
                        {
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                            Ui.LtMessageBox.Show(LtString.Format("UnknownDBInstance_LT", ServerXmlConfFile), null);
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warning, "Unable to determine database instance name" + ex.ToString()).Write(Db);
                            return;
                        }

                    }

                    // Here the marker has one semicolon, so the domain is looked for at positions
                    // 8 and 9. Failing both shows a message and returns with Failed.
                    if (DBURL.Contains(";domain=") && TrustedAuthentication)
                    {
                        if (dburl[8].Contains("domain="))
                        {
                            string[] tmpDomain = dburl[8].Split(new Char[] { '=', '<' });
                        }
                        else if (dburl[9].Contains("domain="))
                        {
                            string[] tmpDomain = dburl[9].Split(new Char[] { '=', '<' });
                        }
                        else
                        {
                            Ui.LtMessageBox.Show(LtString.Format("DBDomain_TrustedAuthError_LT", ServerXmlConfFile), null);
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Unable to set database domain for trusted authentication").Write(Db);
                            return;
                        }
                    }
                }
                else if (DBURL.Contains(":ianywhere:"))
                {
                    DBVendor = "SYBASE";
                    // '=' is also a separator here, so each key=value segment takes two entries.
                    // That is why the indices read are two apart.
                    string[] dburl = DBURL.Split(new Char[] { ':', '/', ';', '=' });
                    server = dburl[8];
                    port = dburl[10];
                    database = dburl[12];
                }
                else if (DBURL.Contains(":sqlanywhere:"))
                {
                    DBVendor = "SYBASE";
                    string[] dburl = DBURL.Split(new Char[] { ':', '/', ';', '=' });
                    server = dburl[6];
                    port = dburl[8];
                    database = dburl[10];
                }
                else
                {
                    Ui.LtMessageBox.Show("UnknownDatabase_LT", null);
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Unsupported system/database installed").Write(Db);
                    return;
                }
            }

            if (DBVendor.Equals("Microsoft SQL Server"))
            {
                //connection string  
                if (TrustedAuthentication)
                {
                    // Trusted mode puts no user or password in the string. The other mode embeds
                    // the plain-text password.
                    if (Instancename)
                    {
                        connstring = @"Data Source=" + server + "; Network Library=DBMSSOCN; Initial Catalog=" + database
                        + "; Trusted_Connection=True; Connect Timeout=300";
                    }
                    else
                    {
                        connstring = @"Data Source=" + server + "," + port + "; Network Library=DBMSSOCN; Initial Catalog=" + database
                        + "; Trusted_Connection=True; Connect Timeout=300";
                    }

                }
                else
                {
                    if (Instancename)
                    {
                        connstring = @"Data Source=" + server + "; Network Library=DBMSSOCN; Initial Catalog=" + database
                        + "; User ID=" + UserName + "; Password=" + Password.GetStringInsecure() + "; Connect Timeout=300";
                    }
                    else
                    {

                        connstring = @"Data Source=" + server + "," + port + "; Network Library=DBMSSOCN; Initial Catalog=" + database
                        + "; User ID=" + UserName + "; Password=" + Password.GetStringInsecure() + "; Connect Timeout=300";
                    }
                }
                //connection   
                
                 DbDataAdapter da = null;
                    // Both are declared outside the try so the finally block can dispose whatever
                    // was created, even after a failure partway through.
                    DbConnection cnn = null;

                    try
                    {
                        //create connection factory  
                        SqlServerFactory factory = new SqlServerFactory();
                        //get connection object here  
                        cnn = factory.CreateConnection();
                        //connection String  
                        cnn.ConnectionString = connstring;
                        try
                        {
                            // A failed open is logged, sets Error and returns. The finally block
                            // still disposes the connection.
                            cnn.Open();
                        }
                        catch (Exception ex)
                        {
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                            collectorStatus = SdCmdTbl.Status.Error;
                            return;
                        }
                        //get adapter from factory  
                        da = factory.CreateDataAdaptor();
                        //create command  
                        da.SelectCommand = factory.CreateCommand(); ;
                        da.SelectCommand.CommandType = CommandType.Text;
                        //Assign connection  
                        da.SelectCommand.Connection = cnn;
                        // If the connection is not open, no query runs and the status stays
                        // Failed.
                        if (cnn.State == ConnectionState.Open)
                        {
                            #region SEPM SQL Server Queries

                            List<SEPMTABLES> SqlServerDbQueries = new List<SEPMTABLES>();

                            // Top 20 statements by total CPU. total_worker_time is in
                            // microseconds, so dividing by 1,000,000 gives seconds. SUBSTRING
                            // works on byte offsets: start 20 and end 60 give characters 11 to 31,
                            // a length of (60-20)/2+1 = 21. An end offset of -1 means the text
                            // runs to the end. Rows with zero elapsed time are excluded so the
                            // percentage divisions never divide by zero.
                            SEPMTABLES SQLServerCPUIntensiveQueryInfo = new SEPMTABLES(
                                                                        "CPUINTENSIVEINFO",
                                                                        @"SELECT TOP 20 CAST((qs.total_worker_time) / 1000000.0 AS DECIMAL(28,2)) AS Total_CPU_Time,
		                                    CAST(qs.total_worker_time * 100.0 / qs.total_elapsed_time AS DECIMAL(28, 2)) AS CPU,
		                                    CAST((qs.total_elapsed_time - qs.total_worker_time)* 100.0 / qs.total_elapsed_time AS DECIMAL(28, 2)) AS Waiting,
		                                    qs.execution_count AS execution_count,
		                                    CAST((qs.total_worker_time) / 1000000.0/ qs.execution_count AS DECIMAL(28, 2)) AS Average_CPU_Time,
		                                    SUBSTRING (qt.text,(qs.statement_start_offset/2) + 1, ((CASE WHEN qs.statement_end_offset = -1 THEN LEN(CONVERT(NVARCHAR(MAX), qt.text)) * 2 ELSE qs.statement_end_offset END - qs.statement_start_offset)/2) + 1) AS sqlText,
		                                    DB_NAME(qt.dbid) AS DatabaseName 
		                                    FROM sys.dm_exec_query_stats qs 
		                                    CROSS APPLY sys.dm_exec_sql_text(qs.sql_handle) as qt 
		                                    WHERE qs.total_elapsed_time > 0 
		                                    ORDER BY Total_CPU_Time DESC");
                            SqlServerDbQueries.Add(SQLServerCPUIntensiveQueryInfo);

                            // Lists current lock requests in the connected database, joined to
                            // their objects, sessions, transactions and the last SQL text of each
                            // session. Because the joins are inner, locks without a matching
                            // partition, session transaction or connection are left out.
                            SEPMTABLES SQLServerDeadLockInfo = new SEPMTABLES(
                                                                        "DEADLOCKINFO",
                                                                        @"SELECT  L.request_session_id AS SPID,
		                                                                DB_NAME(L.resource_database_id) AS DatabaseName,
		                                                                O.Name AS LockedObjectName,
		                                                                P.object_id AS LockedObjectId,
		                                                                L.resource_type AS LockedResource,
		                                                                L.request_mode AS LockType,
		                                                                ES.login_name AS LoginName,
		                                                                ES.host_name AS HostName,
		                                                                ES.last_request_start_time AS LastRequestStartTime,
		                                                                ES.last_request_end_time AS LastRequestEndTime,
		                                                                ES.status AS Status,
		                                                                ST.text AS SqlStatementText,
		                                                                TST.is_user_transaction as IsUserTransaction,
		                                                                AT.name as TransactionName
		                                                                FROM sys.dm_tran_locks L
		                                                                JOIN sys.partitions P ON P.hobt_id = L.resource_associated_entity_id
		                                                                JOIN sys.objects O ON O.object_id = P.object_id
		                                                                JOIN sys.dm_exec_sessions ES ON ES.session_id = L.request_session_id
		                                                                JOIN sys.dm_tran_session_transactions TST ON ES.session_id = TST.session_id
		                                                                JOIN sys.dm_tran_active_transactions AT ON TST.transaction_id = AT.transaction_id
		                                                                JOIN sys.dm_exec_connections CN ON CN.session_id = ES.session_id
		                                                                CROSS APPLY sys.dm_exec_sql_text(CN.most_recent_sql_handle) AS ST
		                                                                WHERE   resource_database_id = db_id()
		                                                                ORDER BY L.request_session_id");

                            SqlServerDbQueries.Add(SQLServerDeadLockInfo);

                            // Joins index physical stats to sys.indexes on object and index id. It
                            // drops rows whose index name is empty or null and sorts the rest by
                            // fragmentation, highest first.
                            SEPMTABLES SQLServerTableIndexFragmentationInfo = new SEPMTABLES(
                                                                        "TABLES_INDEXFRAGMENTATION",
                                                                        @"SELECT a.index_id as IndexId, name, avg_fragmentation_in_percent, index_type_desc, fragment_count, page_count,index_depth, index_level,allow_row_locks,allow_page_locks 
		                                                FROM sys.dm_db_index_physical_stats (DB_ID(), OBJECT_ID(N'TABLE_NAME'), NULL, NULL, NULL) AS a JOIN sys.indexes AS b ON a.object_id = b.object_id AND a.index_id = b.index_id WHERE IsNull(name, '') <> '' order by avg_fragmentation_in_percent desc;");

                            SqlServerDbQueries.Add(SQLServerTableIndexFragmentationInfo);

                            // Top 20 statements by logical reads plus writes, with averages per
                            // execution. Duration is converted from microseconds to seconds.
                            SEPMTABLES SQLServerIOQueryInfo = new SEPMTABLES(
                                                                       "IOQUERY",
                                                                       @"SELECT TOP 20 Total_IO = (qs.total_logical_reads + qs.total_logical_writes),
		                                                    Average_IO = (qs.total_logical_reads + qs.total_logical_writes) /qs.execution_count,
		                                                    qs.execution_count AS execution_count,
		                                                    CAST(qs.total_elapsed_time / 1000000.0 / qs.execution_count AS DECIMAL(28, 2)) AS Average_Duration,
		                                                    SUBSTRING (qt.text,(qs.statement_start_offset/2) + 1, ((CASE WHEN qs.statement_end_offset = -1 THEN LEN(CONVERT(NVARCHAR(MAX), qt.text)) * 2 ELSE qs.statement_end_offset END - qs.statement_start_offset)/2) + 1) AS sqlText,
		                                                    DB_NAME(qt.dbid) AS DatabaseName 
		                                                    FROM sys.dm_exec_query_stats qs 
		                                                    CROSS APPLY sys.dm_exec_sql_text(qs.sql_handle) as qt 
		                                                    ORDER BY Total_IO DESC");

                            SqlServerDbQueries.Add(SQLServerIOQueryInfo);

                            // Top 20 statements by total elapsed time, with CPU and waiting shares
                            // as percentages. It uses the same zero-elapsed filter as the CPU
                            // query so the divisions stay valid.
                            SEPMTABLES SQLServerLongrunningQueryInfo = new SEPMTABLES(
                                                                        "LONGRUNNINGQUERY",
                                                                            @"		SELECT TOP 20 CAST(qs.total_elapsed_time / 1000000.0 AS DECIMAL(28, 2)) AS Total_Duration,
		                                                            CAST(qs.total_worker_time * 100.0 / qs.total_elapsed_time AS DECIMAL(28, 2)) AS CPU,
		                                                            CAST((qs.total_elapsed_time - qs.total_worker_time)* 100.0 / qs.total_elapsed_time AS DECIMAL(28, 2)) AS Waiting,
		                                                            qs.execution_count AS execution_count,
		                                                            CAST(qs.total_elapsed_time / 1000000.0 / qs.execution_count AS DECIMAL(28, 2)) AS Average_Duration,
		                                                            SUBSTRING (qt.text,(qs.statement_start_offset/2) + 1, ((CASE WHEN qs.statement_end_offset = -1 THEN LEN(CONVERT(NVARCHAR(MAX), qt.text)) * 2 ELSE qs.statement_end_offset END - qs.statement_start_offset)/2) + 1) AS sqlText,
		                                                            DB_NAME(qt.dbid) AS DatabaseName 
		                                                            FROM sys.dm_exec_query_stats qs 
		                                                            CROSS APPLY sys.dm_exec_sql_text(qs.sql_handle) as qt 
		                                                            WHERE qs.total_elapsed_time > 0 
		                                                            ORDER BY qs.total_elapsed_time DESC");

                            SqlServerDbQueries.Add(SQLServerLongrunningQueryInfo);

                            // Each query is isolated: a failure is logged with its SQL text and
                            // the loop moves on, so one bad query does not stop the rest.
                            foreach (SEPMTABLES query in SqlServerDbQueries)
                            {
                                try
                                {
                                    DataTable dt = new DataTable();
                                    dt.TableName = query.TableName;
                                    da.SelectCommand.CommandText = query.TableQuery;
                                    //Fill DataTable  
                                    da.Fill(dt);
                                    // The rows are copied into a local table named after
                                    // TableName. The view is then registered under the
                                    // AdditionalInfo folder with a timestamped title.
                                    WriteToSDBZ(dt);
                                    AddQueryView(dt.TableName, string.Format(@"DataByApplication_LT\Alvovio_LT\EPConsole_LT\AdditionalInfo_LT\{0}", dt.TableName));
                                }
                                catch (Exception ex)
                                {
                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, "AdditionalDBQueries Error for query").Write(Db);
                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, query.TableQuery).Write(Db);
                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                                }


                            }


                            /*********************** Who2 Query ***********************************/



                            DataTable WhoDatatable = null;

                            // One builder is reused for all sessions and emptied before each one.
                            StringBuilder sb = new StringBuilder();

                            try
                            {
                                DataTable dt = new DataTable();
                                // sp_who2 returns one row per session. Its rows are copied into a
                                // new table so a SQLTEXT column can be added to the result.
                                da.SelectCommand.CommandText = @"exec sp_who2;";
                                //Fill DataTable  
                                da.Fill(dt);
                                WhoDatatable = dt.Copy();
                                WhoDatatable.Columns.Add("SQLTEXT");

                                for (int i = 0; i < WhoDatatable.Rows.Count; i++)
                                {
                                    DataRow dr = WhoDatatable.Rows[i];

                                    // SPID comes back as a column value and is converted to an int
                                    // for the DBCC statement. A value that cannot be converted
                                    // throws, and this whole sp_who2 step ends in the catch below.
                                    int spid = Convert.ToInt32(dr["SPID"]);
                                    sb.Remove(0, sb.Length);
                                    DataTable dt1 = new DataTable();
                                    // Each session costs one more round trip. Only the first row
                                    // of the input buffer result is used.
                                    da.SelectCommand.CommandText = @"DBCC INPUTBUFFER(" + spid + ")";
                                    da.Fill(dt1);

                                    if (dt1.Rows.Count > 0)
                                    {
                                        foreach (DataColumn dc in dt1.Columns)
                                        {
                                            // Each column is written as name:value followed by a
                                            // separator. For columns EventType and EventInfo the
                                            // cell becomes EventType:Language Event ||
                                            // EventInfo:select 1 || .
                                            sb.Append(dc.ColumnName + ":" + dt1.Rows[0][dc].ToString() + " || ");
                                        }
                                        // Sessions whose buffer comes back empty keep a blank
                                        // SQLTEXT.
                                        dr["SQLTEXT"] = sb.ToString();
                                    }

                                }

                                WhoDatatable.TableName = "WHO2QUERY";
                                WriteToSDBZ(WhoDatatable);
                                // SPID is given an int display type for the grid, so it is shown
                                // as a number rather than text.
                                AddQueryView(WhoDatatable.TableName, string.Format(@"DataByApplication_LT\Alvovio_LT\EPConsole_LT\AdditionalInfo_LT\{0}", WhoDatatable.TableName), new List<FieldDisplayType> { new FieldDisplayType("SPID", typeof(int)) });
                            }
                            catch (Exception ex)
                            {
                                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, "AdditionalDBQueries Error for query").Write(Db);
                                if (WhoDatatable != null)
                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, WhoDatatable.TableName).Write(Db);
                                else
                                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                            }


                            #endregion

                            #region XMLSchemas

                            // Defaults to true (see SEPMDB.CollectXMLSchemas). The settings
                            // objects are stored as binary content, converted here to xml, and
                            // only rows with deleted = 0 (live objects) are read.
                            if (collectXmlSchemas)
                            {
                                // Two queries read stored settings objects: the binary content is
                                // converted to XML and only rows with deleted = 0 are kept.
                                // BASIC_METADATA also excludes two administrator types in SQL.
                                List<SEPMTABLES> SqlServerXMLSchemasDbQueries = new List<SEPMTABLES>();

                                SEPMTABLES SQLServerSchemaSystemState = new SEPMTABLES(
                                                                            "SYSTEM_STATE",
                                                                            "select type, convert(xml, convert(varbinary(max), content)) xmlschema from system_state WHERE deleted =0;");

                                SqlServerXMLSchemasDbQueries.Add(SQLServerSchemaSystemState);

                                SEPMTABLES SQLServerSchemaBasicMetadata = new SEPMTABLES(
                                                                            "BASIC_METADATA",
                                                                            "select type, convert(xml, convert(varbinary(max), content)) xmlschema from basic_metadata WHERE UPPER(type) <> 'SYSADMINISTRATORARRAY' and Upper(type) <> 'ADMINCONTEXT' and deleted=0;");

                                SqlServerXMLSchemasDbQueries.Add(SQLServerSchemaBasicMetadata);

                                string ParentFolderName = @"DataByApplication_LT\Alvovio_LT\EPConsole_LT\AdditionalInfo_LT\";
                                // The folder title includes the current time, so each run creates
                                // its own folder of XML files.
                                string SchemaFolderName = LtString.Format("XmlSchemaObjects_LT", "(" + DateTime.Now.ToString() + ")");
                                string TableFolder = ParentFolderName + SchemaFolderName;

                                foreach (SEPMTABLES SQLServerDbQuery in SqlServerXMLSchemasDbQueries)
                                {
                                    try
                                    {
                                        DataTable dt = new DataTable();
                                        dt.TableName = SQLServerDbQuery.TableName;
                                        da.SelectCommand.CommandText = SQLServerDbQuery.TableQuery;
                                        //Fill DataTable  
                                        da.Fill(dt);

                                        // Groups XML values by their type column, so each type
                                        // becomes one file list with one file per row.
                                        Dictionary<string, List<string>> results = new Dictionary<string, List<string>>();

                                        if (dt.Rows.Count > 0)
                                        {
                                            // The progress bar is sized by the row count. It
                                            // advances once per type group below.
                                            ResetProgress(ProgressModeType.Determinate, "XmlSchemaCollectInfo_LT", dt.Rows.Count, 1);

                                            foreach (DataRow dr in dt.Rows)
                                            {
                                                string _key = dr["type"].ToString();
                                                string _value = dr["xmlschema"].ToString();

                                                if (results.ContainsKey(_key))
                                                {
                                                    results[_key].Add(_value);
                                                }
                                                else
                                                {
                                                    results.Add(_key, new List<string> { _value });
                                                }
                                            }

                                            // Views are placed under folder, then query table
                                            // name, then type, such as ...\SYSTEM_STATE\SomeType.
                                            string QueryParentFolderName = TableFolder + "\\" + SQLServerDbQuery.TableName;
                                            List<ScTextFiles> ScTextFiles = new List<ScTextFiles>();
                                            foreach (KeyValuePair<string, List<string>> Res in results)
                                            {
                                                string _TypeName = Res.Key;
                                                // BASIC_METADATA already excludes these types in
                                                // SQL. This check also drops them from SYSTEM_STATE,
                                                // whose query has no such filter.
                                                if (_TypeName.Equals("SysAdministratorArray", StringComparison.OrdinalIgnoreCase)
                                                   ||
                                                   _TypeName.Equals("AdminContext", StringComparison.OrdinalIgnoreCase)
                                                   )
                                                    continue;

                                                List<string> Lstr = Res.Value;

                                                ScTextFiles Tfiles = new ScTextFiles();
                                                // The name and the group share one key, table plus
                                                // type, which links this file set to its view.
                                                Tfiles.Name = "SEPMDBXMLFILES" + SQLServerDbQuery.TableName + "_" + _TypeName;
                                                Tfiles.Groups.Add("SEPMDBXMLFILES" + SQLServerDbQuery.TableName + "_" + _TypeName);

                                                var view = new ViewTextFileList();
                                                view.Path = QueryParentFolderName + "\\" + _TypeName;
                                                view.Groups.Add("SEPMDBXMLFILES" + SQLServerDbQuery.TableName + "_" + _TypeName);

                                                Tfiles.Views.Add(view);

                                                for (int i = 0; i < Lstr.Count; i++)
                                                {
                                                    string temp = Lstr[i];
                                                    XmlDocument xmlschema = XmlDoc.CreateXmlDocument(temp);
                                                    // Files are numbered from 1 within each type, so
                                                    // three rows of type T give T_file1.xml to
                                                    // T_file3.xml in the private temp folder.
                                                    string FilePath = App.Current.PrivateTempDir + @"\" + _TypeName + @"_file" + (i + 1) + ".xml";

                                                    xmlschema.Save(FilePath);
                                                    // CollectFile rethrows collector failures. Such a
                                                    // failure ends this query's loop in the catch below
                                                    // and skips DirectCmd for the types already built.
                                                    CollectFile(Db, FilePath);
                                                    Tfiles.Items.Add(CreateScTextFile(FilePath, ExpandBy.Unexpanded));
                                                }
                                                ScTextFiles.Add(Tfiles);

                                                IncrementProgress();
                                            }

                                            // Each file set is handed to DirectCmd only after
                                            // every type's files have been saved and collected.
                                            foreach (var Tfiles in ScTextFiles)
                                            {
                                                Tfiles.DirectCmd(new ObjectName(this), Tfiles.Name, null);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                                    }
                                }
                            }

                            #endregion
                            // Success is reached even when individual queries were logged as
                            // failures, because their catches do not change the status.
                            collectorStatus = SdCmdTbl.Status.Success;
                        }
                    }
                    catch (Exception ex)
                    {

                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                        new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                        Ui.LtMessageBox.Show(ex.Message, "AdditionalDBQueries_LT");
                    }
                    finally
                    {
                        // The command is disposed before the adapter that holds it, and the
                        // connection last. Each step checks for null so a partial setup is still
                        // cleaned up.
                        if (da != null)
                        {
                            if (da.SelectCommand != null)
                            {
                                da.SelectCommand.Dispose();
                            }
                            da.Dispose();
                        }
                        if (cnn != null)
                        {
                            cnn.Dispose();
                        }
                    }
                
            }
            else if (DBVendor.Equals("SYBASE"))
            {
                // This throw is outside the try below, so it reaches Run, which sets Error.
                if (!DbToolsInstalled)
                    throw new Exception("DBToolsException_LT");
                string dbargs;

                try
                {

                    // The credentials are passed through the AlvovioEndpointSecurityDSN data
                    // source. MaskPassword hides the password wherever these arguments are logged.
                    dbargs = "-c \"UID=" + UserName + ";PWD=" + Password.GetStringInsecure() + ";DSN=AlvovioEndpointSecurityDSN\" ";

                    #region Sybase Queries

                    // Four server diagnostic procedures are queried. Each one gets a fixed column
                    // list, because the tool's output carries no header names.
                    List<SEPMTABLES> SybaseDbQueries = new List<SEPMTABLES>();

                    SEPMTABLES SybaseSAConnInfo = new SEPMTABLES
                                                              ("SA_CONN_INFO",
                                                               "select * from sa_conn_info()");
                    // Output fields are matched to these names by position, so the list must
                    // follow the column order the procedure returns.
                    SybaseSAConnInfo.Columns.AddRange(new string[]
                                                      {
                                                          "Number", "Name", "Userid", "DBNumber", "LastReqTime",
                                                          "ReqType", "CommLink", "NodeAddr", "ClientPort",
                                                          "ServerPort", "BlockedOn", "LockRowID",
                                                          "LockIndexID", "LockTable", "UncommitOps",
                                                          "ParentConnection"
                                                      });
                    SybaseDbQueries.Add(SybaseSAConnInfo);

                    SEPMTABLES SybaseSADeadLockInfo = new SEPMTABLES
                                                              ("SA_REPORT_DEADLOCKS",
                                                               "select * from sa_report_deadlocks()");
                    SybaseSADeadLockInfo.Columns.AddRange(new string[]
                                                          {
                                                              "snapshotId", "snapshotAt", "waiter", "who", "what",
                                                              "object_id", "record_id", "owner",
                                                              "is_victim", "rollback_operation_count"
                                                          });
                    SybaseDbQueries.Add(SybaseSADeadLockInfo);

                    SEPMTABLES SybaseSALocksInfo = new SEPMTABLES
                                                          ("SA_LOCKS",
                                                           "select * from sa_locks()");
                    SybaseSALocksInfo.Columns.AddRange(new string[]
                                                      {
                                                          "conn_name", "conn_id", "user_id", "table_type", "creator",
                                                          "table_name", "index_id", "lock_class", "lock_duration",
                                                          "lock_type", "BlockedOn", "row_identifier"
                                                      });
                    SybaseDbQueries.Add(SybaseSALocksInfo);

                    SEPMTABLES SybaseSAPerformanceDiagnosticsInfo = new SEPMTABLES
                                                              ("SA_PERFORMANCE_DIAGNOSTICS",
                                                               "select * from sa_performance_diagnostics()");
                    SybaseSAPerformanceDiagnosticsInfo.Columns.AddRange(new string[]
                                                      {
                                                          "Number", "Name", "Userid", "DBNumber", "LoginTime",
                                                          "TransactionStartTime", "LastReqTime", "ReqType", "ReqStatus",
                                                          "ReqTimeUnscheduled", "ReqTimeActive", "ReqTimeBlockIO",
                                                          "ReqTimeBlockLock", "ReqTimeBlockContention",
                                                          "ReqCountUnscheduled", "ReqCountActive", "ReqCountBlockIO",
                                                          "ReqCountBlockLock", "ReqCountBlockContention", "LastIdle",
                                                          "BlockedOn", "UncommitOp", "CurrentProcedure", "EventName",
                                                          "CurrentLineNumber", "LastStatement", "LastPlanText",
                                                          "AppInfo", "SnapshotCount", "LockCount"
                                                      });
                    SybaseDbQueries.Add(SybaseSAPerformanceDiagnosticsInfo);

                    // The table and view are created before the tool runs. If the tool fails, the
                    // loop continues and that view stays empty.
                    foreach (SEPMTABLES query in SybaseDbQueries)
                    {
                        // The file name is relative. It is joined to the private temp folder
                        // wherever it is written or read.
                        string LogFilePath = query.TableName + ".csv";
                        CreateSDBZTable(query.TableName, query.Columns);
                        AddQueryView(query.TableName, string.Format(@"DataByApplication_LT\Alvovio_LT\EPConsole_LT\AdditionalInfo_LT\{0}", query.TableName));

                        // The tool receives -q and the statement, followed by an output clause.
                        // For SA_LOCKS that becomes -q select * from sa_locks(); output to
                        // '<temp>\SA_LOCKS.csv' format ASCII hexadecimal OFF.
                        string queryargs = "-q " + query.TableQuery + "; output to '" + App.Current.PrivateTempDir + @"\" + LogFilePath + @"' format ASCII hexadecimal OFF";
                        if (!RunDBISQLTool(dbargs + queryargs))
                        {
                            continue;
                        }
                        // The raw CSV is kept as a collected file as well as being parsed into the
                        // table.
                        CollectFile(Db, App.Current.PrivateTempDir + @"\" + LogFilePath);
                        System.IO.StreamReader StreamReader;
                        try
                        {
                            StreamReader = new System.IO.StreamReader(new System.IO.FileStream(App.Current.PrivateTempDir + @"\" + query.TableName + ".csv", System.IO.FileMode.Open));
                        }
                        catch (Exception ex)
                        {
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                            continue;
                        }
                        // The tool's ASCII output quotes strings with single quotes, so the reader
                        // is set to treat the apostrophe as the quote character.
                        CSVReader Reader = new CSVReader(StreamReader);
                        Reader.QuoteCharacter = '\'';
                        List<string> FieldData;
                        while (Reader.ReadRow(out FieldData))
                        {
                            // Every row is fitted to the column count: missing fields stay empty
                            // and extra fields are dropped. With 16 columns, a 14-field row leaves
                            // the last two empty, and an 18-field row loses fields 17 and 18.
                            string[] TempResult = new string[query.Columns.Count];

                            for (int j = 0; j < TempResult.Length; j++)
                            {
                                TempResult[j] = string.Empty;
                            }

                            for (int i = 0; i < TempResult.Length; i++)
                            {
                                if (i == FieldData.Count)
                                {
                                    break;
                                }
                                TempResult[i] = FieldData[i];
                            }

                            // The array length always equals the column count here, so the length
                            // check in InsertDataIntoTable passes.
                            InsertDataIntoTable(query.TableName, query.Columns, TempResult);

                        }
                        StreamReader.Close();
                        StreamReader.Dispose();

                    }

                    #endregion

                    #region XMLSchemas

                    // Same two settings-object queries as the SQL Server branch, with LONG BINARY
                    // as the binary type in the conversion.
                    if (collectXmlSchemas)
                    {
                        List<SEPMTABLES> SybaseDbXMLSchemaQueries = new List<SEPMTABLES>();

                        SybaseDbXMLSchemaQueries.Add(
                            new SEPMTABLES("SYSTEM_STATE",
                                "select type, convert(xml, convert(LONG BINARY, content)) from system_state where deleted=0"));

                        SybaseDbXMLSchemaQueries.Add(
                            new SEPMTABLES("BASIC_METADATA",
                                "select type, convert(xml, convert(LONG BINARY, content)) from basic_metadata where upper(type) <> 'SYSADMINISTRATORARRAY' and upper(type) <> 'ADMINCONTEXT' and deleted=0"));

                        string ParentFolderName = @"DataByApplication_LT\Alvovio_LT\EPConsole_LT\AdditionalInfo_LT\";
                        string SchemaFolderName = LtString.Format("XmlSchemaObjects_LT", "(" + DateTime.Now.ToString() + ")");
                        string TableFolder = ParentFolderName + SchemaFolderName;

                        foreach (SEPMTABLES query in SybaseDbXMLSchemaQueries)
                        {
                            string LogFilePath = query.TableName + ".csv";
                            string queryargs = "-q " + query.TableQuery + "; output to '" + App.Current.PrivateTempDir + @"\" + LogFilePath + @"' format ASCII hexadecimal OFF";

                            if (!RunDBISQLTool(dbargs + queryargs))
                            {
                                continue;
                            }
                            // Unlike the SQL Server path, these rows are parsed from text lines. A
                            // missing output file skips the query without any log entry.
                            List<string> MultiRows = new List<string>();
                            if (File.Exists(App.Current.PrivateTempDir + @"\" + LogFilePath))
                            {
                                string TrimmedText = System.IO.File.ReadAllText(App.Current.PrivateTempDir + @"\" + LogFilePath);


                                if (!string.IsNullOrEmpty(TrimmedText))
                                {
                                    // Each line is one row, and blank lines are dropped. An empty
                                    // file gives zero rows, so no type folders are created.
                                    MultiRows.AddRange(TrimmedText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
                                }

                                ResetProgress(ProgressModeType.Determinate, "XmlSchemaCollectInfo_LT", MultiRows.Count, 1);


                                Dictionary<string, List<string>> results = new Dictionary<string, List<string>>();
                                for (int i = 0; i < MultiRows.Count; i++)
                                {
                                    string Multirow = MultiRows[i];
                                    // A row line such as 'T','<x/>' splits on ',' into 'T and
                                    // <x/>'. Dropping the first character of the key and the last
                                    // character of the value gives T and <x/>. A line without that
                                    // separator has no second entry, and the indexing throws.
                                    string[] AllRows = Multirow.Split(new[] { "','" }, StringSplitOptions.RemoveEmptyEntries);
                                    string _key = AllRows[0].Substring(1, AllRows[0].Length - 1);
                                    string _value = AllRows[1].Substring(0, AllRows[1].Length - 1);

                                    if (results.ContainsKey(_key))
                                    {
                                        results[_key].Add(_value);
                                    }
                                    else
                                    {
                                        results.Add(_key, new List<string> { _value });
                                    }
                                }

                                // The folder layout and naming match the SQL Server branch, so
                                // both vendors produce the same view tree.
                                string QueryParentFolderName = TableFolder + "\\" + query.TableName;
                                List<ScTextFiles> ScTextFiles = new List<ScTextFiles>();
                                foreach (KeyValuePair<string, List<string>> Res in results)
                                {
                                    string _TypeName = Res.Key;
                                    List<string> Lstr = Res.Value;

                                    ScTextFiles Tfiles = new ScTextFiles();
                                    Tfiles.Name = "SEPMDBXMLFILES" + query.TableName + "_" + _TypeName;
                                    Tfiles.Groups.Add("SEPMDBXMLFILES" + query.TableName + "_" + _TypeName);

                                    var view = new ViewTextFileList();
                                    view.Path = QueryParentFolderName + "\\" + _TypeName;
                                    view.Groups.Add("SEPMDBXMLFILES" + query.TableName + "_" + _TypeName);

                                    Tfiles.Views.Add(view);

                                    for (int i = 0; i < Lstr.Count; i++)
                                    {
                                        string temp = Lstr[i];
                                        XmlDocument xmlschema = XmlDoc.CreateXmlDocument(temp);
                                        string FilePath = App.Current.PrivateTempDir + @"\" + _TypeName + @"_file" + (i + 1) + ".xml";

                                        xmlschema.Save(FilePath);
                                        CollectFile(Db, FilePath);
                                        Tfiles.Items.Add(CreateScTextFile(FilePath, ExpandBy.Unexpanded));
                                        // Here progress advances per file, matching the line-count
                                        // size set above.
                                        IncrementProgress();
                                    }
                                    ScTextFiles.Add(Tfiles);
                                }

                                foreach (var Tfiles in ScTextFiles)
                                {
                                    Tfiles.DirectCmd(new ObjectName(this), Tfiles.Name, null);
                                }

                            }
                        }
                    }

                    #endregion
                    // Reached after both sections. Tool failures skipped with continue do not
                    // prevent Success.
                    collectorStatus = SdCmdTbl.Status.Success;
                }
                catch (Exception ex)
                {
                    // Any throw inside the section, including a rethrow from CollectFile, stops
                    // the remaining queries and sets Error.
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                    collectorStatus = SdCmdTbl.Status.Error;

                }

            }
        }

        /// <summary>
        /// Runs dbisqlc.exe from the install's ASA folder with the given arguments and waits at
        /// most 300,000 ms. It returns true only when the process exits with code 0. On a timeout,
        /// a non-zero exit or a start failure it logs, with the password masked in the arguments,
        /// and returns false.
        /// </summary>
        bool RunDBISQLTool(string dbisqlcmdargs)
        {
            bool Success = false;
            Process p = null;
            try
            {
                p = new Process();
                p.StartInfo.FileName = Path.Combine(TargetDir , @"ASA\win32\dbisqlc.exe");
                p.StartInfo.Arguments = dbisqlcmdargs;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = false;
                p.StartInfo.RedirectStandardError = false;
                p.Start();
                
                // Wait five minutes
                if (!p.WaitForExit(300000))
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, "Timed out while executing sql statements with dbisqlc.exe ").Write(Db);
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, "dbisqlc arguments: " + MaskPassword(dbisqlcmdargs)).Write(Db);
                    return Success;
                }
                
                // ExitCode can only be read once the process has exited. The HasExited check keeps
                // that read on a finished process.
                if (p.HasExited && p.ExitCode != 0)
                {

                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, "Process encountered error with exit code" + p.ExitCode).Write(Db);
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, "dbisqlc arguments: " + MaskPassword(dbisqlcmdargs)).Write(Db);
                    p.Close();
                    p.Dispose();
                    return Success;
                }
                p.Close();
                p.Dispose();
                
                Success = true;
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.StackTrace).Write(Db);

                // The message, source and stack are joined into one text for the general log as
                // well as written to the command log.
                string msg = e.Message + "\n" + e.Source + "\n" + e.StackTrace;
                Log(e, false, msg);
                Success = false;
            }
            return Success;

        }

        /// <summary>
        /// Replaces every occurrence of the password text with asterisks before the arguments are
        /// logged. For example PWD=abc; becomes PWD=********;. A null or empty password, or empty
        /// arguments, returns the input unchanged.
        /// </summary>
        string MaskPassword(string args)
        {
            string secret = Password != null ? Password.GetStringInsecure() : null;
            if (string.IsNullOrEmpty(args) || string.IsNullOrEmpty(secret))
                return args;
            return args.Replace(secret, "********");
        }

        /// <summary>
        /// Builds one text-file entry for a file set. The expand mode is passed straight through.
        /// </summary>
        ScTextFile CreateScTextFile(string Path, ExpandBy Expandby)
        {
            ScTextFile Tfile = new ScTextFile();

            Tfile.Path = Path;
            Tfile.ExpandBy = Expandby;

            return Tfile;
        }

        /// <summary>
        /// Creates a local table shaped like the DataTable, then inserts each row as its own
        /// statement. It returns how many inserts succeeded. If the table cannot be created,
        /// nothing is inserted and 0 is returned. A failing row is logged and reported, and the
        /// next row is tried.
        /// </summary>
        int WriteToSDBZ(DataTable dt)
        {
            int rows = 0;
            try
            {
                if (CreateSDBZTable(dt))
                {
                    // Columns with no mapped type are left out of CREATE TABLE, so the same
                    // positions must be skipped here or values would shift into the wrong columns.
                    List<int> SkipColumns = new List<int>();
                    List<string> ValidColumns = new List<string>();
                    int i = 0;
                    foreach (DataColumn column in dt.Columns)
                    {
                        // GetDataType is called with the same arguments CreateSDBZTable used, so
                        // both methods skip exactly the same columns.
                        string type = GetDataType(column.DataType, column.MaxLength);
                        if (string.IsNullOrEmpty(type))
                        {
                            SkipColumns.Add(i);
                            i++;
                            continue;
                        }
                        ValidColumns.Add(column.ColumnName);
                        i++;
                    }


                    string Fields = string.Join(",", ValidColumns.ToArray());

                    foreach (DataRow dr in dt.Rows)
                    {
                        i = 0;
                        List<string> FieldValues = new List<string>();
                        foreach (object obj in dr.ItemArray)
                        {
                            if (SkipColumns.Contains(i))
                            {
                                i++;
                                continue;
                            }

                            // A database NULL arrives as DBNull.Value rather than null. It falls
                            // to the last branch, and because DBNull prints as an empty string it
                            // is stored as ''.
                            if (obj == null)
                            {
                                FieldValues.Add("null");
                            }
                            else if (obj is bool)
                            {
                                if ((bool)obj)
                                {
                                    FieldValues.Add("1");
                                }
                                else
                                {
                                    FieldValues.Add("0");
                                }
                            }
                            else
                            {
                                // Every other value, numbers included, is written as quoted
                                // escaped text, so 3 becomes '3'.
                                FieldValues.Add("'" + SqlInst.EscapeValues(obj.ToString()) + "'");
                            }

                            i++;
                        }

                        // For table T with columns Name and Count, this gives INSERT INTO 'T'
                        // (Name,Count) VALUES ('abc','3').
                        var query = string.Format("INSERT INTO '{0}' ({1}) VALUES ({2}) ", dt.TableName, Fields, string.Join(",", FieldValues.ToArray()));
                        try
                        {
                            Sql.ExecuteNonScalar(Db, query);
                        }
                        catch (Exception ex)
                        {
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                            new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
                            ex.ReportTo(Alvovio.Help.ReportException.To.LocalServer, Db);
                            continue;
                        }

                        rows++;

                    }
                }
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.StackTrace).Write(Db);
                e.ReportTo(Alvovio.Help.ReportException.To.LocalServer, Db);
            }

            return rows;

        }

        /// <summary>
        /// Maps a .NET column type to a local column type. Types with no mapping give an empty
        /// string, and their columns are skipped. Guid, byte[] and TimeSpan have the Object type
        /// code, so they fall to the default and are dropped.
        /// </summary>
        string GetDataType(Type sysType, int size)
        {
            switch (Type.GetTypeCode(sysType))
            {
                case TypeCode.Boolean: return "BOOL";
                case TypeCode.Char: case TypeCode.SByte: case TypeCode.Byte:
                    return "TINYINT";
                // Dates are stored as text with a width of 20.
                case TypeCode.DateTime: return "VARCHAR(20)";
                case TypeCode.Decimal: return "DECIMAL";
                case TypeCode.Single: case TypeCode.Double:
                    return "DOUBLE";
                case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32: case TypeCode.UInt32:
                    return "INT";
                case TypeCode.Int64: case TypeCode.UInt64:
                    return "BIGINT";
                case TypeCode.String:
                    // The width comes from DataColumn.MaxLength, which is -1 when no length is
                    // set, giving VARCHAR(-1).
                    return string.Format("VARCHAR({0})", size);
                case TypeCode.DBNull:
                    return "NULL";
                case TypeCode.Empty:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds CREATE TABLE from the DataTable's columns. The table name is in single quotes and
        /// the column names are bare. A Name string of length 50, a Count int and a byte[] Data
        /// column give CREATE TABLE 'T' (Name VARCHAR(50),Count INT). Failures are logged and
        /// reported and return false.
        /// </summary>
        bool CreateSDBZTable(DataTable DT)
        {
            try
            {
                StringBuilder s = new StringBuilder("CREATE TABLE '");
                s.Append(DT.TableName);
                s.Append("' (");
                bool first = true;

                foreach (DataColumn dc in DT.Columns)
                {
                    string TypeName = GetDataType(dc.DataType, dc.MaxLength);

                    if (!string.IsNullOrEmpty(TypeName))
                    {
                        // The comma goes before every column except the first kept one, so skipped
                        // columns never leave stray commas.
                        if (!first)
                        {
                            s.Append(",");
                        }
                        else
                        {
                            first = false;
                        }

                        s.Append(dc.ColumnName);
                        s.Append(" ");
                        s.Append(TypeName);
                    }
                }
                s.Append(")");

                Sql.ExecuteNonScalar(Db, s.ToString());
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.StackTrace).Write(Db);
                e.ReportTo(Alvovio.Help.ReportException.To.LocalServer, Db);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used for the tool-output tables, where no .NET types are known, so every column is
        /// declared with the type name string. Failures are logged and return false, without the
        /// report the other overload makes.
        /// </summary>
        bool CreateSDBZTable(string TableName, List<string> Columns)
        {
            try
            {
                StringBuilder s = new StringBuilder("CREATE TABLE '");
                s.Append(TableName);
                s.Append("' (");
                bool first = true;

                foreach (string column in Columns)
                {
                    if (!first)
                    {
                        s.Append(",");
                    }
                    else
                    {
                        first = false;
                    }

                    s.Append(column);
                    s.Append(" ");
                    s.Append("string");
                }
                s.Append(")");

                Sql.ExecuteNonScalar(Db, s.ToString());
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.StackTrace).Write(Db);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts one row, pairing column names with values by position. Only a length mismatch
        /// returns false. An insert that throws is logged, and the method still returns true.
        /// </summary>
        bool InsertDataIntoTable(string SQLiteTableName, List<string> Columns, string[] FieldData)
        {
            try
            {
                if (Columns.Count != FieldData.Length)
                {
                    return false;
                }

                List<string> TempFields = new List<string>();
                List<string> TempValues = new List<string>();

                for (int i = 0; i < Columns.Count; i++)
                {

                    TempFields.Add(Columns[i]);
                    TempValues.Add(FieldData[i]);

                }

                string fields = string.Join(",", TempFields.ToArray());

                // The whole value array is escaped and joined by SqlBase.EscapeValues. Column
                // names go in unquoted, joined with commas.
                var query = string.Format("INSERT INTO '{0}' ({1}) VALUES ({2}) ", SQLiteTableName, string.Join(",", TempFields.ToArray()), SqlBase.EscapeValues(TempValues.ToArray()));

                Sql.ExecuteNonScalar(Db, query);
            }
            catch (Exception e)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.StackTrace).Write(Db);
            }
            return true;

        }

        /// <summary>
        /// Stores a file's contents as a plain-text collected item in the SEPMTableResult group.
        /// Collection runs inside a store transaction whose end is in finally, so the transaction
        /// closes even when Collect throws. Every exception, cancellation included, is rethrown to
        /// the caller.
        /// </summary>
        void CollectFile(Db db, string filename)
        {
            var collector = new TextFileCollector(filename, SystemView.Both, FormatType.Plain);
            collector.Groups = new List<string> { "SEPMTableResult" };
            var info = new Alvovio.Diag.Os.FileInfoCollector(db);
            info.DisplayProgress = true;
            Sql.TransactionBegin(db);

            try
            {
                collector.Collect(db, info);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Sql.TransactionEnd(db);
            }
        }

        /// <summary>
        /// Registers a grid view that selects every row of the table, titled with the view path and
        /// the current time. Optional field display types control how given columns are shown.
        /// Errors are logged and swallowed, so a failed view never stops collection.
        /// </summary>
        void AddQueryView(string tableName, string viewPath, List<FieldDisplayType> fieldDisplayTypes = null)
        {
            try
            {
                Sql scscript = new Sql();
                scscript.SelectStr = "SELECT * FROM " + tableName;

                //Configure displaytype for the fields 
                scscript.FieldDisplayTypes = fieldDisplayTypes;

                // The timestamp in the title keeps views from separate runs apart under the same
                // folder path.
                new ScGridView(scscript, new ObjectName(this), viewPath + " (" + DateTime.Now.ToString() + ")").Write(Db);
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, ex.StackTrace).Write(Db);
            }
        }
    }
}
