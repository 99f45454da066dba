/*
 * Writes a plain-text report on an Accelerator configuration database to a temporary file and
 * collects that file. Run opens the configuration database for ForProduct and creates
 * ConfigCheck_<Product>.txt in the private temp directory. Each Get* helper then appends a
 * heading, query results and spacing in a fixed order. The helpers read the SqlDb and SqlCollector
 * fields, which only Run sets, so they must run after that point. An exception closes the file,
 * logs an error and returns FailedOther.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class ScCADAConfigCheck : Collector
    {
        /// <summary>
        /// Part of both the report file name and the archive path. A null value still runs, giving
        /// ConfigCheck_.txt and a folder named _LT.
        /// </summary>
        public string Product { get; set; }
        /// <summary>
        /// The database being reported on, as distinct from Db, where the report is stored.
        /// </summary>
        CommonDb SqlDb;
        /// <summary>
        /// Owns the open report file; every helper appends through it.
        /// </summary>
        SqlScriptCollector SqlCollector;

        protected override bool AddNameToSource
        {
            get
            {
                return true;
            }
        }

        public override string ProgressOperation
        {
            get
            {
                return LtString.Format("ScCADAConfigCheck_LT", ForProduct);
            }
        }

        public override SdCmdTbl.Status Run()
        {

            try
            {
                SqlDb = EVUtils.GetConfigDb(Db, ForProduct);
                SqlCollector = new SqlScriptCollector(SqlDb, Db);

                string filename = System.IO.Path.Combine(App.Current.PrivateTempDir, "ConfigCheck_" + Product + ".txt");
                // A failed open returns Failed before any query runs and without writing a log
                // entry.
                if (!SqlCollector.OpenFile(filename)) return SdCmdTbl.Status.Failed;      //Failure to write into temp folder

                SqlCollector.AppendToFile("Accelerator Configuration information begins ...");
                SqlCollector.AppendToFile("Accelerator Configuration Database Name: " + SqlDb.DbName);

                //DB Version
                string DbVerStr = Sql.ExecuteScalar<string>(SqlDb, "SELECT Version FROM tblVersion WITH (NOLOCK)");
                // Only a non-empty version is written; the blank line follows either way.
                if (!String.IsNullOrEmpty(DbVerStr))
                { SqlCollector.AppendToFile("Accelerator Configuration Database Version:  " + DbVerStr); }
                SqlCollector.AppendNewLine();

                // This order sets the order of sections in the report. Each helper ends with its
                // own blank line, except the analytics section, which ends with its closing
                // marker.
                GetCustomerInfo();
                GetArchiveInfo();
                GetOptimumConfigSettingInfo();
                GetConfigNotAtDefault();
                GetDAAnalystInfo();

                // Example: Product "DA" gives the path
                // DataByApplication_LT\Alvovio_LT\DA_LT\CADAConfigCheck_LT.
                SqlCollector.CollectFile(filename, string.Format("DataByApplication_LT\\Alvovio_LT\\{0}_LT\\CADAConfigCheck_LT", Product), null, null);
                SqlCollector.CloseFile();
                return SdCmdTbl.Status.Successful;
            }
            catch (Exception e)
            {
                // The null check covers exceptions raised before the collector was created, when
                // there is no file to close.
                if (SqlCollector != null)
                    SqlCollector.CloseFile();
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, e.Message).Write(Db);
                return SdCmdTbl.Status.FailedOther;
            }
        }

        /// <summary>
        /// Lists customers with their type and state names resolved through tblStatus. Rows of Type
        /// 52 are excluded, and the inner joins drop any customer whose type or state has no status
        /// row.
        /// </summary>
        private void GetCustomerInfo()
        {
            SqlCollector.AppendToFile("Accelerator Customer information:");
            SqlCollector.AppendTable(@"SELECT tc.CustomerID, tc.Name AS 'Customer Name', ts.Name as 'Customer Type', ts1.Name AS 'Customer State', tc.InitialCatalog AS 'Customer DB Name', tc.Version AS 'Customer DB Version', tc.Server AS 'SQL Server', tc.ConnectionTimeOut, tc.ConnectionLifeTime, tc.MaxPoolSize, tc.DirectoryServer AS 'EV DS Server'
                                            FROM tblCustomer tc WITH (NOLOCK)
                                            JOIN tblStatus ts WITH (NOLOCK) ON tc.Type = ts.StatusID
                                            JOIN tblStatus ts1 WITH (NOLOCK) ON tc.State = ts1.StatusID
                                            WHERE tc.Type <> 52");
            SqlCollector.AppendNewLine();
        }

        private void GetArchiveInfo()
        {
            // The query yields one Type value. Only 50 produces the customer-to-vault table; 51,
            // no row (null) or any other value adds just a blank line.
            int? archtype = Sql.ExecuteScalar<int?>(SqlDb, @"SELECT DISTINCT (Type) FROM tblCustomer WITH (NOLOCK) WHERE TYPE Between 50 AND 51");
            if (archtype == 50) //CA
            {
                SqlCollector.AppendToFile("Compliance Accelerator Customer and corresponding VaultID information");
                SqlCollector.AppendTable(@"SELECT tc.Name AS 'CA Customer Name'
                                                 , tc.CustomerID
                                                 , ISNULL(tctv.VaultID,'Not set') AS 'Journal Vault ID(s)'
                                            FROM tblCustomer tc WITH (NOLOCK)
                                            LEFT JOIN tblCustomerToVault tctv WITH (NOLOCK) ON tc.CustomerID = tctv.CustomerID
                                            WHERE tc.Type = 50
                                            ORDER BY tc.CustomerID, tctv.VaultID") /* LEFT JOIN to catch any CA customers without any vaults' assigned */;
                SqlCollector.AppendNewLine();
                // Returning here after the branch's own blank line means exactly one blank line
                // ends this section on either path.
                return;
            }

            SqlCollector.AppendNewLine();
        }

        /// <summary>
        /// The RIGHT JOIN keeps each listed definition even when no customer has a stored value.
        /// Such rows show 'Not Configured, Default' and customer 'None', and they sort first
        /// because SQL Server orders NULL CustomerID lowest.
        /// </summary>
        private void GetOptimumConfigSettingInfo()
        {
            SqlCollector.AppendToFile("Recommended Optimizations Configuration Settings - current settings:");
            SqlCollector.AppendTable(@"SELECT tc.CustomerID, ISNULL(tcu.Name,'None')  AS 'Customer Name', tcs.Name AS 'Configuration Section', tcd.Name AS 'Best Practice Configuration Name', ISNULL(tc.Val,'Not Configured, Default') AS 'Configuration Setting', tcd.DefaultVal AS 'Default Setting', tc.ModifiedDate AS 'Last Modified Date', tc.ModifiedBy AS 'Modified By PrincipalID'
                                                FROM tblConfiguration tc WITH (NOLOCK)
                                                RIGHT JOIN tblConfigurationDefinition tcd WITH (NOLOCK) ON tc.ConfigurationID = tcd.ConfigurationID
                                                LEFT JOIN tblCustomer tcu WITH (NOLOCK) ON tc.CustomerID = tcu.CustomerID
                                                JOIN tblConfigurationSection tcs WITH (NOLOCK) ON tcd.ConfigurationSection = tcs.SectionID
                                                WHERE tcd.ConfigurationID IN (141, 193, 194, 266, 545)
                                                ORDER BY tc.CustomerID, tcs.name, tcd.Name");
            SqlCollector.AppendNewLine();
        }

        /// <summary>
        /// Lists stored tblConfiguration rows next to their definition's default value, grouped by
        /// customer, then section name, then ID. The inner joins drop any row whose definition,
        /// customer or section is missing.
        /// </summary>
        private void GetConfigNotAtDefault()
        {
            SqlCollector.AppendToFile("Configuration Settings not at default values:");
            SqlCollector.AppendTable(@"SELECT tc.CustomerID, tcu.Name AS 'Customer Name', tcs.Name AS 'Configuration Section', tc.ConfigurationID, tcd.Name AS 'Configuration Name', tc.Val AS ' Modified Setting Value', tcd.DefaultVal AS 'Default Setting', tc.ModifiedDate AS 'Last Modified Date', tc.ModifiedBy AS 'Modified By PrincipalID'
                                            FROM tblConfiguration AS tc WITH (NOLOCK)
                                            JOIN tblConfigurationDefinition AS tcd WITH (NOLOCK) ON tc.ConfigurationID = tcd.ConfigurationID 
                                            JOIN tblCustomer AS tcu WITH (NOLOCK) ON tc.CustomerID = tcu.CustomerID 
                                            JOIN tblConfigurationSection tcs WITH (NOLOCK) ON tcd.ConfigurationSection = tcs.SectionID
                                            ORDER BY tc.CustomerID, tcs.name, tc.ConfigurationID");
            SqlCollector.AppendNewLine();
        }

        /// <summary>
        /// Appends raw dumps of analytics-related tables, each preceded by a blank line and a
        /// heading, and closes with an end marker instead of a blank line.
        /// </summary>
        private void GetDAAnalystInfo()
        {
            SqlCollector.AppendToFile("Discovery Accelerator Configuration Database Analytics information");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblVersion:");
            SqlCollector.AppendTable("SELECT * FROM tblVersion WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblServer:");
            SqlCollector.AppendTable("SELECT * FROM tblServer WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblCustomer:");
            SqlCollector.AppendTable("SELECT * FROM tblCustomer WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblVersion:");
            SqlCollector.AppendTable("SELECT * FROM tblVersion WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblCustomerFileCatalogPath:");
            SqlCollector.AppendTable("SELECT * FROM tblCustomerFileCatalogPath WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblAnalyticsServers:");
            SqlCollector.AppendTable("SELECT * FROM tblAnalyticsServers WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblAnalyticsTaskMaster:");
            SqlCollector.AppendTable("SELECT * FROM tblAnalyticsTaskMaster WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblCaseAnalyticsInfo:");
            // Status IDs are turned into names through tblStatus; the inner join leaves out cases
            // whose status has no match.
            SqlCollector.AppendTable(@"SELECT tcai.*, ts.Name Analytics_State
                                            FROM tblCaseAnalyticsInfo tcai WITH (NOLOCK)
                                            JOIN tblStatus ts WITH (NOLOCK) ON tcai.CaseStatus = ts.StatusID");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblIntAnalyticsServerTasks:");
            SqlCollector.AppendTable("SELECT * FROM tblIntAnalyticsServerTasks WITH (NOLOCK)");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("Dump of tblIntAnalyticsTasksQueue:");
            // Queue entries get the same status lookup, keyed on CurrentStatus.
            SqlCollector.AppendTable(@"SELECT tiatq.*, ts.Name Task_State
                                        FROM tblIntAnalyticsTasksQueue tiatq WITH (NOLOCK)
                                        JOIN tblStatus ts WITH (NOLOCK) ON tiatq.CurrentStatus = ts.StatusID");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("List of current TransactionIDs:");
            // Links each queued task to its server task, analytics server, task name and status,
            // ordered by case so each case's transactions sit together. A queue row that lacks any
            // of these links is omitted.
            SqlCollector.AppendTable(@"SELECT tas.ID Server_ID, tas.ServerName, tas.IPAddress, tas.IsLive, tas.LastUpdated 
                                                 , tiatq.TransactionID, tiatq.CaseID, tiatq.StartedAt, tiatq.SuccessItemCount, tiatq.FailedItemCount, tiatq.TaskFailedReason
                                                 , tatm.TaskName
                                                 , ts1.Name Task_Status
                                            FROM tblIntAnalyticsTasksQueue tiatq WITH (NOLOCK)
                                            JOIN tblIntAnalyticsServerTasks tiast WITH (NOLOCK) ON tiatq.ServerTaskID = tiast.TaskID
                                            JOIN tblAnalyticsServers tas WITH (NOLOCK) ON tiast.AnalyticsServerID = tas.Id
                                            JOIN tblAnalyticsTaskMaster tatm WITH (NOLOCK) ON tiatq.ServerTaskID = tatm.Id
                                            JOIN tblStatus ts1 WITH (NOLOCK) ON tiatq.CurrentStatus = ts1.StatusID
                                            ORDER BY tiatq.CaseID, ts1.Name");

            SqlCollector.AppendNewLine();
            SqlCollector.AppendToFile("End Analytics information.");
        }
    }
}
