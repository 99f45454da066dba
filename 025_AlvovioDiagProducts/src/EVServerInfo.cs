/*
 * Gathers configuration for each server that belongs to one site and records it as SdKeyValue
 * entries in the "EV" category, with findings also written under the shared "EVAlerts" lookup. Run
 * reads every dbo_ComputerEntry row and, for each row whose ComputerSiteEntryId equals SiteId,
 * calls GetVaultServerProperties and then registers a flow-document view under ParentViewPath.
 * GetVaultServerProperties calls helpers in a fixed order: archiving defaults, cache, extended
 * settings, tasks, indexing and shopping. Every per-server lookup key ends in the row's position
 * in the whole table, so one server's entries share a suffix that also matches its
 * "EVServerInfo.i" view name.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;


using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Holds the inputs a Run needs; the properties are public setters, so any value changed before
    /// Run is the one used.
    /// </summary>
    public class EVServerInfo
    {
        public string SiteId { get; set; }
        public string ParentViewPath { get; set; }
        /// <summary>
        /// Each helper casts this to CommonDb before querying, so a value of another type throws
        /// InvalidCastException, which Run catches and logs.
        /// </summary>
        public Db Db { get; set; }

        public EVServerInfo(Db db, string siteid, string parentView)
        {
            this.Db = db;
            this.SiteId = siteid;
            this.ParentViewPath = parentView;
        }

        public void Run()
        {
            // An exception from the query or from any helper leaves the loop, so servers after the
            // failing row are skipped; only the message is logged.
            try
            {
                DataTable tblSvrs = Sql.ExecuteRows((CommonDb)Db,
                                        @"Select * from dbo_ComputerEntry");
                if (tblSvrs != null)
                {
                    if (tblSvrs.Rows.Count > 0)
                    {
                        // i counts every row, matched or not, and is incremented after the site
                        // check. If rows 0 and 2 match the site, their keys end in 0 and 2, never
                        // 0 and 1.
                        int i = 0;
                        foreach (DataRow svrs in tblSvrs.Rows)
                        {
                            // A DBNull column gives an empty string here, so such a row matches
                            // only when SiteId is also empty.
                            string siteid = svrs["ComputerSiteEntryId"].ToString();
                            // CompareTo does a culture-sensitive comparison, and 0 means equal; a
                            // null SiteId compares greater than nothing here, so it never matches.
                            if (siteid.CompareTo(SiteId) == 0)
                            {
                                GetVaultServerProperties(i,svrs);
                                // The view is registered only after the server's properties are
                                // written. Its path appends a fixed folder segment and the
                                // ComputerName to ParentViewPath, so two servers with the same
                                // name produce the same path string.
                                EVUtils.AddFlowDocCreateClassView(Db, "EVServerInfo." + i,
                                    "Alvovio.Diag.Framework.EVServerInfo",
                                    "Alvovio.Diag.Products.ViewDocs.DominoDesktopPolicy.xaml", ParentViewPath +
                                        @"\Enterprise Vault Servers\" + svrs["ComputerName"].ToString());
                            }
                            i++;
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                // The entry is tagged with this instance's ObjectName and written through Db like
                // the gathered values.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Output,  e.Message).Write(Db);
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a single-quoted SQL literal, e.g.
        /// a'b becomes a''b. Null passes through, and string.Format renders it as empty, giving ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        
        /// <summary>
        /// Reading a column that the table does not have throws ArgumentException, which ends this
        /// server and the rest in Run. The first three helpers take the row itself; the others take
        /// only its ComputerEntryId.
        /// </summary>
        private void GetVaultServerProperties(int index, DataRow row)
        {
            string lookup = string.Format("EVServerGen{0}", index);

            new SdKeyValue("EV", lookup, "Computer Alt Name  ", row["ComputerNameAlternate"].ToString(),
                            SdKeyValueTbl.Status.Gather).Write(Db);

            GetArchvingDefaults(index, row);
            GetCache(index, row, row["ComputerName"].ToString());
            GetAdvancedIndexing(index, row["ComputerEntryId"].ToString());
            GetTasks(index, row["ComputerEntryId"].ToString());
            GetIndexingInfo(index, row["ComputerEntryId"].ToString());
            GetShoppingInfo(index, row["ComputerEntryId"].ToString());
        }

        private void GetArchvingDefaults(int index, DataRow row)
        {
            string lookup = string.Format("EVServerArchiveDefault{0}", index);

            // A DBNull id reads as empty, so "NONE" is recorded and no lookup query runs.
            string vaultStoreEntryId = row["DefVaultStoreEntryId"].ToString();
            if (string.IsNullOrEmpty(vaultStoreEntryId))
            {
                new SdKeyValue("EV", lookup, "Default Vault Store", "NONE",
                                SdKeyValueTbl.Status.Gather).Write(Db);
                return;
            }
            // The store id is quoted as a string literal; whatever the scalar query returns is
            // written unchanged as the store name.
            string vs= Sql.ExecuteScalar<string>((CommonDb)Db,
                            string.Format(
                            @"Select VaultStoreName from dbo_VaultStoreEntry where VaultStoreEntryId = '{0}'",
                            EscapeSql(vaultStoreEntryId)));
            new SdKeyValue("EV", lookup, "Default Vault Store", vs,
                                SdKeyValueTbl.Status.Gather).Write(Db);
        }

        private void GetCache(int index, DataRow row, string ServerName)
        {
            string lookup = string.Format("EVServerCache{0}", index);

            // int.Parse throws FormatException for an empty (DBNull) or non-numeric value, ending
            // this server and the remaining ones in Run.
            int cacheSize = int.Parse(row["CacheSize"].ToString());

            // A size of 0 counts as cache disabled: both fields get "Not Enabled", and an
            // ErrorWarn alert names the server. The alert uses the same lookup and variable for
            // every server. Concurrent Connections is written only when the cache is enabled.
            if (cacheSize == 0)
            {
                new SdKeyValue("EV", lookup, "Cache Location", "Not Enabled",
                                SdKeyValueTbl.Status.Gather).Write(Db);
                new SdKeyValue("EV", lookup, "Cache Size (in Mb)", "Not Enabled",
                    SdKeyValueTbl.Status.Gather).Write(Db);
                new SdKeyValue("EV", "EVAlerts", "EVSiteCacheLoc",
                    string.Format("Cache Location for EV Server {0} not enabled", ServerName),
                    SdKeyValueTbl.Status.ErrorWarn).Write(Db);
            }
            else
            {
                new SdKeyValue("EV", lookup, "Cache Location", row["CacheLocation"].ToString(),
                                SdKeyValueTbl.Status.Gather).Write(Db);
                new SdKeyValue("EV", lookup, "Cache Size (in Mb)", cacheSize.ToString(),
                    SdKeyValueTbl.Status.Gather).Write(Db);
                new SdKeyValue("EV", lookup, "Concurrent Connections", row["MaxVaultCacheUpdates"].ToString(),
                    SdKeyValueTbl.Status.Gather).Write(Db);
            }
            
        }

        /// <summary>
        /// The caller passes a ComputerEntryId, which is matched against
        /// dbo_ExtendedSetting.RootId. The result columns are read by position: 0 display name, 1
        /// data type, 3 numeric value, 4 text value.
        /// </summary>
        private void GetAdvancedIndexing(int index, string SiteID)
        {
            string lookup = string.Format("EVServerInfoAdvIdx{0}", index);
            // we pull all extended setting for this site
            string sqlstmt = @"SELECT dbo_SettingType.settingDisplayName, dbo_SettingType.settingDataType, " +
                            @"dbo_ExtendedSetting.settingTypeId, dbo_ExtendedSetting.settingValueNumeric, dbo_ExtendedSetting.settingValueText " +
                            @"FROM dbo_ExtendedSetting, dbo_SettingType " +
                            @" WHERE dbo_ExtendedSetting.settingTypeId = dbo_SettingType.settingTypeId AND " +
                            @" dbo_ExtendedSetting.RootId = '" + EscapeSql(SiteID) + "' ";

            DataTable tblAdvidx = Sql.ExecuteRows((CommonDb)Db, sqlstmt );
            if (tblAdvidx != null)
            {
                string variable, sValue;
                SdKeyValueTbl.Status status = SdKeyValueTbl.Status.Gather;
				string svrAdvIndexLookup = string.Format("EVServerInfoAdvIdx{0}", index);

				// Every setting goes to the same per-server lookup with Gather status; no alert is
				// written here.
				foreach (DataRow row in tblAdvidx.Rows)
                {
                    variable = row[0].ToString();
                    sValue = row[4].ToString();
                    status = SdKeyValueTbl.Status.Gather;
                    lookup = svrAdvIndexLookup;
                    // The (int) cast unboxes, so the column must hold a boxed int; DBNull or
                    // another numeric type throws InvalidCastException. Type 0 takes the numeric
                    // column, e.g. 30 gives "30", and any other type takes the text column.
                    if ((int)row[1] == 0)
                    {
                        sValue = row[3].ToString();
                    }
                    else
                    {
                        sValue = row[4].ToString();
                    }

                    // DBNull values also arrive here as empty strings, so a missing numeric or
                    // text value is recorded as "Not Set".
                    if (string.IsNullOrEmpty(sValue))
                    {
                        sValue = "Not Set";
                    }
                    new SdKeyValue("EV", lookup, variable, sValue, status).Write(Db);
                }
            }
        }

        /// <summary>
        /// Reads the EVArchiveType flags once, loads the computer's tasks except TaskType 8 and 15,
        /// and writes thread, report-mode, startup and schedule entries for each task. Entries go
        /// under a per-task lookup.
        /// </summary>
        private void GetTasks(int index, string CompID)
        {
            string lookup;
            bool isExchange = false;

            // Get the task info
            EVArchiveType archtype = (EVArchiveType)SdProdVar.Get<int>(Db,
                                                    "EVArchiveType");

            // A flag test, so ExchangeArch counts even when other type bits are set too.
            if ((archtype & EVArchiveType.ExchangeArch) == EVArchiveType.ExchangeArch)
            {
                isExchange = true;
            }
            string taskdetail = string.Format(
                @"SELECT rowid, TaskEntryId, Name, NumberOfThreads, ReportingMode " +
                @", UseSiteSchedule, StartupType " +
                @"  FROM dbo_Task where ComputerEntryId = '{0}' " + 
                @"and TaskType not in  ('8', '15') ",
                EscapeSql(CompID));
            DataTable tableTasks = Sql.ExecuteRows((CommonDb)Db, taskdetail);

            // With no tasks, nothing is written for this server.
            if( tableTasks == null || tableTasks.Rows.Count <= 0)
            {
                return;
            }
            foreach (DataRow rowTasks in tableTasks.Rows)
            {
                // For example, index 2 and rowid 17 give "EVSvrTask2_17", which keeps tasks apart
                // within one server.
                lookup = "EVSvrTask" + index + "_" + rowTasks["rowid"].ToString() ;
                // Thread stuff
                int threadcount = int.Parse(rowTasks["NumberOfThreads"].ToString());

                // Thread counts are compared with 5. For example, 8 writes a Warn entry and a Warn
                // alert, 20 (above 15) writes a Warn entry and an ErrorWarn alert, 3 writes a Warn
                // entry and a "less than" alert, and 5 writes only a Log-level alert with no
                // per-task entry.
                if (threadcount != 5)
                {
                    new SdKeyValue("EV", lookup,
                        "No Thread", threadcount.ToString(),
                        SdKeyValueTbl.Status.Warn).Write(Db);

                    if (threadcount > 5)
                    {
                        if (threadcount > 15)
                        {
                            new SdKeyValue("EV", "EVAlerts","TaskThreadCount",
                                    string.Format(@"Task {0}: Number of Threads({1}) is greater than the default (5).", rowTasks["Name"].ToString(), threadcount),
                                    SdKeyValueTbl.Status.ErrorWarn).Write(Db);
                        }
                        else
                        {
                            new SdKeyValue("EV", "EVAlerts", "TaskThreadCount", string.Format(
                                "Task {0}: Number of Threads({1}) is greater than the default (5).",
                                rowTasks["Name"].ToString(), threadcount),
                                SdKeyValueTbl.Status.Warn).Write(Db);
                        }
                    }
                    else if (threadcount < 5)
                    {
                        new SdKeyValue("EV", "EVAlerts", "TaskThreadCount", string.Format(
                            "Task {0}: Number of Threads({1}) is less than the default (5).",
                            rowTasks["Name"].ToString(), threadcount),
                            SdKeyValueTbl.Status.Warn).Write(Db);
                    }
                }
                else if (threadcount == 5)
                {
                    new SdKeyValue("EV", "EVAlerts", "TaskThreadCount", string.Format(
                                "Task {0}: Number of Threads({1}) is same as the default (5).",
                                rowTasks["Name"].ToString(), threadcount),
                                SdKeyValueTbl.Status.Log).Write(Db);
                }
                else
                {
                    new SdKeyValue("EV", lookup, "No Thread", threadcount.ToString(),
                        SdKeyValueTbl.Status.Log).Write(Db);
                }
                // Report mode
                int repmode = int.Parse(rowTasks["ReportingMode"].ToString());
                // Only the value 1 counts as report mode. It gets ErrorWarn status and an alert,
                // and every other value is recorded as Disabled.
                if (repmode == 1)
                {
                    new SdKeyValue("EV", lookup, " Run in Report Mode", "Enabled",
                        SdKeyValueTbl.Status.ErrorWarn).Write(Db);
                    new SdKeyValue("EV", "EVAlerts", "TaskReportMode", string.Format(
                        @"Task {0}: Running in Report Mode", rowTasks["Name"].ToString()),
                        SdKeyValueTbl.Status.ErrorWarn).Write(Db);
                }
                else
                {
                    new SdKeyValue("EV", lookup, " Run in Report Mode", "Disabled",
                        SdKeyValueTbl.Status.Log).Write(Db);
                }
                // Startup mode
                int startup = int.Parse(rowTasks["StartupType"].ToString());
                // 2 means disabled and raises an ErrorWarn alert, 1 means Manual with Warn, and
                // any other value is recorded as Automatic.
                if (startup == 2)
                {
                    new SdKeyValue("EV", lookup, "Startup Type", "Disabled",
                        SdKeyValueTbl.Status.ErrorWarn).Write(Db);
                    new SdKeyValue("EV", "EVAlerts", "TaskStartupType", string.Format(
                        @"Task ({0} ): Disabled from Running at Start up.",
                        rowTasks["Name"].ToString()), SdKeyValueTbl.Status.ErrorWarn).Write(Db);
                }
                else if (startup == 1)
                {
                    new SdKeyValue("EV", lookup, " Startup Type", "Manual",
                        SdKeyValueTbl.Status.Warn).Write(Db);
                }
                else
                {
                    new SdKeyValue("EV", lookup, " Startup Type", "Automatic",
                        SdKeyValueTbl.Status.Log).Write(Db);
                }
                // Schedule
                int usesite = int.Parse(rowTasks["UseSiteSchedule"].ToString());
                // Only 1 counts as using the site schedule; both outcomes are logged at Log status
                // with no alert.
                if( usesite == 1 )
                {
                    new SdKeyValue("EV", lookup, "Use Site Archiving Schedule", "Yes",
                        SdKeyValueTbl.Status.Log).Write(Db);
                }
                else
                {
                    new SdKeyValue("EV", lookup, " Site Archiving Schedule", "No",
                        SdKeyValueTbl.Status.Log).Write(Db);
                }
                
                // Message-per-pass data is read only when the ExchangeArch flag is set. The task's
                // lookup is passed on so that entry groups with the task's other entries.
                if (isExchange)
                {
                    GetNoOfPasses(lookup, rowTasks["Name"].ToString(),
                        rowTasks["TaskEntryId"].ToString());
                }
            }
        }

        /// <summary>
        /// Writes nothing unless the Indexing flag is set. Only index roots whose BackupMode reads
        /// true produce output, an ErrorWarn alert naming the path and the computer id.
        /// </summary>
        private void GetIndexingInfo(int index, string CompID)
        {
            // first check if it is an indexing server
            EVArchiveType archtype = (EVArchiveType)SdProdVar.Get<int>(
                                                    Db, "EVArchiveType");

            if ((archtype & EVArchiveType.Indexing) != EVArchiveType.Indexing)
            {
                return;
            }
            
            // The inner SELECT is compared with =, so it is expected to yield a single
            // ServiceEntryId for the computer.
            string sqlbackup = string.Format(
                @"SELECT IndexRootPath, BackupMode FROM " +
                @"dbo_IndexRootPathEntry where IndexServiceEntryId = " + 
                @"(SELECT ServiceEntryId FROM dbo_IndexingServiceEntry where ComputerEntryId = '{0}')", EscapeSql(CompID));
            
            DataTable tableindex = Sql.ExecuteRows((CommonDb)Db, sqlbackup);
            
            if( tableindex == null || tableindex.Rows.Count <= 0)
            {
                return;
            }

            foreach (DataRow rowIndex in tableindex.Rows)
            {
                // bool.Parse accepts "True" or "False" in any case; an empty or "1"/"0" string
                // throws FormatException, which ends this server in Run.
                bool iValue = bool.Parse(rowIndex["BackupMode"].ToString());
                if (iValue)
                {
                    new SdKeyValue("EV", "EVAlerts", "EVTaskBackupMode", string.Format(@"Back up status for index Location {0} on {1} is read only",
                       rowIndex["IndexRootPath"].ToString(), CompID), SdKeyValueTbl.Status.ErrorWarn).Write(Db);
                }
            }

        }

        /// <summary>
        /// Any exception here is caught and ignored, so a failed shopping lookup writes nothing and
        /// does not reach Run's handler.
        /// </summary>
        private void GetShoppingInfo(int index, string CompID)
        {
            try
            {
                // first check if it is an Shopping server - if query returns empty it is not
                string sqlShopping = string.Format(@"SELECT ShoppingRootPath " +
                                                    @" FROM dbo_ShoppingServiceEntry where ComputerEntryId = '{0}'", EscapeSql(CompID));
                string shopRootPath = Sql.ExecuteScalar<string>((CommonDb)Db, sqlShopping);
                // An empty or null path means no shopping service row for this computer, so
                // nothing is recorded.
                if (string.IsNullOrEmpty(shopRootPath))
                {
                    return;
                }

                string shopLookup = "EVSvrShopLoc" + index;
                new SdKeyValue("EV", shopLookup, "Shopping Location", shopRootPath,
                           SdKeyValueTbl.Status.Gather).Write(Db);

                // A path starting with \\ is a UNC share path rather than a local drive, which
                // raises an ErrorWarn alert.
                if (shopRootPath.StartsWith(@"\\"))
                {
                    new SdKeyValue("EV", "EVAlerts", "EVShoppingRootPath", string.Format(@"Shopping location {0} on {1} is not on local disk", 
                                            shopRootPath, CompID), SdKeyValueTbl.Status.ErrorWarn).Write(Db);
                }
            }
            catch (Exception e)
            {
                ;
            }

        }
        /// <summary>
        /// Compares the task's MaxNoOfMsgsPerPass with 1000. Any other value writes a Log entry
        /// plus a Warn alert, and 1000 writes only the Log entry. Exceptions are caught and
        /// ignored, so a failure for one task does not stop the other tasks in GetTasks.
        /// </summary>
        private void GetNoOfPasses(string lookup, string TaskName, string TaskEntryID)
        {
            try
            {
                int val = Sql.ExecuteScalar<int>((CommonDb)Db,
                    string.Format(@"select MaxNoOfMsgsPerPass from dbo_ArchivingRetrievalTask where TaskEntryId = '{0}'",
                   EscapeSql(TaskEntryID)));
                
                if (val != 1000)
                {
                    new SdKeyValue("EV", lookup, "No. of Threads Per Pass",
                           val.ToString(), SdKeyValueTbl.Status.Log).Write(Db);

                    // Add to alerts
                    new SdKeyValue("EV", "EVAlerts", "TaskMsgPerPass", string.Format(
                                @"Task {0}: Number of Items per Pass({1}) is NOT the default (1000)",
                                TaskName, val), SdKeyValueTbl.Status.Warn).Write(Db);
                }
                else
                {
                    new SdKeyValue("EV", lookup, "No. of Threads Per Pass",
                           val.ToString(), SdKeyValueTbl.Status.Log).Write(Db);
                }
                
            }
            catch (Exception e)
            {
                ;
            }
        }

    }

}
