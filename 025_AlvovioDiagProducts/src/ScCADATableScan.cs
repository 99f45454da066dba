/*
 * Gathers row counts and size statistics from each customer database listed in a configuration
 * database. Run resolves the configuration database for ForProduct and collects two of its tables
 * directly. It then reads connection details from dbo.tblCustomer and, for each row with a catalog
 * name, opens that database on the same server and passes a fixed list of queries to
 * ExecuteScript. ExecuteScript runs one query, writes its result tables to a temp text file and
 * collects it under a name numbered by the static TextFileID. Failures are caught per query and
 * per customer, so one failing database does not stop the rest.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Data;
using System.IO;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
    {
    public class ScCADATableScan : Collector
        {

        /// <summary>
        /// This is static, so the number keeps rising across all instances in the process and every
        /// collected file gets a distinct name: CADATableScan0, CADATableScan1, and so on.
        /// </summary>
        private static int TextFileID = 0;
        /// <summary>
        /// Holds the name of the product and the operation being performed for the FrameWindow's ProgressDialog.
        /// </summary>
        public override string ProgressOperation
            {
            get { return "ScCADATableScan_LT"; }
            }

        /// <summary>
        /// Executes a script.
        /// </summary>
        public override SdCmdTbl.Status Run()
            {
            // Without a configuration database there is no customer list, so the command reports
            // NoData.
            CommonDb SqlDb = EVUtils.GetConfigDb(this.Db, this.ForProduct);
            if (SqlDb == null)
                {
                return SdCmdTbl.Status.NoData;
                }

            // The customer view and the configuration table are collected before the per-customer
            // scan starts.
            SqlTableCollector sqlCollector = new SqlTableCollector(SqlDb, this.Db, this.ForProduct);
            sqlCollector.CollectTable("dbo.View_Customer");
            sqlCollector.CollectTable("dbo.tblConfiguration");
            
            try
                {
                // Each row describes one customer database. A null or empty result means there is
                // nothing to scan, and this still counts as OK.
                StringBuilder scriptToExecute = new StringBuilder("SELECT InitialCatalog, UserID, Password, IIS, VirtualDirectory from dbo.tblCustomer");
                DataTable dataTable = Sql.ExecuteRows(SqlDb, scriptToExecute.ToString());
                if(dataTable == null || dataTable.Rows.Count <= 0)
                    {
                    return SdCmdTbl.Status.OK;
                    }

                foreach(DataRow dr in dataTable.Rows)
                    {
                    //For each row collect the information
                    try
                        {
                        // The customer database is opened on the configuration database's server,
                        // with the row's InitialCatalog as the database name.
                        string DataSource = SqlDb.DataSource;
                        string DBName = dr["InitialCatalog"].ToString();
                        // Rows without a catalog name are skipped.
                        if(String.IsNullOrEmpty(DBName))
                            {
                            continue;
                            }
                        string UserName = dr["UserID"].ToString();
                        string Password = dr["Password"].ToString();


                        CommonDb CustomerDb = new CommonDb(DBType.Microsoft);
                        // An empty UserID passes null credentials to Open. Otherwise the stored
                        // user and password from the row are used.
                        if (String.IsNullOrEmpty(UserName))
                            CustomerDb.Open(DataSource, DBName, null, null);
                        else
                            CustomerDb.Open(DataSource, DBName, UserName, Password);

                        // A database that fails to open is skipped without any log entry.
                        if(!CustomerDb.IsConnectionOpen)
                            {
                            continue;
                            }

                        // sp_MSforeachtable puts each table name in place of ?, so this gives one
                        // result table per table, each holding its row count and name.
                        // ExecuteScript writes them all into one file.
                        this.ExecuteScript(CustomerDb, "EXEC sp_MSforeachtable 'select count(*) as ''Num Rows'', ''?'' as table_name from ?'","GenericCustomerStatistics");
                        this.ExecuteScript(CustomerDb, "EXEC sp_spaceused @objname ='tblIntDiscoveredItems' ","SpaceUsedtblIntDiscoveredItems");
                        this.ExecuteScript(CustomerDb, "select count(*) AS 'Number of employees added to the system' from tblIntTarget where CaseID = 2 or CaseID = 1 ", "NumberOfEmployees");
                        this.ExecuteScript(CustomerDb, "select count(distinct TargetGroupId) AS 'Number of monitored groups' from tblIntTargetGroup where caseid > 2", "MonitoredEmployees");
                        this.ExecuteScript(CustomerDb, "select count(distinct AddressOwnerId) AS 'Number of monitored employees' from tblIntTarget where caseid > 2", "MonitoredGroups");
                        this.ExecuteScript(CustomerDb, "select count(distinct principalid) AS 'Number of users assigned to roles' from tblintsecurity", "UserAssigned");
                        this.ExecuteScript(CustomerDb, "select count(*) AS 'Number of Roles', RoleID from tblIntSecurity GROUP BY RoleID", "Roles");

                        this.ExecuteScript(CustomerDb, "select IndexServerID, count(*) AS 'Number of Vaults' from tblVaults group by IndexServerID", "Vaults");
                        this.ExecuteScript(CustomerDb, "select count(*) as 'Number of unresolved Vault Samples' from tblVaultSamples WHERE KVSSaveSetID IS NULL", "UnresolvedVaultSamples");
                        // CONVERT with style 112 gives today's date as yyyymmdd. This query counts
                        // items captured before the start of today, and the next query counts the
                        // rest.
                        this.ExecuteScript(CustomerDb, "select count(*) as 'Old Captured Items'  from tblcaptureditems where CapturedDate < CONVERT(CHAR(8), GETDATE(), 112)", "OldCapturedItems");
                        this.ExecuteScript(CustomerDb, "select count(*) as 'New Captured Items' from tblcaptureditems where CapturedDate >= CONVERT(CHAR(8), GETDATE(), 112)", "NewCapturedItems");
                        // Lists the 20 searches with the most vault entries, largest count first.
                        this.ExecuteScript(CustomerDb, "select top 20 SearchID, count(*) AS 'Number of Vaults' FROM tblSearchVault GROUP by searchid ORDER BY COUNT(*) DESC", "NumberOfVaults");
                        }
                    catch(Exception e)
                        {
                        new CmdLogEntry(this.Source, SdCmdLogTbl.EntryType.Errors, e.Message);
                        }
                    }

                }
            catch (Exception e)
                {
                new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Warnings, e.Message).Write(this.Db);
                }


            return SdCmdTbl.Status.OK;
            }

        /// <summary>
        /// Runs one query against SqlDb and saves its output as a text file. The file name joins
        /// product, database and script name, e.g. CA_Cust1_dbo_Roles.txt for ForProduct CA and
        /// database Cust1. A null or table-less result writes no file and leaves TextFileID
        /// unchanged.
        /// </summary>
        private void ExecuteScript(CommonDb SqlDb,string Script, string ScriptName)
            {
            try
                {
                string ViewName = string.Format("{0}_{1}_dbo_{2}.txt", this.ForProduct, SqlDb.DbName, ScriptName);
                DataSet dataSet = Sql.ExecuteDataSet(SqlDb, Script);
                if(dataSet == null || dataSet.Tables.Count <= 0)
                    {
                    return;
                    }
                // A new SqlScriptCollector per query keeps each query's output in its own file.
                SqlScriptCollector SqlScript = new SqlScriptCollector(null, this.Db);
                string FileName = Path.Combine(App.Current.PrivateTempDir, ViewName);
                // If the file cannot be opened, the query result is dropped.
                if(!SqlScript.OpenFile(FileName))
                    {
                    //We weren't able to open the file to insert in the db
                    return;
                    }

                if(dataSet.Tables.Count > 0)
                    {
                    foreach(DataTable dataTable in dataSet.Tables)
                        {
                        // An empty result table is written as the line "No Records found", so the
                        // file shows that the query ran.
                        if(dataTable.Rows.Count <= 0)
                            {
                            SqlScript.AppendToFile("No Records found");
                            continue;
                            }
                        SqlScript.AppendTable(dataTable);
                        }
                    }
                else
                    {
                    SqlScript.AppendToFile("No Records found");
                    }

                SqlScript.CloseFile();
                // Files the text under ForProduct plus "TextFiles" with the current TextFileID in
                // its name. The counter is then raised so the next file gets the next number.
                SqlScript.CollectFile(FileName, null, this.ForProduct + "TextFiles", "CADATableScan" +  TextFileID.ToString());
                TextFileID++;
                }

            //If there is any exception we just log that we weren't able to execute the query
            catch (Exception e)
                {
                new CmdLogEntry(this.Source, SdCmdLogTbl.EntryType.Errors, e.Message);
                }


            }
        }
    }
