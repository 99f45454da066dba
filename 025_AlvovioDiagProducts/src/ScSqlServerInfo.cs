/*
 * Writes a plain-text diagnostic report about the SQL Server behind one product's database, then
 * hands the file to the collection framework. Run picks a connection (the SQL database when
 * ForProduct is "EV", otherwise that product's configuration database), opens a temp file through
 * a SqlScriptCollector, and calls the Get* section writers in a fixed order. Every section writes
 * through the shared SqlCollector and queries through the shared SqlDb, so both fields must be set
 * before any section runs. The server version is read once and passed to the sections that choose
 * or skip queries by version. Sections with their own try block write the exception message into
 * the report and continue, while the rest let exceptions reach Run, which closes the file and
 * reports Fatal without collecting it.
 */
using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using System.Data;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// A Collector whose Run produces one report per ForProduct value; the section writers are
    /// private and are only reached through Run, which sets up the fields they share.
    /// </summary>
    public class ScSqlServerInfo : Collector
    {
        /// <summary>
        /// Created in Run once the connection exists; it owns the open report file, and every
        /// section appends to it, so it must not be used before OpenFile succeeds or after
        /// CloseFile.
        /// </summary>
        private SqlScriptCollector SqlCollector;
        /// <summary>
        /// Connection the report queries run against; chosen in Run by ForProduct and also supplies
        /// the DataSource and DbName printed in headings.
        /// </summary>
        private CommonDb SqlDb;
        public string Product { get; set; }

        /// <summary>
        /// Key reported to the framework for progress display; it is a fixed string that does not
        /// vary with ForProduct.
        /// </summary>
        public override string ProgressOperation
        {
            get
            {
                return ("ScSqlServerInfo_LT");
            }
        }

        /// <summary>
        /// Returns Error when no connection can be made or the file cannot be opened, Fatal when an
        /// exception escapes any step, and Success only after the file is closed and collected.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
        try
            {
                // "EV" is compared exactly, so a different casing falls to the branch that looks
                // up a configuration database for that product name.
                if (base.ForProduct == "EV")
                {
                    SqlDb = EVUtils.GetSqlDb(Db);
                }
                else
                {                    
                    SqlDb = EVUtils.GetConfigDb(Db, base.ForProduct);                    
                }                
                // A null connection is logged as an Error entry and ends the run before any file
                // is created, so there is nothing to close here.
                if (SqlDb == null)
                { new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Not able to connect to database").Write(Db); return SdCmdTbl.Status.Error; }
                SqlCollector = new SqlScriptCollector(SqlDb, Db);
                // The product name is part of the file name, so runs for different products use
                // different temp files in the private temp directory.
                string tmpfile = Path.Combine(App.Current.PrivateTempDir, "SqlServerInfo" + base.ForProduct + ".txt");
                // OpenFile failing returns Error without a log entry; none of the sections may
                // run, because they all append to this file.
                if (!SqlCollector.OpenFile(tmpfile)) { return SdCmdTbl.Status.Error; }                
                SqlCollector.AppendToFile("SQL Server information begins");
                SqlCollector.AppendNewLine();
                SqlCollector.AppendToFile("SQL Server name: " + SqlDb.DataSource);
                SqlCollector.AppendNewLine();
                SqlCollector.AppendToFile("SQL Server Version information:");
                SqlCollector.AppendTable("SELECT SERVERPROPERTY ('productversion') AS 'SQL Version', SERVERPROPERTY ('productlevel') AS 'SQL Release Level', SERVERPROPERTY ('edition') AS 'SQL Edition'");
                SqlCollector.AppendTable("SELECT SERVERPROPERTY('ComputerNamePhysicalNetBIOS') AS [CurrentNodeName]");
                SqlCollector.AppendNewLine();
                // The version string read here is passed to every version-gated section, so the
                // server is asked only once; each section builds its own SdVersion from it.
                string sqlVersion = Sql.ExecuteScalar<string>(SqlDb, "select SERVERPROPERTY('ProductVersion')");
                GetUptime(sqlVersion);
                GetInstances(sqlVersion);
                GetServerConfig();
                GetPropConfig(sqlVersion);
                GetCompatibilityInfo(sqlVersion);
                GetFreeDriveSpace(sqlVersion);
                GetTransactioLogInfo();
                GetHelpDbInfo();
                GetDBFileInfo();
                GetTableSpaceUSed();
                GetTableIndexInfo(sqlVersion);
                GetIndentityInfo(sqlVersion);
                GetStatisticsInfo(sqlVersion);
                GetFragmentationInfo(sqlVersion);
                GetBackupInfo();
                GetCheckDBInfo();
                Getsp_who2Info();
                GetPermRolesInfo();
                SqlCollector.AppendToFile("SQL Server information ends.");
                // The file is closed before CollectFile so the collected copy holds everything
                // written; moving the close after collection would risk a partial file.
                SqlCollector.CloseFile();
                // The destination folder embeds ForProduct through {0}; for example ForProduct
                // "EV" yields the segment EV_LT inside the fixed path.
                SqlCollector.CollectFile(tmpfile, string.Format("DataByApplication_LT\\Alvovio_LT\\{0}_LT\\SQLServerInfo_LT", base.ForProduct), null, null);
                return SdCmdTbl.Status.Success;
            }
            catch (Exception ex)
            {
                // SqlCollector is still null when the failure happened while getting the
                // connection or building the collector, hence the check before closing.
                if (SqlCollector != null) { SqlCollector.CloseFile(); }
                // The exception message is logged as Fatal against this collector; the temp file
                // is closed but not collected, so a partial report is not handed on.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Fatal, ex.Message).Write(Db);
                return SdCmdTbl.Status.Fatal;
            }
        }

        /// <summary>
        /// Makes a value usable inside a single-quoted T-SQL string by doubling each quote, for
        /// example a'b becomes a''b; null becomes an empty string, so the literal is '' rather than
        /// a failure.
        /// </summary>
        private static string QuoteSqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket so it stays one
        /// identifier, for example x]y becomes [x]]y]. Null or empty input is returned unchanged,
        /// so callers then build a command with no name in it.
        /// </summary>
        private static string QuoteSqlName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return "[" + value.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Reports server start time and elapsed uptime split into days, hours, minutes and
        /// seconds; versions comparing at or above "10" read sys.dm_os_sys_info, older ones fall
        /// back to the login time of spid 1.
        /// </summary>
        private void GetUptime(string version)
        {
            SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
            SdVersion.Result result = SqlVersion.CompareTo("10");
            if (SdVersion.IsResultGreaterThanOrEqual(result))
            {
                // The split uses integer division on total seconds: 93784 seconds gives
                // 93784/86400 = 1 day, remainder 7384 gives 2 hours, 7384%3600 = 184 gives 3
                // minutes, and 93784%60 = 4 seconds.
                SqlCollector.AppendTable(@"SELECT sqlserver_start_time Server_Start_Time
                            , (DATEDIFF(SECOND, sqlserver_start_time, GETDATE()) / 86400) Days_online
                            , ((DATEDIFF(SECOND, sqlserver_start_time, GETDATE()) % 86400) / 3600) Hours_online
                            , (((DATEDIFF(SECOND, sqlserver_start_time, GETDATE()) % 86400) % 3600) / 60) Minutes_online
                            , DATEDIFF(SECOND, sqlserver_start_time, GETDATE()) % 60 Seconds_online
                            FROM sys.dm_os_sys_info");
            }
            else
            {
                // On the older path the first system process (spid 1) is taken as starting with
                // the server, so its login_time stands in for the start time in the same
                // day/hour/minute/second split.
                SqlCollector.AppendTable(@"SELECT login_time AS Server_Start_Time
                            , (DATEDIFF(SECOND, login_time, GETDATE()) / 86400) Days_online
                            , ((DATEDIFF(SECOND, login_time, GETDATE()) % 86400) / 3600) Hours_online
                            , (((DATEDIFF(SECOND, login_time, GETDATE()) % 86400) % 3600) / 60) Minutes_online
                            , DATEDIFF(SECOND, login_time, GETDATE()) % 60 Seconds_online
                            FROM master.sys.sysprocesses
                            WHERE spid = 1");
            }
        }
        /// <summary>
        /// Only runs when the version compares at or above "9"; the heading is written first, so if
        /// reading the registry fails the section shows a heading with no table.
        /// </summary>
        private void GetInstances(string version)
        {
            SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
            SdVersion.Result result = SqlVersion.CompareTo("9");
            if (SdVersion.IsResultGreaterThanOrEqual(result))
            {
                SqlCollector.AppendToFile("SQL Instances on SQL Server:");
                try
                {
                    // xp_regread returns the registry value as rows, so it is inserted into a
                    // table variable with matching columns and only the instance-name column is
                    // selected.
                    DataSet instanceData = Sql.ExecuteDataSet(SqlDb, @"DECLARE @GetInstances TABLE
                            ( Value nvarchar(100),
                             InstanceNames nvarchar(100),
                             Data nvarchar(100))
                            INSERT INTO @GetInstances
                            EXECUTE xp_regread
                              @rootkey = 'HKEY_LOCAL_MACHINE',
                              @key = 'SOFTWARE\Microsoft\Microsoft SQL Server',
                              @value_name = 'InstalledInstances'
                            SELECT InstanceNames FROM @GetInstances", DbException.Throw.Yes);
                    foreach (DataTable dt in instanceData.Tables)
                    {
                        SqlCollector.AppendTable(dt);
                        SqlCollector.AppendNewLine();
                    }
                }
                catch
                { }
                SqlCollector.AppendNewLine();
            }
        }
        /// <summary>
        /// Writes every result set of xp_msver; with no try block, a failure here ends the whole
        /// run as Fatal.
        /// </summary>
        private void GetServerConfig()
        {
            SqlCollector.AppendToFile("SQL Server Configuration:");
            DataSet serverConfig = Sql.ExecuteDataSet(SqlDb, "EXEC xp_msver", DbException.Throw.Yes);
            foreach (DataTable dt in serverConfig.Tables)
            {
                SqlCollector.AppendTable(dt);
            }
            SqlCollector.AppendNewLine();
        }
        /// <summary>
        /// The batch turns advanced options on so sp_configure lists all settings, then turns them
        /// back off at the end; both changes need RECONFIGURE to take effect. Exceptions are
        /// written into the report instead of ending the run.
        /// </summary>
        private void GetPropConfig(string version)
        {
            SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
            SdVersion.Result result = SqlVersion.CompareTo("9");
            if (SdVersion.IsResultGreaterThanOrEqual(result))
            {
                try
                {
                    // PRINT returns no result set, so the memory heading in the script does not
                    // appear in the DataSet; the heading is written separately below.
                    DataSet propConfig = Sql.ExecuteDataSet(SqlDb, @"EXEC sp_configure 'show advanced options', 1
                                                        RECONFIGURE
                                                        EXEC sp_configure
                                                        SELECT * FROM sys.dm_os_cluster_nodes
                                                        PRINT 'SQL Server Memory Configuration:'
                                                        EXEC sp_configure 'min server memory (MB)'
                                                        EXEC sp_configure 'max server memory (MB)'
                                                        EXEC sp_configure 'show advanced options', 0
                                                        RECONFIGURE", DbException.Throw.Yes);
                    // Four result sets are expected: the settings, the cluster nodes, and the min
                    // and max memory settings. With fewer, the section is left out entirely,
                    // without a heading. The first two tables are printed as properties and the
                    // last two under the memory heading.
                    if (propConfig == null || propConfig.Tables.Count < 4)
                    {
                        return;
                    }
                    SqlCollector.AppendToFile("SQL Server Properties Configuration:");
                    SqlCollector.AppendTable(propConfig.Tables[0]);
                    SqlCollector.AppendNewLine();
                    SqlCollector.AppendTable(propConfig.Tables[1]);
                    SqlCollector.AppendNewLine();
                    SqlCollector.AppendToFile("SQL Server Memory Configuration:");
                    SqlCollector.AppendTable(propConfig.Tables[2]);
                    SqlCollector.AppendNewLine();
                    SqlCollector.AppendTable(propConfig.Tables[3]);
                    SqlCollector.AppendNewLine();
                    SqlCollector.AppendNewLine();
                }
                catch (Exception ex)
                {
                    SqlCollector.AppendToFile(ex.Message);
                }
            }
        }
        /// <summary>
        /// For versions at or above "9", lists every database on the server (not only SqlDb's) in
        /// database_id order with its compatibility level, recovery model, state, access mode and
        /// collation.
        /// </summary>
        private void GetCompatibilityInfo(string version)
        {
            SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
            SdVersion.Result result = SqlVersion.CompareTo("9");
            if (SdVersion.IsResultGreaterThanOrEqual(result))
            {
                SqlCollector.AppendToFile("Database Compatibility, Recovery, State and Collation information:");
                SqlCollector.AppendTable(@"SELECT database_id 'Database ID', Name 'Database Name', Compatibility_Level 'Compatibility Level', recovery_model_desc 'Recovery Model', state_desc 'Database State', user_access_desc 'User Access', collation_name 'Collation'
                                            FROM sys.databases WITH (NOLOCK)
                                            ORDER BY database_id");
                SqlCollector.AppendNewLine();
            }
        }
        /// <summary>
        /// The version check sits inside the try, so a failure from xp_fixeddrives becomes a line
        /// of text in the report and later sections still run.
        /// </summary>
        private void GetFreeDriveSpace(string version)
        {
            try
            {
                SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
                SdVersion.Result result = SqlVersion.CompareTo("9");
                if (SdVersion.IsResultGreaterThanOrEqual(result))
                {
                    SqlCollector.AppendToFile("Free Drive Space information:");
                    SqlCollector.AppendTable("EXEC xp_fixeddrives");
                    SqlCollector.AppendNewLine();
                }
            }
            catch (Exception ex)
            {
                SqlCollector.AppendToFile(ex.Message);
            }
        }
        /// <summary>
        /// Lists tempdb files from the legacy sysfiles view; sizes there are counts of 8 KB pages,
        /// hence the multiplication by 8 to show KB.
        /// </summary>
        private void GetTempDbInfo()
        {
            SqlCollector.AppendToFile("TempDB information:");
            // Status bit 0x100000 marks percentage growth, so growth is shown as a percent;
            // otherwise growth is a page count converted to KB. Bit 0x40 marks a log file.
            SqlCollector.AppendTable(@"SELECT name, fileid, filename,
                                             filegroup = filegroup_name(groupid),
                                             'size' = CONVERT(nvarchar(15), CONVERT (bigint, size) * 8) + N' KB',
                                             'maxsize' = (CASE maxsize WHEN -1 THEN 'Unlimited'
                                             ELSE CONVERT(nvarchar(15), CONVERT (bigint, maxsize) * 8) + N' KB' END),
                                             'growth' = (CASE STATUS & 0x100000 WHEN 0x100000 THEN CONVERT(nvarchar(15), growth) + N'%'
                                             ELSE CONVERT(nvarchar(15), CONVERT (bigint, growth) * 8) + N' KB' END),
                                             'usage' = (CASE STATUS & 0x40 WHEN 0x40 THEN 'log only' ELSE 'data only' END)
                                        FROM tempdb.dbo.sysfiles WITH (NOLOCK)
                                        ORDER BY fileid");
            SqlCollector.AppendNewLine();
        }
        /// <summary>
        /// No local try block, so a failure here ends the run as Fatal.
        /// </summary>
        private void GetTransactioLogInfo()
        {
            SqlCollector.AppendToFile("Transaction Log space used information:");
            // DBCC SQLPERF(LOGSPACE) cannot be sorted directly, so its output is captured through
            // INSERT ... EXEC into a temp table, ordered by percent used descending, and the table
            // is dropped within the same batch.
            DataSet logSpace = Sql.ExecuteDataSet(SqlDb, "CREATE TABLE #TLTEMP (\"Database Name\" sysname, \"Log Size (MB)\" decimal(10,4), \"Log Space Used (%)\" decimal(6,4), Status int) INSERT INTO #TLTEMP\nEXEC ('DBCC SQLPERF(LOGSPACE) WITH NO_INFOMSGS ')\nSELECT * FROM #TLTEMP ORDER BY \"Log Space Used (%)\" DESC \nDROP TABLE #TLTEMP", DbException.Throw.Yes);
            foreach (DataTable dt in logSpace.Tables)
            {
                SqlCollector.AppendTable(dt);
                SqlCollector.AppendNewLine();
            }
            SqlCollector.AppendNewLine();
        }
        /// <summary>
        /// sp_helpdb is given the bracket-quoted current database name; a null DbName leaves the
        /// command with no argument. Failures are written into the report.
        /// </summary>
        private void GetHelpDbInfo()
        {
            try
            {
                SqlCollector.AppendToFile("HelpDB information:");
                DataSet helpDb = Sql.ExecuteDataSet(SqlDb, "EXEC sp_helpdb " + QuoteSqlName(SqlDb.DbName), DbException.Throw.Yes);
                foreach (DataTable dt in helpDb.Tables)
                {
                    SqlCollector.AppendTable(dt);
                    SqlCollector.AppendNewLine();
                }
                SqlCollector.AppendNewLine();
            }
            catch (Exception ex)
            {
                SqlCollector.AppendToFile(ex.Message);
            }
        }
        /// <summary>
        /// Both queries run in SqlDb's current database: sp_spaceused with no argument reports that
        /// whole database, and sys.database_files lists its files. Size and max size are in 8 KB
        /// pages; the column alias documents what Is_Percent_Growth means.
        /// </summary>
        private void GetDBFileInfo()
        {
            SqlCollector.AppendToFile("Database space used information:");
            SqlCollector.AppendTable("EXEC sp_spaceused");            
            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Database file information:");
            SqlCollector.AppendTable("SELECT Name AS 'File Name', Physical_Name AS 'File Location', State_Desc AS 'Current Status', Size AS 'Current Size on Disk', Max_Size AS 'Maximum Size', Growth AS 'Autogrowth Setting', Is_Percent_Growth AS 'Autogrowth Type: 0=MB, 1=%' FROM sys.database_files WITH (NOLOCK)");
            SqlCollector.AppendNewLine();
        }
        /// <summary>
        /// No local try block, so any failure in this batch ends the run as Fatal.
        /// </summary>
        private void GetTableSpaceUSed()
        {
            SqlCollector.AppendToFile("Tables space used information (in descending order):");
            // sp_msforeachtable runs sp_spaceused once per user table, substituting each name for
            // ?, and the rows collect in #TblSize. The join to information_schema.columns counts
            // one row per column, giving the Column Count. data_size arrives as text such as "120
            // KB", so the " KB" suffix is stripped and the rest cast to integer to sort largest
            // first.
            DataSet tableSpace = Sql.ExecuteDataSet(SqlDb, @"CREATE TABLE #TblSize (
                                                     table_name sysname ,
                                                     row_count int,
                                                     reserved_size varchar(50),
                                                     data_size varchar(50),
                                                     index_size varchar(50),
                                                     unused_size varchar(50))
                                                INSERT #TblSize EXEC sp_msforeachtable 'sp_spaceused ''?'''
                                                SELECT ts.table_name AS 'Table Name'
                                                     , ts.row_count AS 'Row Count'
                                                     , COUNT(*) AS 'Column Count'
                                                     , ts.data_size AS 'Table Size in KB'
                                                FROM #TblSize ts WITH (NOLOCK)
                                                JOIN information_schema.columns isc WITH (NOLOCK) ON ts.table_name = isc.table_name
                                                GROUP BY ts.table_name, ts.row_count, ts.data_size
                                                ORDER BY CAST(REPLACE(ts.data_size, ' KB', '') AS integer) DESC
                                                DROP TABLE #TblSize", DbException.Throw.Yes);
            foreach (DataTable dt in tableSpace.Tables)
            {
                SqlCollector.AppendTable(dt);
                SqlCollector.AppendNewLine();
            }
            SqlCollector.AppendNewLine();
        }
        /// <summary>
        /// For versions at or above "9", lists each index with its key columns, row count, size and
        /// fill factor. DETAILED mode reads every level of every index, so this section can be slow
        /// on large databases.
        /// </summary>
        private void GetTableIndexInfo(string version)
        {
            SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
            SdVersion.Result result = SqlVersion.CompareTo("9");
            if (SdVersion.IsResultGreaterThanOrEqual(result))
            {
                SqlCollector.AppendToFile("Table Index information:");
                // The key list is built with FOR XML PATH(''): each key column is followed by two
                // spaces, or " DESC  ". RTRIM drops the trailing spaces and REPLACE turns each
                // double space into ", ", so columns A and B descending give "A, B DESC". Heaps
                // have no key columns, so ISNULL shows the index type instead; page_count / 128.0
                // converts 8 KB pages to MB, and fill factor 0 is shown as 100.
                SqlCollector.AppendTable(@"SELECT      OBJECT_NAME(ips.object_id) AS table_name,
                                                                    ips.index_type_desc,
                                                                    ISNULL(i.name, ips.index_type_desc) AS index_name,
                                                                    ISNULL(REPLACE(RTRIM((  SELECT      c.name + CASE WHEN c.is_identity = 1 THEN ' (IDENTITY)' ELSE '' END + CASE WHEN ic.is_descending_key = 0 THEN '  ' ELSE ' DESC  ' END
                                                                                            FROM        sys.index_columns ic
                                                                                                            INNER JOIN sys.columns c
                                                                                                                  ON ic.object_id = c.object_id
                                                                                                                        AND ic.column_id = c.column_id
                                                                                            WHERE       ic.object_id = ips.object_id
                                                                                                                  AND ic.index_id = ips.index_id
                                                                                                                        AND ic.is_included_column = 0
                                                                                            ORDER BY    ic.key_ordinal
                                                                                            FOR XML PATH(''))), '  ', ', '), ips.index_type_desc)  AS index_keys,
                                                                    ips.record_count,
                                                                    (ips.page_count / 128.0) AS space_used_in_MB,
                                                                    ips.avg_page_space_used_in_percent,
                                                                    CASE WHEN i.fill_factor = 0 THEN 100 ELSE i.fill_factor END AS fill_factor---,
                                                        ---            8096 / (ips.max_record_size_in_bytes + 2.00) AS min_rows_per_page,
                                                        ---            8096 / (ips.avg_record_size_in_bytes + 2.00) AS avg_rows_per_page,
                                                        ---            8096 / (ips.min_record_size_in_bytes + 2.00) AS max_rows_per_page,
                                                        ---            8096 * ((100 - (CASE WHEN i.fill_factor = 0 THEN 100.00 ELSE i.fill_factor END)) / 100.00) / (ips.avg_record_size_in_bytes + 2.0000) AS defined_free_rows_per_page,
                                                        ---            8096 * ((100 - ips.avg_page_space_used_in_percent) / 100.00) / (ips.avg_record_size_in_bytes + 2) AS actual_free_rows_per_page,
                                                        ---            reads = ISNULL(ius.user_seeks, 0) + ISNULL(ius.user_scans, 0) + ISNULL(ius.user_lookups, 0),
                                                        ---            writes =  ISNULL(ius.user_updates, 0),
                                                        ---            1.00 * (ISNULL(ius.user_seeks, 0) + ISNULL(ius.user_scans, 0) + ISNULL(ius.user_lookups, 0)) / ISNULL(CASE WHEN ius.user_updates > 0 THEN ius.user_updates END, 1) AS reads_per_write
                                                        FROM        sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, 'DETAILED') ips
                                                                    INNER JOIN sys.indexes i
                                                                        ON ips.object_id = i.object_id
                                                                            AND ips.index_id = i.index_id
                                                                    LEFT OUTER JOIN sys.dm_db_index_usage_stats ius
                                                                        ON ius.database_id = DB_ID()
                                                                            AND ips.object_id = ius.object_id
                                                                                AND ips.index_id = ius.index_id
                                                        WHERE       ips.alloc_unit_type_desc != 'LOB_DATA'
                                                        ORDER BY    OBJECT_NAME(ips.object_id),
                                                                    ips.index_type_desc,
                                                                    (ips.page_count / 128.0)");
                SqlCollector.AppendNewLine();
            }
        }
        /// <summary>
        /// For versions at or above "9", shows the ten identity columns closest to their type's
        /// maximum.
        /// </summary>
        private void GetIndentityInfo(string version)
        {
            SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
            SdVersion.Result result = SqlVersion.CompareTo("9");
            if (SdVersion.IsResultGreaterThanOrEqual(result))
            {
                SqlCollector.AppendToFile("Table Index information:");
                // PercentageUsed divides the current identity value by the largest value of the
                // column's type, for example an int column at 1073741823 gives about 50. Identity
                // columns of any other type get NULL for DataType and PercentageUsed, which sort
                // after all numbers in this descending order.
                SqlCollector.AppendTable(@"SELECT TOP 10 QUOTENAME(SCHEMA_NAME(t.schema_id)) + '.' +  QUOTENAME(t.name) AS TableName
                                                 , c.name AS ColumnName
                                                 , CASE c.system_type_id WHEN 127 THEN 'bigint'
                                                 WHEN 56 THEN 'int'
                                                 WHEN 52 THEN 'smallint'
                                                 WHEN 48 THEN 'tinyint' END AS 'DataType'
                                                 , IDENT_CURRENT(SCHEMA_NAME(t.schema_id)  + '.' + t.name) AS CurrentIdentityValue
                                                 , CASE c.system_type_id WHEN 127 THEN (IDENT_CURRENT(SCHEMA_NAME(t.schema_id)  + '.' + t.name) * 100.) / 9223372036854775807
                                                 WHEN 56 THEN (IDENT_CURRENT(SCHEMA_NAME(t.schema_id)  + '.' + t.name) * 100.) / 2147483647
                                                 WHEN 52 THEN (IDENT_CURRENT(SCHEMA_NAME(t.schema_id)  + '.' + t.name) * 100.) / 32767
                                                 WHEN 48 THEN (IDENT_CURRENT(SCHEMA_NAME(t.schema_id)  + '.' + t.name) * 100.) / 255 END AS 'PercentageUsed'
                                            FROM sys.columns AS c WITH (NOLOCK)
                                            INNER JOIN sys.tables AS t WITH (NOLOCK) ON t.[object_id] = c.[object_id]
                                            WHERE c.is_identity = 1
                                            ORDER BY PercentageUsed DESC");
                SqlCollector.AppendNewLine();
            }
        }
        /// <summary>
        /// For versions at or above "9", lists user-table indexes with modified rows, and their
        /// last statistics update, oldest first.
        /// </summary>
        private void GetStatisticsInfo(string version)
        {
            SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
            SdVersion.Result result = SqlVersion.CompareTo("9");
            if (SdVersion.IsResultGreaterThanOrEqual(result))
            {
                SqlCollector.AppendToFile("Determine when UPDATE STATISTICS was last run and the percent change since last run:");
                // With the filter rowmodctr < rowcnt the first CASE branch gives the value: 100
                // modified rows out of 1000 gives (1 - 0.1) * 100 = 90, which passes the > 5
                // filter. Rows whose percent_change is 5 or less are not shown.
                SqlCollector.AppendTable(@"SELECT object_name(i.object_id) as 'table_name', i.name as 'index_name', STATS_DATE(i.object_id, i.index_id) as 'last_stat_update',
                                                (case WHEN rowcnt>rowmodctr THEN abs((1-(cast(rowmodctr AS float)/cast(rowcnt AS float)))*100)
                                                WHEN rowcnt<rowmodctr THEN abs((1-(cast(rowcnt AS float)/cast(rowmodctr AS float)))*100)
                                                ELSE 0.0 END) as 'percent_change'
                                                FROM sys.indexes i WITH (NOLOCK)
                                                LEFT JOIN sys.objects o WITH (NOLOCK) ON o.object_id = i.object_id
                                                LEFT JOIN sys.sysindexes si WITH (NOLOCK) ON o.object_id = si.id AND i.index_id = si.indid
                                                WHERE o.type='U' AND rowmodctr>0 AND rowmodctr<rowcnt
                                                AND (case WHEN rowcnt>rowmodctr THEN abs((1-(cast(rowmodctr AS float)/cast(rowcnt AS float)))*100)
                                                WHEN rowcnt<rowmodctr THEN abs((1-(cast(rowcnt AS float)/cast(rowmodctr AS float)))*100) ELSE 0.0 END) > 5
                                                ORDER BY 'last_stat_update', 'percent_change' DESC");
                SqlCollector.AppendNewLine();
            }
        }
        /// <summary>
        /// The version check is inside the try, so a failure in this costly DETAILED scan becomes a
        /// message in the report rather than ending the run.
        /// </summary>
        private void GetFragmentationInfo(string version)
        {
            try
            {
                SdVersion SqlVersion = new SdVersion(SdVersion.Type.Operational, version);
                SdVersion.Result result = SqlVersion.CompareTo("9");
                if (SdVersion.IsResultGreaterThanOrEqual(result))
                {
                    SqlCollector.AppendToFile(@"Table Index fragmentation information:
    Examine the results for Indexes that have over 1,000 pages scanned.
    Recommended values for optimum Database health:
    - Average Fragmentation: under 10%.
    --- Latency occurs once fragmentation exceeds 10%.
    --- Once fragmentation exceeds 50%, indexes are no longer used.

    Table Index fragmentation information:");
                    // Only indexes over 1000 pages and above 5 percent fragmentation are listed,
                    // most fragmented first; the object name is built from the current database,
                    // schema and object in brackets.
                    SqlCollector.AppendTable(@"SELECT '[' + DB_NAME() + '].[' + OBJECT_SCHEMA_NAME(ddips.[object_id], DB_ID()) + '].[' + OBJECT_NAME(ddips.[object_id], DB_ID()) + ']' AS [Object], 
         i.[name] AS [Index], 
         ddips.[index_type_desc] AS [Index Type], 
         ddips.[index_id] AS [Index ID],
         ddips.avg_fragmentation_in_percent AS [Average Fragmentation (%)], 
    --     CAST(ddips.[avg_fragmentation_in_percent] AS SMALLINT) AS [Average Fragmentation (%)], 
         CAST(ddips.[avg_fragment_size_in_pages] AS INT) AS [Average Fragment Size (pages)], 
         ddips.[fragment_count] AS [Fragments], 
         ddips.[page_count] AS [Pages]
    FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, 'DETAILED') ddips
    INNER JOIN sys.[indexes] i ON ddips.[object_id] = i.[object_id] AND ddips.[index_id] = i.[index_id]
    WHERE ddips.[avg_fragmentation_in_percent] > 5 AND ddips.[page_count] > 1000
    --ORDER BY OBJECT_NAME(ddips.[object_id], DB_ID()), ddips.[index_id]
    ORDER BY ddips.avg_fragmentation_in_percent DESC");
                    SqlCollector.AppendNewLine();
                }
            }
            catch (Exception ex)
            {
                SqlCollector.AppendToFile(ex.Message);
            }
        }
        /// <summary>
        /// Reads msdb backup history for SqlDb's database only, for backups started in the last 30
        /// days, oldest first. The heading shows DbName as is, while the query embeds it through
        /// QuoteSqlLiteral inside quotes so a name containing a quote stays one literal.
        /// </summary>
        private void GetBackupInfo()
        {
            SqlCollector.AppendToFile("Backup information for the " + SqlDb.DbName + " Database for the last 30 days:");
            // Backup types other than D and L have no CASE branch, so their Backup Type shows as
            // NULL.
            SqlCollector.AppendTable(String.Format(@"SELECT CONVERT(CHAR(100), SERVERPROPERTY('Servername')) AS 'SQL Server Name',
    msdb.dbo.backupset.database_name AS 'Database Name',
    CASE msdb..backupset.type
         WHEN 'D' THEN 'Database'
         WHEN 'L' THEN 'Log'
    END AS 'Backup Type',
    msdb.dbo.backupset.backup_start_date AS 'Last Backup Start Date',
    msdb.dbo.backupset.backup_finish_date AS 'Last Backup End Date',
    msdb.dbo.backupset.backup_size AS 'Backup Size',
    msdb.dbo.backupmediafamily.logical_device_name AS 'Logical Device Name',
    msdb.dbo.backupmediafamily.physical_device_name AS 'Physical Device Name',
    msdb.dbo.backupset.user_name AS 'User Name'
FROM msdb.dbo.backupmediafamily  WITH (NOLOCK)
INNER JOIN msdb.dbo.backupset WITH (NOLOCK) ON msdb.dbo.backupmediafamily.media_set_id = msdb.dbo.backupset.media_set_id
WHERE (msdb.dbo.backupset.database_name = '{0}') AND (CONVERT(datetime, msdb.dbo.backupset.backup_start_date, 102) >= GETDATE() - 30)
ORDER BY msdb.dbo.backupset.backup_start_date", QuoteSqlLiteral(SqlDb.DbName)));
            SqlCollector.AppendNewLine();
        }
        /// <summary>
        /// Runs DBCC CHECKDB on SqlDb's database with its name bracket-quoted; NO_INFOMSGS
        /// suppresses informational rows, so an empty section is the expected healthy outcome.
        /// Failures, including lack of permission, are written into the report.
        /// </summary>
        private void GetCheckDBInfo()
        {
            try
            {
                SqlCollector.AppendToFile(@"DBCC CHECKDB output using the NO_INFOMSGS switch
(no output indicates all is well with the Database):");
                DataSet checkDB = Sql.ExecuteDataSet(SqlDb, "DBCC CHECKDB (" + QuoteSqlName(SqlDb.DbName) + ") WITH NO_INFOMSGS", DbException.Throw.Yes);                
                foreach (DataTable dt in checkDB.Tables)
                {
                    SqlCollector.AppendTable(dt);                    
                }
                SqlCollector.AppendNewLine();
            }
            catch (Exception ex)
            {
                SqlCollector.AppendToFile(ex.Message);                
            }
        }
        /// <summary>
        /// sp_who2 with the active argument lists sessions that are not idle at the moment of the
        /// call; any failure is written into the report.
        /// </summary>
        private void Getsp_who2Info()
        {
            try
            {
                SqlCollector.AppendToFile("Point-in-time snapshot of SQL activity (sp_who2 active):");
                DataSet sp_who2 = Sql.ExecuteDataSet(SqlDb, "exec sp_who2 active", DbException.Throw.Yes);
                foreach (DataTable dt in sp_who2.Tables)
                {
                    SqlCollector.AppendTable(dt);
                }
                SqlCollector.AppendNewLine();
            }
            catch (Exception ex)
            {
                SqlCollector.AppendToFile(ex.Message);
            }
        }
        /// <summary>
        /// Lists database users with their matching logins, the server role memberships, and
        /// selected msdb roles and permissions. One try block covers all four parts, so a failure
        /// stops the remaining parts and writes the message.
        /// </summary>
        private void GetPermRolesInfo()
        {
            try
            {
                SqlCollector.AppendToFile("Database ' " + SqlDb.DbName + " ' access list:");
                // Database and server principals are joined on principal_id, so only principals
                // with matching ids on both sides are listed.
                SqlCollector.AppendTable(@"SELECT UserName = dp.name
         , UserType = dp.type_desc
         , LoginName = sp.name
         , LoginType = sp.type_desc
    FROM sys.database_principals dp WITH (NOLOCK)
    JOIN sys.server_principals sp WITH (NOLOCK) ON dp.principal_id = sp.principal_id");
                SqlCollector.AppendNewLine();
                SqlCollector.AppendToFile("Database ' " + SqlDb.DbName + " ' Server Roles:");
                // Each row pairs a member principal with the server role it belongs to, both
                // resolved from sys.server_principals.
                SqlCollector.AppendTable(@"SELECT p.name
         , p.type_desc
         , pp.name
         , pp.type_desc
    FROM sys.server_role_members roles WITH (NOLOCK)
    JOIN sys.server_principals p WITH (NOLOCK) ON roles.member_principal_id = p.principal_id
    JOIN sys.server_principals pp WITH (NOLOCK) ON roles.role_principal_id = pp.principal_id");
                SqlCollector.AppendNewLine();
                SqlCollector.AppendToFile("MSDB Database Roles list:");
                // USE MSDB inside the batch switches the database context so sys.sysmembers is
                // read from msdb. Pairs are kept when either the member or the role is in the
                // listed role names, and members whose names contain SQL are dropped.
                DataSet msdbRoles = Sql.ExecuteDataSet(SqlDb, @"USE MSDB
    SELECT USER_NAME(memberuid) 'User', USER_NAME(groupuid) 'Role'
    FROM sys.sysmembers
    WHERE USER_NAME(memberuid) NOT LIKE '%SQL%'
    AND (USER_NAME(memberuid) IN ('EVAdminRole', 'EVRuntimeRole', 'EVUpgradeRole', 'EVReportingRole', 'EVAnalyticsOperator', 'EVScheduledSearchOperator', 'SQLAgentUserRole')
    OR USER_NAME(groupuid) IN ('EVAdminRole', 'EVRuntimeRole', 'EVUpgradeRole', 'EVReportingRole', 'EVAnalyticsOperator', 'EVScheduledSearchOperator', 'SQLAgentUserRole'))
    ORDER BY USER_NAME(memberuid), USER_NAME(groupuid)", DbException.Throw.Yes);
                foreach (DataTable dt in msdbRoles.Tables)
                {
                    SqlCollector.AppendTable(dt);
                    SqlCollector.AppendNewLine();
                }
                SqlCollector.AppendToFile("MSDB Database user Permissions and Securables:");
                // Permission class 0 is the database, 1 an object and 3 a schema, mapped by the
                // CASE to the Securable text; minor_id = 0 keeps permissions on whole objects
                // rather than single columns. Rows are kept for the listed roles or for the listed
                // msdb job tables and procedures.
                DataSet msdbPermRoles = Sql.ExecuteDataSet(SqlDb, @"USE MSDB
    SELECT USER_NAME(grantee_principal_id) AS 'Role or User'
	    , state_desc AS 'Permission'
	    , permission_name AS 'Action'
	    , CASE class WHEN 0 THEN 'Database::' + DB_NAME()
	    WHEN 1 THEN OBJECT_NAME(major_id)
	    WHEN 3 THEN 'Schema::' + OBJECT_NAME(major_id) END AS 'Securable'
    FROM sys.database_permissions dp
    WHERE (class IN (0, 1, 3) AND minor_id = 0)
    AND (USER_NAME(grantee_principal_id) IN ('EVAdminRole', 'EVRuntimeRole', 'EVUpgradeRole', 'EVReportingRole', 'EVAnalyticsOperator', 'EVScheduledSearchOperator')
    OR OBJECT_NAME(major_id) IN ('sysjobhistory', 'sysjobs', 'sysjobschedules', 'sysjobsteps', 'sysjobservers', 'sysjobactivity', 'sysschedules', 'sp_add_category', 'sp_add_job', 'sp_add_jobschedule', 'sp_add_jobserver', 'sp_add_jobstep'))
    ORDER BY 'Role or User', 'Securable', 'Permission', 'Action'", DbException.Throw.Yes);
                foreach (DataTable dt in msdbPermRoles.Tables)
                {
                    SqlCollector.AppendTable(dt);
                    SqlCollector.AppendNewLine();
                }
            }
            catch (Exception ex)
            {
                SqlCollector.AppendToFile(ex.Message);
            }
        }
    }
}
