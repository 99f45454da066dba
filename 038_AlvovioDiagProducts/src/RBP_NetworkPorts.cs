/*
 * Checks, for each configured network port item, that the port is open on the scanned machine and
 * is owned by the expected executable in the expected folder, and adds one test per item. Run
 * walks ReportItems and calls ReportChecks for each one. ReportChecks resolves the item's folder,
 * asks CheckServiceTable whether the services table maps the service to another port, then hands
 * off to TestPorts. TestPorts queries socket rows joined to process, file and directory data
 * through GenerateSQLObject and compares each owner using MatchFilePath. Rpt_Status holds the
 * worst level seen over all items, while Test_Status is reset per item and takes the latest level
 * set while checking it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Items must be added to ReportItems before Run; with an empty list Run adds no test and
    /// returns Success.
    /// </summary>
    public class RBP_NetworkPorts: GenericReporter
    {
        /// <summary>
        /// Identifier given to every test this reporter adds, including the internal-error test.
        /// </summary>
        private string RptGuid = "RBP_NetworkPorts";
        private string TestDataFmt = "MsftOs_RBP_NetworkPorts_TestData_LT";
        private string RptInternalError = "MsftOs_RBP_NetworkPorts_InternalError_LT";
        /// <summary>
        /// Column positions in the rows returned by GenerateSQLObject's query, matching the order
        /// of its AddFields call: 2 is LocalAddress, 4 Filename, 5 Path and 6 ProcessName.
        /// </summary>
        private int iLocalAddress = 2;
        private int iFilename = 4;
        private int iPath = 5;
        private int iProcessName = 6;
        /// <summary>
        /// Level kept across all items; it is only ever raised, by TestPorts and MatchFilePath, or
        /// set to Failed by Run.
        /// </summary>
        internal SdRptTbl.StatusType Rpt_Status;
        /// <summary>
        /// Level of the item currently being checked; it becomes the status of that item's test in
        /// ReportChecks.
        /// </summary>
        internal SdRptTbl.StatusType Test_Status;

        /// <summary>
        /// Empties ReportItems when the object is finalized; a null or already empty list is left
        /// as it is.
        /// </summary>
        ~RBP_NetworkPorts()
        {
            if (ReportItems != null)
            {
                if (ReportItems.Count > 0)
                {
                    ReportItems.Clear();
                }
            }
        }

        #region Properties
        /// <summary>
        /// Starts with an empty ReportItems list and registers one title key per outcome status,
        /// with None mapped to the plain title.
        /// </summary>
        public RBP_NetworkPorts()
        {
            ReportItems = new List<RBP_NetworkPortItem>();
            RptTitleList.AddRange(new[]
                          {
                              new RptTitle(SdRptTbl.StatusType.Healthy, "MsftOs_RBP_NetworkPorts_Title_OK_LT"),
                              new RptTitle(SdRptTbl.StatusType.Degraded, "MsftOs_RBP_NetworkPorts_Title_Warn_LT"),
                              new RptTitle(SdRptTbl.StatusType.Error, "MsftOs_RBP_NetworkPorts_Title_Error_LT"),
                              new RptTitle(SdRptTbl.StatusType.None, "MsftOs_RBP_NetworkPorts_Title_LT")
                          });
        }

        public List<RBP_NetworkPortItem> ReportItems { get; set; }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.HighAvailabilityAndRecovery; }
        }

        public override string Problem
        {
            get { return String.Empty; }
        }

        public override string Overview
        {
            get { return "MsftOs_RBP_NetworkPorts_OV_LT"; }
        }

        protected override string ReportName
        {
            get { return "MsftOs_RBP_NetworkPorts"; }
        }

        public override string TitleForReporting
        {
            get { return "Checks that network services, ports, protocols and associated processes are running correctly"; }
        }

        /// <summary>
        /// Builds a new single-entry list on each read, tied to this reporter through its
        /// ShortName.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName objName = new ObjectName(this, ShortName);
                return new List<RptKb>
                {
                    new RptKb(
                        "MsftOs_RBP_NetworkPorts_KBTitle_LT",
                        objName,
                        0,
                        "MsftOs_RBP_NetworkPorts_KBPurpose_LT",
                        "TECH129310"
                    )
                };
            }
        }

        #endregion
        public override SdCmdTbl.Status Run()
        {
            //If any test results are bad, then we will need to change the Rpt status to Error
            Rpt_Status = SdRptTbl.StatusType.Healthy;
            // An exception from any item stops the loop, so later items get no test; instead one
            // internal-error test is added and MinFlags is returned.
            RptTest rpt = null;
            try
            {
                foreach (RBP_NetworkPortItem item in ReportItems)
                {
                    ReportChecks(item);
                }
            }
            catch (Exception exMajor)
            {
                exMajor.ReportTo(ReportException.To.Alvovio);
                Rpt_Status = SdRptTbl.StatusType.Failed;
                rpt = new RptTestSingleCol(RptGuid, Rpt_Status, RptInternalError);
            }

            if (rpt != null)
            {
                AddTest(rpt);
            }

            return (Rpt_Status == SdRptTbl.StatusType.Failed) ? SdCmdTbl.Status.MinFlags : SdCmdTbl.Status.Success;
        }

        internal void ReportChecks(RBP_NetworkPortItem inPortItem)
        {
            // Reset per item so one item's result does not carry into the next item's test.
            Test_Status = SdRptTbl.StatusType.Healthy;
            string localPath = GetProcessPath(inPortItem);
            TestsMultipleCol newRpt = new TestsMultipleCol();
            newRpt.ShowHeaders = false;
            newRpt.ShowGridLines = false;
            newRpt.Headers = AddReportHeader();

            string portInfoDetails = "";
            // With a resolved folder, the file is shown as folder, backslash and file name: C:\Svc
            // and svc.exe give C:\Svc\svc.exe.
            if (String.IsNullOrEmpty(localPath))
            {
                portInfoDetails = LtString.Format(TestDataFmt, inPortItem.NWService, inPortItem.Port,
                                                                 inPortItem.Protocol, inPortItem.File);
            }
            else
            {
                portInfoDetails = LtString.Format(TestDataFmt, inPortItem.NWService, inPortItem.Port,
                                                                 inPortItem.Protocol, localPath + "\\" + inPortItem.File);
            }
            Row portInfo = new Row();
            portInfo.Cells.Add(new StatusCell(SdRptTbl.StatusType.Info));
            portInfo.Cells.Add(new TextCell(portInfoDetails));
            newRpt.Rows.Add(portInfo);

            Row nwServRslt = new Row();
            
            // A value of 0 or more is a port taken from the services table that differs from the
            // configured one, and it is the port TestPorts probes; -1 means keep the configured
            // port.
            int newPortNum = CheckServiceTable(inPortItem.NWService, inPortItem.Protocol.ToString(), inPortItem.Port);
            if (newPortNum >= 0)
            {
                nwServRslt.Cells.Add(new StatusCell(SdRptTbl.StatusType.Info));
                nwServRslt.Cells.Add(new TextCell(LtString.Format("MsftOs_RBP_NetworkPorts_NWServiceNameRemapFMT_LT", inPortItem.NWService, newPortNum, inPortItem.Port)));
            }
            else
            {
                nwServRslt.Cells.Add(new StatusCell(SdRptTbl.StatusType.Info));
                nwServRslt.Cells.Add(new TextCell("MsftOs_RBP_NetworkPorts_NWServiceNameRemapSkip_LT"));
            }
            newRpt.Rows.Add(nwServRslt);

            string TestSummary = null;
            // TestSummary becomes the test's summary; it stays null if TestPorts hits an exception
            // before any summary text is added.
            newRpt.Rows.AddRange(TestPorts(inPortItem, newPortNum, localPath, out TestSummary));

            newRpt.Sort();
            AddTest(new TestResult(RptGuid, Test_Status, TestSummary, newRpt));
        }

        /// <summary>
        /// Returns the empty string when the item has no Location; otherwise it expands Location
        /// with the item's ExpandBy setting against the scan database. That empty result is what
        /// later lets MatchFilePath choose its no-location case.
        /// </summary>
        internal string GetProcessPath(RBP_NetworkPortItem inPortItem)
        {
            string resolvedLocation = "";
            if (!String.IsNullOrEmpty(inPortItem.Location))
            {
                resolvedLocation = Expand.Value(Db, inPortItem.ExpandBy, inPortItem.Location);
            }
            return resolvedLocation;
        }

        internal List<Row> TestPorts(RBP_NetworkPortItem inPortInfo, int NewPortNum, string UseThisLocation, out string SummaryText)
        {
            List<Row> returnRows = new List<Row>();
            string TestCellResults = null;
            // Cuts at the first dot and upper-cases: svc.host.exe gives SVC, while .cfg has
            // IndexOf 0 and is kept whole as .CFG.
            string ShortFileName = (inPortInfo.File.IndexOf(".") > 0 ? // Check for any extension for the the filename
                                    inPortInfo.File.Remove(inPortInfo.File.IndexOf(".")).Trim().ToUpper() : // Strip out the extension 
                                    inPortInfo.File.Trim().ToUpper()); // No extension to strip, just clean up the string
            try
            {
                Row processPathRslt = new Row();
                // Example: configured port 8080 with a services-table port of 80 makes NewPortNum
                // 80, so 80 is queried and named in every summary.
                int PortNumToUse = NewPortNum < 0 ? inPortInfo.Port : NewPortNum;

                SqlInst sql = (GenerateSQLObject(inPortInfo, PortNumToUse));
                DataTable localRows = sql.ExecuteRows();

                // Any returned row means the port is open (for TCP, listening), so this branch
                // adds a Healthy port-ready row after the per-socket rows.
                if (localRows.Rows.Count > 0)
                {
                    string allLocalAddresses = "";
                    string rSumText = "";
                    foreach (DataRow row in localRows.Rows)
                    {
                        Row row_PTMR = new Row();

                        // Each socket's local address is collected for the port-ready row, where
                        // the outer newlines are trimmed.
                        allLocalAddresses += String.Format("- {0}\n", row[iLocalAddress].ToString());
                        // Falls back to the process name when the scanned file name is empty.
                        string tempFileName = ((!String.IsNullOrEmpty(row[iFilename].ToString())) ?
                                               row[iFilename].ToString() : row[iProcessName].ToString());

                        if (!String.IsNullOrEmpty(inPortInfo.File))
                        {
                            string tempLocation = "";
                            row_PTMR = MatchFilePath(inPortInfo,
                                                              tempFileName,
                                                              row[iPath].ToString(),
                                                              UseThisLocation, out tempLocation);
                            string tempFile = (row[iFilename].ToString().IndexOf(".") > 0 ?
                                                           row[iFilename].ToString().Remove(row[iFilename].ToString().IndexOf(".")).Trim().ToUpper() :
                                                           row[iFilename].ToString().Trim().ToUpper());

                            // Each socket row with a File overwrites rSumText, so only the last
                            // socket's text reaches the summary.
                            if ((row_PTMR.Cells[0] as StatusCell).Status == SdRptTbl.StatusType.Healthy)
                            {
                                rSumText = LtString.Format("MsftOs_RBP_NetworkPorts_ProcessPath_OK_FMT_LT",
                                                            ShortFileName, inPortInfo.Protocol.ToString(), PortNumToUse);
                            }
                            else
                            {
                                rSumText = LtString.Format("MsftOs_RBP_NetworkPorts_ProcessPath_BAD_FMT_LT",
                                                            tempFile, inPortInfo.Protocol.ToString(), PortNumToUse);
                            }

                        }
                        else
                        {
                            // Without a configured File, each socket gets a Failed row and the
                            // no-info text, but Test_Status and Rpt_Status are left unchanged.
                            row_PTMR.Cells.Add(new StatusCell(SdRptTbl.StatusType.Failed));
                            row_PTMR.Cells.Add(new TextCell("MsftOs_RBP_NetworkPorts_ProcessPortNoInfo_LT"));
                            if (String.IsNullOrEmpty(rSumText))
                            {
                                rSumText = "MsftOs_RBP_NetworkPorts_ProcessPortNoInfo_LT";
                            }
                        }

                        returnRows.Add(row_PTMR);
                    }

                    // TestCellResults starts null, so this makes it equal to rSumText; the
                    // port-ready text is then appended straight after it with no separator.
                    TestCellResults += rSumText;

                    processPathRslt.Cells.Add(new StatusCell(SdRptTbl.StatusType.Healthy));
                    processPathRslt.Cells.Add(new TextCell(LtString.Format("MsftOs_RBP_NetworkPorts_PortReadyRslt_LT", 
                                              PortNumToUse, inPortInfo.Protocol.ToString(), allLocalAddresses.Trim(new char[]{'\n'}))));
                    string tSumText = LtString.Format("MsftOs_RBP_NetworkPorts_PortReady_FMT_LT",
                                                      ShortFileName, inPortInfo.Protocol.ToString(), PortNumToUse);
                    TestCellResults += tSumText;

                    returnRows.Add(processPathRslt);
                }
                else
                {
                    // No socket matched. The report level rises only from Healthy to Degraded, so
                    // an earlier Error stays, while this item's test becomes Degraded.
                    if (Rpt_Status == SdRptTbl.StatusType.Healthy) { Rpt_Status = SdRptTbl.StatusType.Degraded; }
                    Test_Status = SdRptTbl.StatusType.Degraded;

                    processPathRslt.Cells.Add(new StatusCell(SdRptTbl.StatusType.Degraded));
                    processPathRslt.Cells.Add(new TextCell("MsftOs_RBP_NetworkPorts_PortReadyNotOpen_LT"));

                    string nomatchText = LtString.Format("MsftOs_RBP_NetworkPorts_PortReadyNotOpen_FMT_LT",
                                                          ShortFileName, inPortInfo.Protocol.ToString(), PortNumToUse);
                    TestCellResults += nomatchText;
                    returnRows.Add(processPathRslt);
                }
            }
            catch (Exception myException)
            {
                // The error is reported and swallowed; the rows built so far are still returned,
                // and SummaryText keeps whatever text had been added.
                myException.ReportTo();
            }

            SummaryText = TestCellResults;
            return returnRows;
        }

        /// <summary>
        /// Scores the socket owner against the item: +1 when the file name differs and +10 when the
        /// folder differs, both compared case-insensitively, so 11 means both differ. Example:
        /// expected svc.exe in C:\Svc but found svc.exe in C:\Other gives 10 and an Error row. The
        /// two later checks replace the score: 99 when there is no File and no resolved path, and
        /// 900 when the item has no Location and so no resolved path, which is Healthy whatever the
        /// name or folder. TestPorts calls this only with a non-empty File, so 99 does not arise
        /// from there.
        /// </summary>
        internal Row MatchFilePath(RBP_NetworkPortItem InPortInfo, string sFileName, string sPath, string ResolvedPath, out string TestSummary)
        {
            Row rowInfo = new Row();

            int returncode = 0;
            if (!String.IsNullOrEmpty(InPortInfo.File) && sFileName.ToLower() != InPortInfo.File.ToLower()) returncode += 1;
            if (!String.IsNullOrEmpty(InPortInfo.File) && sPath.ToLower() != ResolvedPath.ToLower()) returncode += 10;
            if (String.IsNullOrEmpty(InPortInfo.File) && String.IsNullOrEmpty(ResolvedPath)) returncode = 99;
            if (String.IsNullOrEmpty(InPortInfo.Location) && String.IsNullOrEmpty(ResolvedPath)) returncode = 900;

            string returnString = "";

            // This is never changed, so the out value is always the empty string.
            string TestSummary_PathMatch = "";
            SdRptTbl.StatusType testLevel = SdRptTbl.StatusType.Healthy;

            switch (returncode)
            {
                case 0:
                    returnString = LtString.Format("MsftOs_RBP_NetworkPorts_ProcessPathFmt1_LT",
                                                    InPortInfo.File, ResolvedPath, InPortInfo.Port.ToString(),
                                                    InPortInfo.Protocol.ToString());
                    testLevel = SdRptTbl.StatusType.Healthy;
                    break;
                case 1:
                    returnString = LtString.Format("MsftOs_RBP_NetworkPorts_ProcessPathFmt2_LT",
                                                    sFileName, InPortInfo.File);
                    testLevel = SdRptTbl.StatusType.Error;
                    break;
                case 10:
                    returnString = LtString.Format("MsftOs_RBP_NetworkPorts_ProcessPathFmt3_LT",
                                                    InPortInfo.File, sPath, ResolvedPath);
                    testLevel = SdRptTbl.StatusType.Error;
                    break;
                case 11:
                    returnString = LtString.Format("MsftOs_RBP_NetworkPorts_ProcessPathFmt4_LT",
                                                    sFileName, sPath, InPortInfo.File, ResolvedPath);
                    testLevel = SdRptTbl.StatusType.Error;
                    break;
                case 900:
                    returnString = LtString.Format("MsftOs_RBP_NetworkPorts_ProcessPathFmt5_LT",
                                                    InPortInfo.File, InPortInfo.Port.ToString(), InPortInfo.Protocol.ToString());
                    testLevel = SdRptTbl.StatusType.Healthy;
                    break;
                case 99:
                    returnString = "MsftOs_RBP_NetworkPorts_ProcessPortNoInfo_LT";
                    testLevel = SdRptTbl.StatusType.Healthy;
                    break;
            }

            // Rpt_Status is raised from Healthy, or from Degraded to Error, so the worst level
            // found is the one kept. Test_Status always takes the latest level.
            if (Rpt_Status == SdRptTbl.StatusType.Healthy ||
                (Rpt_Status == SdRptTbl.StatusType.Degraded && testLevel == SdRptTbl.StatusType.Error)) { Rpt_Status = testLevel; }
            Test_Status = testLevel;

            // The status cell goes first because TestPorts reads Cells[0] to choose the OK or BAD
            // summary.
            rowInfo.Cells.Add(new StatusCell(testLevel));
            rowInfo.Cells.Add(new TextCell(returnString));
            TestSummary = TestSummary_PathMatch;
            return rowInfo;
        }

        /// <summary>
        /// Selects sockets on the chosen port and protocol together with their process, image file
        /// and folder. Because the joins are inner joins, a socket whose process, file or folder
        /// row is missing from the scan data is not returned. If no socket remains, TestPorts
        /// reports the port as not open.
        /// </summary>
        internal Sql GenerateSQLObject(RBP_NetworkPortItem inPortInfo, int newPortNum)
        {
            Sql newSQL = new Sql(Db, NetworkRowTbl.ToString());
            SqlWhere whereStmt = new SqlWhere();
            if (newPortNum < 0)
            {
                whereStmt.And(NetworkRowTbl.LocalPort_LTH, SqlWhere.Operator.Equals, inPortInfo.Port);
            }
            else
            {
                whereStmt.And(NetworkRowTbl.LocalPort_LTH, SqlWhere.Operator.Equals, newPortNum);
            }
            whereStmt.And(NetworkRowTbl.Protocol_LTH, SqlWhere.Operator.Equals, inPortInfo.Protocol.ToString());

            // For TCP, state 2 restricts results to listening sockets, while other protocols have
            // no state filter.
            if (inPortInfo.Protocol == RBP_NetworkPortItem.ProtocolType.TCP) // TCP only
            {
                whereStmt.And(NetworkRowTbl.StateI, SqlWhere.Operator.Equals, 2);
            }

            // The order of these fields fixes the column indexes kept in iLocalAddress, iFilename,
            // iPath and iProcessName.
            newSQL.AddFields(NetworkRowTbl.Protocol_LTH, NetworkRowTbl.State_LTHD, NetworkRowTbl.LocalAddress_LTH, 
                              NetworkRowTbl.LocalPort_LTH, FsFiles.Filename_LTH, FsDirectories.Path_LTH, ProcessTbl.ProcessName_LTH);

            newSQL.Join(SqlInst.JoinType.Inner, ProcessTbl.ProcessID_LTH, NetworkRowTbl.ProcessId_LTH);
            newSQL.Join(SqlInst.JoinType.Inner, FsFiles.UID, ProcessTbl.FileIdFK);
            newSQL.Join(SqlInst.JoinType.Inner, FsDirectories.UID, FsFiles.ParentDirectory_LTH);

            newSQL.Where = whereStmt;
            return newSQL;
        }

        internal List<Header> AddReportHeader()
        {
            List<Header> newH = new List<Header>()
            {
                new Header("MsftOs_RBP_NetworkPorts_Status_LT"),
                new Header("MsftOs_RBP_NetworkPorts_Results_LT"),
            };

            return newH;
        }

        /// <summary>
        /// Looks up the services-table entry whose name and protocol match by LIKE and returns its
        /// port only when it differs from PortIn, otherwise -1. Example: an entry on port 80 with
        /// PortIn 8080 returns 80, while PortIn 80 returns -1. If the lookup or reading its port
        /// throws, the error is reported and -1 is returned, so the configured port is used.
        /// </summary>
        internal int CheckServiceTable(string nwServIn, string protoIn, int PortIn)
        {
            int sReturn = -1;
            try
            {
                SqlWhere servData = new SqlWhere();
                servData.And(NetworkServicesTbl.NWServiceName_LTH, SqlWhere.Operator.Like, nwServIn);
                servData.And(NetworkServicesTbl.NWServiceProtocol_LTH, SqlWhere.Operator.Like, protoIn);
                NetworkServicesInfo tempNWService = NetworkServicesInfo.Lookup(Db, servData);
                if (PortIn != tempNWService.PortNumber) sReturn = tempNWService.PortNumber;
            }
            catch (Exception detailsException)
            {
                detailsException.ReportTo();
                return sReturn;
            }
            return sReturn;
        }
    }
}
