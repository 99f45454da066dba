/*
 * Checks whether every Exchange information store database recorded for a host is mounted, and
 * reports the result. Run first needs the PowerShell plugin to be installed and an Exchange
 * version to be readable; otherwise it reports no data and stops. ChkMountState then takes records
 * from FillMountArray, which runs the query built by BuildSQL and groups its key/value rows by
 * node number into a server name, a database name and a mounted flag. Each record becomes one grid
 * row marked pass or fail, and any failed row makes the overall result fail. BuildSQL filters on
 * ScExchangeCmdName, so that property is read whenever the check runs.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Grid;
using System;
using System.Collections.Generic;
using System.Data;

namespace Alvovio.Diag.Products
{
    public class RBP_MountState : Reporter
    {
        /// <summary>
        /// Passed into the title shown when no data is found.
        /// </summary>
        internal const string MSEReportSummary = "RBP_MountState_ReportName_LT";
        private string RptGuid = "RBP_MountState";
        private string RptInternalError = "RBP_MountState_InternalError_LT";

        protected override bool AddNameToSource { get { return true; } }

        public override string ShortName { get { return "MsftExchange"; } }

		public override Alvovio.Diag.Database.ProdScan.CategoryType Category
		{
			get { return Alvovio.Diag.Database.ProdScan.CategoryType.Other; }
		}

        public override string Overview
        {
            get { return "RBP_MountState_OV_LT"; }
        }	
		
		public override string Problem
		{
			get { return String.Empty; }
		}

        public string ScExchangeCmdName { get; set; }

		public override string TitleForReporting
		{
			get
			{
				return "Check that all Microsoft Exchange information store databases are mounted";
			}
		}

        /// <summary>
        /// A new list is built on every read, holding one entry tied to an object named after
        /// ShortName.
        /// </summary>
        public override List<RptKb> RptKbList
        { 
            get 
            {
                ObjectName sofObj = new ObjectName(this, ShortName);
                List<RptKb> kbList = new List<RptKb>();  
                kbList.Add(new RptKb("RBP_MountState_KBTitle_LT", sofObj, 0 , "RBP_MountState_KBPurpose_LT", "TECH143561"));
                return kbList;
            }
        }

		public override SdCmdTbl.Status Run()
		{
            // The WarnUser and Fail titles share the same fail text.
            List<RptTitle> titles = RptTitleList;

            titles.AddRange(new RptTitle[] 
            { 
                new RptTitle(SdRptTbl.StatusType.Pass, "RptMountStateFinal_PASS_LT"),
                new RptTitle(SdRptTbl.StatusType.WarnUser, "RptMountStateFinal_FAIL_LT"),
                new RptTitle(SdRptTbl.StatusType.Fail, "RptMountStateFinal_FAIL_LT"),
                new RptTitle(SdRptTbl.StatusType.NoDataFound, LtString.Format("MsftExchange_NoDataError_LT", MSEReportSummary)),
                new RptTitle(SdRptTbl.StatusType.Unknown, "MsftExchange_Title_LT")       
            });

            SdRptTbl.StatusType status = SdRptTbl.StatusType.Pass; 
            MsftExchange.ExchangeVersionType exchangeType = MsftExchange.ExchangeVersionType.Unknown;
            // Any exception while reading or parsing the version is treated as Unknown, which
            // sends the run into the no-data branch below.
            try
            {
                exchangeType = MsftExchange.GetExchangeType(SdProdVar.Get<string>(Db, "Version", "PowerShellPlugin"));
            }
            catch
            {
                exchangeType = MsftExchange.ExchangeVersionType.Unknown;
            }

            // If the PowerShell plugin data is missing for this host we report no data
            //  and leave the scan.
            if (!SdProd.IsInstalled(Db, "MsftPowerShell") || (exchangeType == MsftExchange.ExchangeVersionType.Unknown))
            {
                Status = SdRptTbl.StatusType.NoDataFound;
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.NoDataFound, "MsftExchange_NoPowerShell_Plugin_LT"));
                return SdCmdTbl.Status.Finished;
            }

            // Check to see if all of the databases are mounted
            status = ChkMountState();
            // ChkMountState returns NoDataFound only from its catch block, so that case ends as
            // SystemError, while both Pass and Fail end as Finished.
            if (status != SdRptTbl.StatusType.NoDataFound)
            {
                return SdCmdTbl.Status.Finished;
            }

            return SdCmdTbl.Status.SystemError;
		 }

        /// <summary>
        /// Builds a two-column grid with one row per database and returns Pass, Fail, or
        /// NoDataFound on error. The grid is always attached to the report, even after an error.
        /// </summary>
        internal SdRptTbl.StatusType ChkMountState()
        {   
            SdRptTbl.StatusType finalResult = SdRptTbl.StatusType.Pass;          
            // Add the limited test
            TestsMultipleCol limitedTests = new TestsMultipleCol();
            limitedTests.ShowGridLines = false;
            limitedTests.ShowHeaders = false;
            limitedTests.Headers = AddReportHeader();

            try
            {
                List<MSEMountState> dbServers = FillMountArray();

                foreach (MSEMountState mse in dbServers)
                {
                    // The message text and the row status both come from MountState alone:
                    // unmounted gives the BAD text with Fail, and mounted gives the GOOD text with
                    // Pass.
                    string strMsg = !mse.MountState ? LtString.Format("RptMountState_BAD_LT", mse.DatabaseName, mse.ServerName) : LtString.Format("RptMountState_GOOD_LT", mse.DatabaseName, mse.ServerName);
                    SdRptTbl.StatusType currentStatus = mse.MountState ? SdRptTbl.StatusType.Pass : SdRptTbl.StatusType.Fail;  

                    Row mseRow = new Row();
                    mseRow.Cells.Add(new StatusCell(currentStatus));
                    mseRow.Cells.Add(new TextCell(strMsg));
                    limitedTests.Rows.Add(mseRow);

                    // currentStatus is only Pass or Fail, so after one unmounted database the
                    // result stays Fail for the rest of the loop.
                    if (currentStatus != SdRptTbl.StatusType.Pass)
                    {
                        finalResult = currentStatus;
                    }
                }
            }
            catch (Exception e)
            {
                // The internal error test is added here, and the final TestResult below is still
                // added with NoDataFound, the fail message and any rows added before the
                // exception.
                finalResult = SdRptTbl.StatusType.NoDataFound;
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Exception, e.StackTrace));
				
				AddTest(new RptTestSingleCol(RptGuid, finalResult, RptInternalError));
            }

            // An empty record list leaves finalResult at Pass, so a host with no matching rows is
            // reported as passing.
            string strRptFinalMessage = (finalResult == SdRptTbl.StatusType.Pass) ? "RptMountStateFinal_PASS_LT" : "RptMountStateFinal_FAIL_LT";
            AddTest(new TestResult(RptGuid, finalResult, strRptFinalMessage, limitedTests));
            return finalResult;
        }

        internal List<Header> AddReportHeader()
        {
            List<Header> TestHeaders = new List<Header>();
            TestHeaders.Add(new Header("RBP_MountState_Status_Header_LT"));
            TestHeaders.Add(new Header("RBP_MountState_Result_Header_LT"));
            return TestHeaders;
        }

        /// <summary>
        /// One database's mount record, built only once all three of its keys have been read.
        /// </summary>
        internal struct MSEMountState
        {
            internal string ServerName;
            internal string DatabaseName;
            internal bool MountState;

            internal MSEMountState(string _ServerName, string _DatabaseName, bool _MountState)
            {
                ServerName = _ServerName;
                DatabaseName = _DatabaseName;
                MountState = _MountState;
            }
        }

        /// <summary>
        /// Rows arrive grouped by node number, and each node should hold Server, Name and Mounted
        /// keys. For example, rows (7,Server,EX1), (7,Name,DB1), (7,Mounted,True) give the record
        /// EX1/DB1/true on the third row, and the next row, from node 5, clears the values and
        /// starts counting again.
        /// </summary>
        internal List<MSEMountState> FillMountArray()
        {
            List<MSEMountState> dbServers = new List<MSEMountState>();
            try
            {
                var retVal = BuildSQL().ExecuteRows();

                // s counts the rows with a matching key since the last reset, and nodeNum at 0
                // marks that no row has been read yet.
                int s = 0;
                int nodeNum = 0;

                string serverName = String.Empty;
                string databaseName = String.Empty;
                bool mountState = false;

                foreach (DataRow row in retVal.Rows)
                {
                    int rowNodeNum = Convert.ToInt32(row[MountFields.Field0]);
                    // A change of node number drops whatever a node left incomplete; for example,
                    // a node with only Server and Name never produces a record.
                    if ((rowNodeNum != nodeNum) && (nodeNum != 0))
                    {
                        serverName = String.Empty;
                        databaseName = String.Empty;
                        mountState = false;
                        nodeNum = rowNodeNum;
                        s = 0;
                    }
                    // A row whose node number is 0 looks like a first pass here too.
                    if (nodeNum == 0) // First pass.
                    {
                        nodeNum = Convert.ToInt32(row[MountFields.Field0]);
                    }

                    if (row[MountFields.Field1].ToString() == "Server")
                    {
                        serverName = row[MountFields.Field2].ToString();
                        s++;
                    }
                    if (row[MountFields.Field1].ToString() == "Name")
                    {
                        databaseName = row[MountFields.Field2].ToString();
                        s++;
                    }
                    if (row[MountFields.Field1].ToString() == "Mounted")
                    {
                        // The comparison ignores case, so "TRUE" or "true" counts as mounted and
                        // any other value counts as not mounted.
                        mountState = (row[MountFields.Field2].ToString().ToLower() == "True".ToLower());
                        s++;
                    }
                    // A record needs s at 3 and both names non-empty; a repeated key also raises
                    // s.
                    if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(databaseName) && (s == 3))
                    {
                        nodeNum = rowNodeNum;
                        s = 0;
                        dbServers.Add(new MSEMountState(serverName, databaseName, mountState));
                    }
                }
            }
            catch (Exception e)
            {
                // If a row cannot be read, the whole list is dropped rather than returned
                // half-filled, and the exception is passed on to ChkMountState.
                dbServers.Clear();
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.Exception, e.StackTrace));
                throw;
            }
            return dbServers;
        }

        /// <summary>
        /// Selects node number, key and value rows for the configured command whose key is Server,
        /// Mounted or Name.
        /// </summary>
        internal Sql BuildSQL()
        {
            SqlWhere where = new SqlWhere();
            SqlWhere sqlw = new SqlWhere();
            
            sqlw.And(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.Equal, "Server");
            sqlw.Or(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.Equal, "Mounted");
            sqlw.Or(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.Equal, "Name");

            where.And(MSExchangeTbl.sCmdName_LTH, SqlWhere.Operator.Equal, ScExchangeCmdName);
            where.And(sqlw);

            Sql sql = new Sql(Db, MSExchangeTbl.ToString());
            // The order in which fields are added sets the column positions that MountFields
            // indexes.
            sql.AddFieldKeyword(MSExchangeTbl.iNodeNumber_LTH, Sql.Keyword.DistinctAll);
			sql.AddField(MSExchangeTbl.sKey_LTH);
			sql.AddField(MSExchangeTbl.sValue_LTH);
            // Sorting by node number keeps each node's rows together, which the grouping in
            // FillMountArray depends on.
            sql.AddOrderBy(MSExchangeTbl.iNodeNumber_LTH, Sql.OrderBy.Desc);
            sql.Where = where;

            return sql;
        }

        /// <summary>
        /// Column positions in the query result, in the order BuildSQL adds its fields.
        /// </summary>
        internal static class MountFields
        {           
            internal const int Field0 = 0; // iNodeNumber_LTH
            internal const int Field1 = 1; // sKey_LTH
            internal const int Field2 = 2; // sValue_LTH
            internal const int Field3 = 3;
        }
    }
}
