/*
 * Two Exchange checks read the key/value rows stored for one PowerShell command in the MSExchange
 * table and report one status row per item found. Each class's Run first requires the PowerShell
 * product and a recognised Exchange plugin version, and then calls its check method. The check
 * method runs BuildSQL and walks the rows node by node into small structs. It then turns each
 * struct into a grid row and an overall status. RBP_AdminToolVersion compares each server's
 * AdminDisplayVersion with the version of ESE.DLL in the local management tools folder, and
 * RBP_BackupInProgress flags databases whose BackupInProgress value is true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Products
{
    #region RBP_AdminToolVersion

    /// <summary>
    /// Reports, for each Exchange server in the stored command output, whether its version matches
    /// the locally installed management tools, as a grid with a status cell and a message cell per
    /// server.
    /// </summary>
    public class RBP_AdminToolVersion : Reporter
    {
        /// <summary>
        /// Report-name resource key, formatted into the UNAVAILABLE title in Run.
        /// </summary>
        internal const string    MSEReportSummary = "RBP_AdminToolVersion_ReportName_LT";
        /// <summary>
        /// Identifier attached to every test this reporter adds, both the internal-error entries
        /// and the final grid result.
        /// </summary>
        string              RptGuid         = @"RBP_AdminToolVersion";
        /// <summary>
        /// Resource key for the single-column entry added when the local version cannot be read or
        /// the check throws.
        /// </summary>
        string              RptInternalError= @"RBP_AdminToolVersion_InternalError_LT";

        /// <summary>
        /// Command name whose stored output rows BuildSQL reads; when no rows match it, the server
        /// list is empty and the check passes with an empty grid.
        /// </summary>
        public string   ScExchangeCmdName   { get; set; }

        #region ctor

        public RBP_AdminToolVersion()
        {
        }

        #endregion

        #region Properties

        protected override bool AddNameToSource { get { return true; } }

        public override string ShortName
        {
            get { return @"MsftExchange"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.CT_NONE; }
        }

        /// <summary>
        /// Gets the over view.
        /// </summary>
        /// <value>The over view.</value>
        public override string Overview
        {
            get { return @"RBP_AdminToolVersion_OV_LT"; }
        }

        /// <summary>
        /// Gets the problem.
        /// </summary>
        /// <value>The problem.</value>
        public override string Problem
        {
            get { return @""; }
        }

        /// <summary>
        /// Gets the title for reporting.
        /// </summary>
        /// <value>The title for reporting.</value>
        public override string TitleForReporting
        {
            get { return @"Verify that the Exchange Management Tools and Exchange server are the same version"; }
        }

        // the KB links for reporting

        public override List<RptKb> RptKbList
        {
            get
            {
                #region boilerplate
                ObjectName                      grouping = new ObjectName(this, ShortName);
                #endregion
                List<RptKb>                     tableOfKbs = new List<RptKb>();

                // A new list holding one KB entry is built on every read of this property, grouped
                // under this reporter's short name with ordinal 0.
                tableOfKbs.Add(new RptKb(@"RBP_AdminToolVersion_KBTitle_LT", grouping, 0, @"RBP_AdminToolVersion_KBPurpose_LT", @"TECH143563"));
                return tableOfKbs;
            }
        }
        #endregion

        #region Methods

        public override SdCmdTbl.Status Run()
        {
            List<RptTitle> myTitleList = RptTitleList;

            // Maps each possible final status to its title text; WARNING and FAILURE share the
            // FAIL text.
            myTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.PASS, @"RBP_AdminToolVersionFinal_PASS_LT"),
                new RptTitle(SdRptTbl.StatusType.WARNING, @"RBP_AdminToolVersionFinal_FAIL_LT"),
                new RptTitle(SdRptTbl.StatusType.FAILURE, @"RBP_AdminToolVersionFinal_FAIL_LT"),
                new RptTitle(SdRptTbl.StatusType.UNAVAILABLE, LtString.Format(@"MsftExchange_NoDataError_LT", MSEReportSummary)),
                new RptTitle(SdRptTbl.StatusType.UNKNOWN, @"RBP_AdminToolVersion_Title_LT")
            });
            SdRptTbl.StatusType myStatus = SdRptTbl.StatusType.PASS;
            MsftExchange.ExchangeVersionType exchType = MsftExchange.ExchangeVersionType.Unknown;
            // An exception while reading or classifying the stored plugin version is treated the
            // same as an unrecognised version.
            try
            {
                exchType = MsftExchange.GetExchangeType(SdProdVar.Get<string>(Db, @"Version", @"PowerShellPlugin"));
            }
            catch
            {
                exchType = MsftExchange.ExchangeVersionType.Unknown; 
            }
            // Missing PowerShell or an unrecognised plugin version ends the run before any query:
            // the reporter is marked UNAVAILABLE, yet Run still returns ROM, unlike the ERROR
            // returned when the check itself ends UNAVAILABLE.
            if (!SdProd.IsInstalled(Db, @"MsftPowerShell") ||
                exchType == MsftExchange.ExchangeVersionType.Unknown)
            {
                //No PowerShell
                Status = SdRptTbl.StatusType.UNAVAILABLE;
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.UNAVAILABLE, @"MsftExchange_NoPowerShell_Plugin_LT"));
                return SdCmdTbl.Status.ROM;
            }


            myStatus = TestAdminToolVersion();

            // Only UNAVAILABLE, which the check returns when the local version is missing or an
            // exception occurred, maps to ERROR; PASS and FAILURE both return ROM.
            if (myStatus != SdRptTbl.StatusType.UNAVAILABLE)
            {
                return SdCmdTbl.Status.ROM;
            }
            return SdCmdTbl.Status.ERROR;
        }

        /// <summary>
        /// Returns PASS when every server matches or none were found, FAILURE when any server
        /// differs, and UNAVAILABLE when the local version is missing or anything throws. A
        /// TestResult with the grid is added on every path; the UNAVAILABLE paths first add a
        /// separate internal-error entry and leave the grid empty.
        /// </summary>
        internal SdRptTbl.StatusType TestAdminToolVersion()
        {
            SdRptTbl.StatusType TheStatus = SdRptTbl.StatusType.PASS;

            TestsMultipleCol TheTest = new TestsMultipleCol();

            TheTest.Headers = AddReportHeader();
            TheTest.ShowGridLines = false;
            TheTest.ShowHeaders = false;

            List<Row> rows = new List<Row>();

            try
            {
                // The local version is read once and compared against every server.
                SdVersion LocalVersion = GetLocalAdminVersion();
                if (LocalVersion != null)
                {
                    List<MSEVersion> MSEVersions = GetMSEVersions();

                    foreach (MSEVersion Vers in MSEVersions)
                    {
                        SdRptTbl.StatusType LocalTheStatus = SdRptTbl.StatusType.PASS;

                        // Both sides are rebuilt from GetDotted(1), so the comparison sees only
                        // that form of each version, not the full SdVersion objects.
                        SdVersion NewLocal  = new SdVersion(SdVersion.Type.DOTTED, LocalVersion.GetDotted(1));
                        SdVersion MSEVersion= new SdVersion(SdVersion.Type.DOTTED, Vers.Version.GetDotted(1));

                        // Any non-zero CompareTo result, older or newer, fails this server.
                        if (NewLocal.CompareTo(MSEVersion) != 0)
                        {
                            LocalTheStatus = SdRptTbl.StatusType.FAILURE;
                        }

                        // Both messages receive the server name, the server version and the local
                        // version, in that order.
                        string Result = (LocalTheStatus != SdRptTbl.StatusType.PASS) ?
                            LtString.Format(@"RBP_AdminToolVersion_BAD_LT", Vers.ServerName, Vers.Version.GetDotted(1), LocalVersion.GetDotted(1)) :
                            LtString.Format(@"RBP_AdminToolVersion_GOOD_LT", Vers.ServerName, Vers.Version.GetDotted(1), LocalVersion.GetDotted(1));

                        Row ThisRow = new Row();
                        ThisRow.Cells.Add(new StatusCell(LocalTheStatus));
                        ThisRow.Cells.Add(new TextCell(Result));

                        // The overall status changes only on the first non-PASS row; later rows
                        // leave it as it is.
                        if (TheStatus == SdRptTbl.StatusType.PASS && LocalTheStatus != SdRptTbl.StatusType.PASS)
                        { TheStatus = LocalTheStatus; }

                        rows.Add(ThisRow);
                    }
                }
                else
                {
                    TheStatus = SdRptTbl.StatusType.UNAVAILABLE;
                    Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.ERROR, "Unable to lookup Local File Version"));
                    AddTest(new RptTestSingleCol(RptGuid, TheStatus, RptInternalError));
                    rows.Clear();
                }
            }
            catch (Exception e)
            {
                TheStatus = SdRptTbl.StatusType.UNAVAILABLE;
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.ERROR, e.StackTrace));
                AddTest(new RptTestSingleCol(RptGuid, TheStatus, RptInternalError));
                // Rows built before the exception are dropped, so the grid added below is empty
                // rather than partial.
                rows.Clear();
            }

            // Rows are collected in a local list and copied in one step, so the error paths can
            // discard them before they reach the grid.
            TheTest.Rows.AddRange(rows);
            rows.Clear();

            {
                // The label depends only on PASS versus anything else; the exact status travels in
                // the TestResult.
                string label = (TheStatus == SdRptTbl.StatusType.PASS) ?
                    @"RBP_AdminToolVersionFinal_PASS_LT" :
                    @"RBP_AdminToolVersionFinal_FAIL_LT";

                AddTest(new TestResult(this.RptGuid, TheStatus, label, TheTest));

                return TheStatus;
            }
        }

        /// <summary>
        /// Finds the management tools folder from the ApplicationBase value of the Exchange support
        /// snap-in registry key and returns the version of ESE.DLL in it. Returns null when the
        /// folder is not present or does not exist, when the file is absent, or when a lookup
        /// throws; the caller then reports UNAVAILABLE. Only the not-present case and exceptions
        /// are logged.
        /// </summary>
        internal SdVersion GetLocalAdminVersion()
        {
            SdVersion TheVersion = null;
            try
            {
                IDirectoryInfo DirInfo = Os.DirectoryInfo.LookupFromRegistryValue(Db, @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\PowerShell\1\PowerShellSnapIns\Microsoft.Exchange.Management.Powershell.Support", "ApplicationBase", SystemView.DEFAULT);
                if (FsObject.IsPresent(DirInfo))
                {
                    if (DirInfo.Exists)
                    {
                        IFileInfo FileInfo = Os.FileInfo.LookupByName(Db, DirInfo, "ESE.DLL", SystemView.DEFAULT);

                        if (FsObject.IsPresent(FileInfo))
                        {
                            TheVersion = new SdVersion(SdVersion.Type.DOTTED, FileInfo.Version.Version);
                        }
                    }
                }
                else
                {
                    Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.INFORMATION, "Directory not present."));
                }
            }
            catch (Exception e)
            {
                TheVersion = null;
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.ERROR,
                      "Exception in GetLocalAdminVersion " + e.Message + "\n" + e.StackTrace));
            }

            return TheVersion;
        }

        /// <summary>
        /// The two headers match the two cells each row gets, status then result text; the grid
        /// hides headers, but they are still set.
        /// </summary>
        internal List<Header> AddReportHeader()
        {
            List<Header> MyHeaders = new List<Header>();

            MyHeaders.Add(new Header(@"RBP_AdminToolVersion_Status_Header_LT"));
            MyHeaders.Add(new Header(@"RBP_AdminToolVersion_Result_Header_LT"));
            return MyHeaders;
        }

        /// <summary>
        /// One server's name and parsed AdminDisplayVersion; Version is never null here, because
        /// GetMSEVersions only parses non-empty version text.
        /// </summary>
        internal struct MSEVersion
        {
            internal string ServerName;
            internal SdVersion Version;

            internal MSEVersion(string _ServerName, SdVersion _Version)
            {
                ServerName  = _ServerName;
                Version     = _Version;
            }
        }
        /// <summary>
        /// Turns the query rows into one entry per server node, relying on each node's rows
        /// arriving together. The Identity value becomes the server name and the
        /// AdminDisplayVersion value becomes the version. Example: node 7 with rows Identity=EX01
        /// and AdminDisplayVersion='Version 15.1 (Build 2507.6)' yields (EX01, 15.1.2507.6).
        /// </summary>
        internal List<MSEVersion> GetMSEVersions()
        {
            List<MSEVersion> Version = new List<MSEVersion>();

            try
            {
                DataTable dataTable = BuildSQL().ExecuteRows();

                // Node number 0 doubles as 'no node seen yet', so a node numbered 0 never triggers
                // the reset, and its values carry into the next node.
                int LastServer  = 0;
                int EntryCount  = 0;

                string Server   = string.Empty;
                string Version1 = string.Empty;

                foreach(DataRow row in dataTable.Rows)
                {
                    // Convert.ToInt32 throws on a null or non-numeric node value, which sends the
                    // whole call to the catch below.
                    int NewServer = Convert.ToInt32(row[ProgressFields.Field0]);
                    // A change of node clears both values and the count, so the fields of one node
                    // are never paired with another's.
                    if (NewServer != LastServer && LastServer != 0) 
                    {
                        Server      = string.Empty;
                        Version1    = string.Empty;
                        LastServer  = NewServer;
                        EntryCount  = 0;
                    }

                    if (LastServer == 0)
                        LastServer = Convert.ToInt32(row[ProgressFields.Field0]);

                    // Key matching is exact and case-sensitive; the query only returns these two
                    // keys.
                    if (row[ProgressFields.Field1].ToString() == @"Identity")
                    {
                        Server = row[ProgressFields.Field2].ToString();
                        ++EntryCount;
                    }

                    if (row[ProgressFields.Field1].ToString() == @"AdminDisplayVersion")
                    {
                        Version1 = row[ProgressFields.Field2].ToString();
                        ++EntryCount;
                    }

                    // Exactly two counted rows are needed; for example, a node with two Identity
                    // rows before its version reaches a count of three and is never emitted.
                    if (!string.IsNullOrEmpty(Server) &&
                        !string.IsNullOrEmpty(Version1) && 
                        EntryCount == 2)
                    {
                        // The counter restarts when a pair is emitted or a new node begins, so
                        // an incomplete node does not carry its count into the next node.
                        LastServer = NewServer;
                        EntryCount = 0;
                        // Server and Version1 keep their values after emission; only the count is
                        // reset.
                        Version.Add(new MSEVersion(Server, MseVerToSdVersion(Version1)));
                    }
                }
            }
            catch (Exception e)
            {
                // One bad row discards every server gathered so far, and the exception is passed
                // on to the caller, which reports an internal error.
                Version.Clear();
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.ERROR, e.StackTrace));
                throw;
            }
            return Version;
        }

        /// <summary>
        /// Expects text of the form 'Version X (Build Y)'. Example: 'Version 15.1 (Build 2507.6)'
        /// becomes 'Version 15.1.Build 2507.6)', then 'Version 15.1.Build 2507.6', then '15.1.Build
        /// 2507.6' once the first eight characters are removed, and finally '15.1.2507.6' once the
        /// six characters starting at 'build' (matched in any case) are removed. Null or empty
        /// input returns null.
        /// </summary>
        internal SdVersion MseVerToSdVersion(string mseVer)
        {
            SdVersion TheVersion = null;
            if (!string.IsNullOrEmpty(mseVer))
            {
                string PatchedVersion = mseVer.Replace(@" (", @".");
                PatchedVersion = PatchedVersion.Replace(@")", "");
                // Remove throws when the text is shorter than eight characters, and the next line
                // throws when 'build' is absent, because IndexOf returns -1; either exception
                // reaches the catch in GetMSEVersions.
                string PatchedVersion1 = PatchedVersion.Remove(0, "Version ".Length);
                PatchedVersion = PatchedVersion1.Remove(PatchedVersion1.ToLower().IndexOf(@"build".ToLower()), @"Build ".Length);
                TheVersion = new SdVersion(SdVersion.Type.DOTTED, PatchedVersion);
            }
            return TheVersion;
        }

        /// <summary>
        /// Column positions in the query result, in the order BuildSQL adds its fields: node
        /// number, key, value.
        /// </summary>
        internal static class ProgressFields
        {
            internal const int Field0 = 0;
            internal const int Field1 = 1;
            internal const int Field2 = 2;
            internal const int Field3 = 3;
        }

        /// <summary>
        /// Selects distinct node number, key and value rows for ScExchangeCmdName whose key is
        /// Identity or AdminDisplayVersion. Ordering by node number descending keeps each node's
        /// rows adjacent, which the per-node parsing in GetMSEVersions depends on.
        /// </summary>
        internal Sql BuildSQL()
        {
            SqlWhere sqlMiddle = new SqlWhere();
            {
                SqlWhere sqlIf = new SqlWhere();
                    // The key alternatives form their own condition, added below as one nested
                    // term, so the command-name test applies to both.
                    sqlIf.And<string>(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.EQ, "Identity");
                    sqlIf.Or<string>     (MSExchangeTbl.sKey_LTH, SqlWhere.Operator.EQ, "AdminDisplayVersion");

                sqlMiddle.And<string>(MSExchangeTbl.sCmdName_LTH, SqlWhere.Operator.EQ, ScExchangeCmdName);
                sqlMiddle.And(sqlIf);
            }


            Sql sql = new Sql(Db, MSExchangeTbl.ToString());
            {
                sql.AddFieldKeyword (MSExchangeTbl.iNodeNumber_LTH, Sql.Keyword.DISTINCT);
                sql.AddField        (MSExchangeTbl.sKey_LTH);
                sql.AddField        (MSExchangeTbl.sValue_LTH);
                sql.AddOrderBy      (MSExchangeTbl.iNodeNumber_LTH, Sql.OrderBy.DESC);
                sql.Where           = sqlMiddle;
            }
            return sql;
        }
        #endregion
    }

    #endregion

    #region RBP_BackupInProgress

    /// <summary>
    /// Reports, for each mailbox database in the stored command output, whether a backup is in
    /// progress: WARNING rows for running backups and PASS rows otherwise.
    /// </summary>
    public class RBP_BackupInProgress : Reporter
    {
        /// <summary>
        /// Report-name resource key, formatted into the UNAVAILABLE title in Run.
        /// </summary>
        internal const string    MSEReportSummary = "RBP_BackupInProgress_ReportName_LT";
        /// <summary>
        /// Identifier attached to every test this reporter adds, including the internal-error entry
        /// and the final grid result.
        /// </summary>
        string              RptGuid         = @"RBP_BackupInProgress";
        /// <summary>
        /// Resource key for the single-column entry added when reading the rows throws.
        /// </summary>
        string              RptInternalError= @"RBP_BackupInProgress_InternalError_LT";

        /// <summary>
        /// Command name whose stored output rows BuildSQL reads; when no rows match it, the check
        /// passes with an empty grid.
        /// </summary>
        public string   ScExchangeCmdName   { get; set; }

        #region ctor

        public RBP_BackupInProgress()
        {
        }

        #endregion

        #region Properties

        protected override bool AddNameToSource { get { return true; } }

        public override string ShortName
        {
            get { return @"MsftExchange"; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.CT_NONE; }
        }

        /// <summary>
        /// Gets the over view.
        /// </summary>
        /// <value>The over view.</value>
        public override string Overview
        {
            get { return @"RBP_BackupInProgress_OV_LT"; }
        }

        /// <summary>
        /// Gets the problem.
        /// </summary>
        /// <value>The problem.</value>
        public override string Problem
        {
            get { return @""; }
        }

        /// <summary>
        /// Gets the title for reporting.
        /// </summary>
        /// <value>The title for reporting.</value>
        public override string TitleForReporting
        {
            get { return @"Check if any Microsoft Exchange mailbox databases are being backed up"; }
        }

        // the KB links for reporting

        public override List<RptKb> RptKbList
        {
            get
            {
                #region boilerplate
                ObjectName                      grouping = new ObjectName(this, ShortName);
                #endregion
                List<RptKb>                     tableOfKbs = new List<RptKb>();

                // A new list holding one KB entry is built on every read of this property, grouped
                // under this reporter's short name with ordinal 0.
                tableOfKbs.Add(new RptKb(@"RBP_BackupInProgress_KBTitle_LT", grouping, 0, @"RBP_BackupInProgress_KBPurpose_LT", @"TECH143472"));
                return tableOfKbs;
            }
        }
        #endregion

        #region Methods

        public override SdCmdTbl.Status Run()
        {
            List<RptTitle> myTitleList = RptTitleList;

            myTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.PASS, @"RBP_BackupInProgressFinal_PASS_LT"),
                new RptTitle(SdRptTbl.StatusType.WARNING, @"RBP_BackupInProgressFinal_FAIL_LT"),
                new RptTitle(SdRptTbl.StatusType.FAILURE, @"RBP_BackupInProgressFinal_FAIL_LT"),
                new RptTitle(SdRptTbl.StatusType.UNAVAILABLE, LtString.Format(@"MsftExchange_NoDataError_LT", MSEReportSummary)),
                new RptTitle(SdRptTbl.StatusType.UNKNOWN, @"RBP_BackupInProgress_Title_LT")
            });
            SdRptTbl.StatusType myStatus = SdRptTbl.StatusType.PASS;
            MsftExchange.ExchangeVersionType exchType = MsftExchange.ExchangeVersionType.Unknown;
            try
            {
                exchType = MsftExchange.GetExchangeType(SdProdVar.Get<string>(Db, @"Version", @"PowerShellPlugin"));
            }
            catch
            {
                exchType = MsftExchange.ExchangeVersionType.Unknown; 
            }
            // Same gate as the version check: when it fails, the reporter is marked UNAVAILABLE
            // and Run still returns ROM without running any query.
            if (!SdProd.IsInstalled(Db, @"MsftPowerShell") ||
                exchType == MsftExchange.ExchangeVersionType.Unknown)
            {
                //No PowerShell
                Status = SdRptTbl.StatusType.UNAVAILABLE;
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.UNAVAILABLE, @"MsftExchange_NoPowerShell_Plugin_LT"));
                return SdCmdTbl.Status.ROM;
            }


            myStatus = ChkProgressState();

            // Only UNAVAILABLE from ChkProgressState maps to ERROR; a WARNING about a running
            // backup still returns ROM.
            if (myStatus != SdRptTbl.StatusType.UNAVAILABLE)
            {
                return SdCmdTbl.Status.ROM;
            }
            return SdCmdTbl.Status.ERROR;
        }

        /// <summary>
        /// Adds one grid row per database and returns WARNING if any database is being backed up,
        /// PASS otherwise (including when none are found), or UNAVAILABLE if reading the rows
        /// throws. The final TestResult is added on every path; on the exception path an
        /// internal-error entry is added before it.
        /// </summary>
        internal SdRptTbl.StatusType ChkProgressState()
        {
            SdRptTbl.StatusType TheStatus = SdRptTbl.StatusType.PASS;

            TestsMultipleCol TheTest = new TestsMultipleCol();

            TheTest.ShowGridLines = false;
            TheTest.ShowHeaders = false;
            TheTest.Headers = AddReportHeader();

            try
            {
                // All rows are parsed before any grid row is built, so a parsing exception leaves
                // the grid empty.
                List<MSEProgressState> States = FillProgressArray();
                foreach (MSEProgressState State in States)
                {
                    string Result = (State.ProgressState) ?
                        LtString.Format(@"RBP_BackupInProgress_BAD_LT", State.DatabaseName, State.ServerName) :
                        LtString.Format(@"RBP_BackupInProgress_GOOD_LT", State.DatabaseName, State.ServerName);

                    // A running backup is reported as a WARNING, not a FAILURE.
                    SdRptTbl.StatusType LocalStatus = (State.ProgressState) ?
                        SdRptTbl.StatusType.WARNING :
                        SdRptTbl.StatusType.PASS;

                    Row ThisRow = new Row();
                    ThisRow.Cells.Add(new StatusCell(LocalStatus));
                    ThisRow.Cells.Add(new TextCell(Result));

                    TheTest.Rows.Add(ThisRow);

                    // Unlike the version check, any non-PASS row sets the overall status, and here
                    // such a row is always WARNING.
                    if (LocalStatus != SdRptTbl.StatusType.PASS)
                    { TheStatus = LocalStatus; }
                }
                
            }
            catch (Exception e)
            {
                TheStatus = SdRptTbl.StatusType.UNAVAILABLE;
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.ERROR, e.StackTrace));
                AddTest(new RptTestSingleCol(RptGuid, TheStatus, RptInternalError));
            }

            {
                string label = (TheStatus == SdRptTbl.StatusType.PASS) ?
                    @"RBP_BackupInProgressFinal_PASS_LT" :
                    @"RBP_BackupInProgressFinal_FAIL_LT";

                AddTest(new TestResult(this.RptGuid, TheStatus, label, TheTest));

                return TheStatus;
            }
        }

        internal List<Header> AddReportHeader()
        {
            List<Header> MyHeaders = new List<Header>();

            MyHeaders.Add(new Header(@"RBP_BackupInProgress_Status_Header_LT"));
            MyHeaders.Add(new Header(@"RBP_BackupInProgress_Result_Header_LT"));
            return MyHeaders;
        }

        /// <summary>
        /// One database's server, its name, and whether its BackupInProgress value read true.
        /// </summary>
        internal struct MSEProgressState
        {
            internal string ServerName;
            internal string DatabaseName;
            internal bool ProgressState;

            internal MSEProgressState(string _ServerName, string _DatabaseName, bool _ProgressState)
            {
                ServerName      = _ServerName;
                DatabaseName    = _DatabaseName;
                ProgressState   = _ProgressState;
            }
        }
        /// <summary>
        /// Uses the same per-node parsing as the version check, with three keys: Server, Name and
        /// BackupInProgress. An entry is emitted once all three are counted and Server and Name are
        /// non-empty. Example: node 3 with rows Name=DB01, Server=EX01 and BackupInProgress=True
        /// yields (EX01, DB01, true).
        /// </summary>
        internal List<MSEProgressState> FillProgressArray()
        {
            List<MSEProgressState> ProgressStates = new List<MSEProgressState>();

            try
            {
                DataTable dataTable = BuildSQL().ExecuteRows();

                int LastServer     = 0;
                int EntryCount  = 0;

                string Server   = string.Empty;
                string Name     = string.Empty;
                // Backup defaults to false and is reset to false at each new node.
                bool   Backup   = false;

                foreach(DataRow row in dataTable.Rows)
                {
                    int NewServer = Convert.ToInt32(row[ProgressFields.Field0]);
                    if (NewServer != LastServer && LastServer != 0) 
                    {
                        Server  = string.Empty;
                        Name    = string.Empty;
                        Backup  = false;
                        LastServer = NewServer;
                        EntryCount = 0;
                    }

                    if (LastServer == 0)
                        LastServer = Convert.ToInt32(row[ProgressFields.Field0]);

                    if (row[ProgressFields.Field1].ToString() == @"Server")
                    {
                        Server = row[ProgressFields.Field2].ToString();
                        EntryCount++;
                    }

                    if (row[ProgressFields.Field1].ToString() == @"Name")
                    {
                        Name = row[ProgressFields.Field2].ToString();
                        EntryCount++;
                    }

                    if (row[ProgressFields.Field1].ToString() == @"BackupInProgress")
                    {
                        // The value is compared to 'true' ignoring case; any other text, including
                        // empty, counts as no backup.
                        Backup = (row[ProgressFields.Field2].ToString().ToLower() == @"True".ToLower()) ? true : false;
                        EntryCount++;
                    }

                    // Backup itself is not tested here; with one row per key, a count of three
                    // means its row was read as well.
                    if (!string.IsNullOrEmpty(Server) &&
                        !string.IsNullOrEmpty(Name) && 
                        EntryCount == 3)
                    {
                        // Server, Name and Backup keep their values after emission; only the count
                        // restarts.
                        LastServer = NewServer;
                        EntryCount = 0;
                        ProgressStates.Add(new MSEProgressState(Server, Name, Backup));
                    }
                }
            }
            catch (Exception e)
            {
                // On any error the partial list is discarded, and the exception is passed on to
                // the caller, which reports an internal error.
                ProgressStates.Clear();
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.ERROR, e.StackTrace));
                throw;
            }
            return ProgressStates;
        }

        /// <summary>
        /// Column positions in the query result, in the order BuildSQL adds its fields: node
        /// number, key, value.
        /// </summary>
        internal static class ProgressFields
        {
            internal const int Field0 = 0;
            internal const int Field1 = 1;
            internal const int Field2 = 2;
            internal const int Field3 = 3;
        }

        /// <summary>
        /// Selects distinct node number, key and value rows for ScExchangeCmdName whose key is
        /// Server, BackupInProgress or Name. Ordering by node number descending keeps each node's
        /// rows adjacent, which FillProgressArray depends on.
        /// </summary>
        internal Sql BuildSQL()
        {
            SqlWhere sqlMiddle = new SqlWhere();
            {
                SqlWhere sqlIf = new SqlWhere();
                    // The three key alternatives form one nested condition, so the command-name
                    // test applies to each of them.
                    sqlIf.And<string>(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.EQ, "Server");
                    sqlIf.Or<string>(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.EQ, "BackupInProgress");
                    sqlIf.Or<string>(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.EQ, "Name");

                sqlMiddle.And<string>(MSExchangeTbl.sCmdName_LTH, SqlWhere.Operator.EQ, ScExchangeCmdName);
                sqlMiddle.And(sqlIf);
            }


            Sql sql = new Sql(Db, MSExchangeTbl.ToString());
            {
                sql.AddFieldKeyword (MSExchangeTbl.iNodeNumber_LTH, Sql.Keyword.DISTINCT);
                sql.AddField        (MSExchangeTbl.sKey_LTH);
                sql.AddField        (MSExchangeTbl.sValue_LTH);
                sql.AddOrderBy      (MSExchangeTbl.iNodeNumber_LTH, Sql.OrderBy.DESC);
                sql.Where           = sqlMiddle;
            }
            return sql;
        }
        #endregion
    }

    #endregion
}
