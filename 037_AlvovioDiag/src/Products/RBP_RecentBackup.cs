/*
 * Checks how recently each Microsoft Exchange mailbox database was backed up and records one
 * report test per database. It reads backup dates that a PowerShell command already stored in the
 * inventory table. Run registers the report titles and reads the Exchange version; when PowerShell
 * is installed and the version is known, it calls ChkLastBackup, which turns away Exchange 2003
 * and otherwise calls LastRecentBackups. That method gets entries from FillBackupArray, which runs
 * the query from BuildSQL and folds the key/value rows of each node into MSEBackupEntry values,
 * then judges every date with IsOlderThan. DaysSinceLastBackup and ScExchangeCmdName are read
 * during Run, so they need to be set before it is called.
 */
namespace Alvovio.Diag.Products
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using Alvovio.Diag.Database.ProdScan;
    using Alvovio.Diag.Framework.Grid;
    using Alvovio.Diag.Tables;

    using RptTest = Alvovio.Diag.Framework.RptTest;
    using SqlInst = Alvovio.Diag.Framework.SqlInst;

    /// <summary>RBP_RecentBackup class</summary>
    public class RBP_RecentBackup : Framework.Reporter
    {
        #region memberfields
        /// <summary> The summary name
        /// </summary>
        internal const string MSEReportSummary = "RBP_RecentBackup_ReportName_LT";
        /// <summary>
        /// Report identifier attached to every test added by Run, ChkLastBackup and
        /// LastRecentBackups.
        /// </summary>
        private string RptGuid = "RBP_RecentBackup";
        /// <summary>
        /// Resource key for the single-column test that ChkLastBackup adds when the check throws.
        /// </summary>
        private string RptInternalError = "RBP_RecentBackup_InternalError_LT";
        /// <summary>
        /// Resource key for the test that ChkLastBackup adds when the Exchange version is 2003 or
        /// Unknown.
        /// </summary>
        private string RptNotSupported = "RBP_RecentBackup_NotSupported_LT";
        #endregion

        #region Properties
        /// <summary> Add Name to Source</summary>
        protected override bool AddNameToSource
        {
            get
            {
                /// <summary>Add name to source</summary>
                return true;
                /// <summary>End Add name to source</summary>
            }
        }

        /// <summary> Short Name</summary>
        public override string ShortName
        {
            // ShortName also names the object that RptKbList attaches its knowledge-base link to.
            get
            {
                /// <summary>Short name</summary>
                return "MsftExchange";
                /// <summary>End Short name</summary>
            }
        }

        /// <summary> Category</summary>
        public override CategoryType Category
        {
            get
            {
                /// <summary>Category</summary>
                return CategoryType.Mail;
                /// <summary>End Category</summary>
            }
        }

        /// <summary> Overview</summary>
        public override string Overview
        {
            get
            {
                /// <summary>Overview</summary>
                return "RBP_RecentBackup_OV_LT";
                /// <summary>End Overview</summary>
            }
        }

        /// <summary> Problem</summary>
        public override string Problem
        {
            get
            {
                /// <summary>Problem</summary>
                return string.Empty;
                /// <summary>End Problem</summary>
            }
        }

        /// <summary> The PowerShell command name
        /// </summary>
        public string ScExchangeCmdName { get; set; }

        /// <summary> Get / sets amount of days since last backup
        /// </summary>
        public int DaysSinceLastBackup { get; set; }

        /// <summary> Gets the Title For Reporting
        /// </summary>
        public override string TitleForReporting
        {
            get
            {
                /// <summary>Title For Reporting</summary>
                return "Check that the Microsoft Exchange mailbox databases been backed up recently";
                /// <summary>End Title For Reporting</summary>
            }
        }

        /// <summary> Gets the report links title
        /// </summary>
        public override List<Framework.RptKb> RptKbList
        {
            get
            {
                /// <summary>KB List</summary>
                Framework.ObjectName objectName = new Framework.ObjectName(this, this.ShortName);
                List<Framework.RptKb> list = new List<Framework.RptKb>();
                // A new single-entry list is built on every read of the property, keyed on the
                // ShortName object.
                list.Add(new Framework.RptKb("RBP_RecentBackup_KBTitle_LT", objectName, 0, "RBP_RecentBackup_KBPurpose_LT", "TECH143475"));
                return list;
                /// <summary>End KB List</summary>
            }
        }
        #endregion

        #region Methods
        /// <summary>Run</summary>
        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            // The titles are added to the list that RptTitleList returns. Bad and Risk share the
            // FAIL text. DaysSinceLastBackup is formatted into the pass and fail texts at this
            // point, so it has to be assigned before Run is called.
            List<Framework.RptTitle> list = RptTitleList;
            Alvovio.Diag.Tables.SdRptTbl.StatusType toSetStatus;

            list.AddRange(new Framework.RptTitle[]
                {
                    new Framework.RptTitle(Alvovio.Diag.Tables.SdRptTbl.StatusType.Good, Framework.LtString.Format("RBP_RecentBackupFinal_PASS_LT", this.DaysSinceLastBackup)),
                    new Framework.RptTitle(Alvovio.Diag.Tables.SdRptTbl.StatusType.Bad, Framework.LtString.Format("RBP_RecentBackupFinal_FAIL_LT", this.DaysSinceLastBackup)),
                    new Framework.RptTitle(Alvovio.Diag.Tables.SdRptTbl.StatusType.Risk, Framework.LtString.Format("RBP_RecentBackupFinal_FAIL_LT", this.DaysSinceLastBackup)),                    
                    new Framework.RptTitle(Alvovio.Diag.Tables.SdRptTbl.StatusType.NotCompared, Framework.LtString.Format("MsftExchange_NoDataError_LT", MSEReportSummary)),
                    new Framework.RptTitle(Alvovio.Diag.Tables.SdRptTbl.StatusType.Title, "RBP_RecentBackup_Title_LT"),
                });

            /*
            Initialize result
            */
            toSetStatus = Alvovio.Diag.Tables.SdRptTbl.StatusType.Good;

            /*
            Get Exchange Version
            */
            MsftExchange.ExchangeVersionType ExchangeVersion  = MsftExchange.ExchangeVersionType.Unknown;
            // The version string is stored as product variable Version under PowerShellPlugin and
            // mapped by MsftExchange.GetExchangeType. Any exception while reading or mapping it
            // leaves Unknown, which sends Run to the not-compared branch below.
            try
            {
                ExchangeVersion = MsftExchange.GetExchangeType(Alvovio.Diag.Tables.SdProdVar.Get<string>(
                    base.Db, 
                    "Version", 
                    "PowerShellPlugin"));
            }
            catch
            {
                ExchangeVersion = MsftExchange.ExchangeVersionType.Unknown;
            }

            /*
            Check pre-requisites
            */
            if (SdProd.IsInstalled(this.Db, "MsftPowerShell")
                && ExchangeVersion != MsftExchange.ExchangeVersionType.Unknown)
            {
                /*
                Check Dates through PowerShell command
                */
                toSetStatus = ChkLastBackup(ExchangeVersion);

                /*
                Return result
                */
                if (toSetStatus != Tables.SdRptTbl.StatusType.NotCompared)
                {
                    // Good, Risk and NotSupported all count as a completed run. Only NotCompared,
                    // which ChkLastBackup returns after an exception, makes the command report
                    // Failed.
                    return Tables.SdCmdTbl.Status.Success;
                }
                else
                {
                    return Tables.SdCmdTbl.Status.Failed;
                }
            }
            else
            {
                // Missing PowerShell or an unknown version is recorded as a NotCompared test on
                // the reporter, yet the command itself still returns Success.
                base.Status = Alvovio.Diag.Tables.SdRptTbl.StatusType.NotCompared;
                this.AddTest(new Framework.RptTestSingleCol(this.RptGuid, Alvovio.Diag.Tables.SdRptTbl.StatusType.NotCompared, "MsftExchange_NoPowerShell_Plugin_LT"));
                return Tables.SdCmdTbl.Status.Success;
            }
            /// <summary>End Run</summary>
        }

        /// <summary>Check Box report the last recent backup</summary>
        internal Alvovio.Diag.Tables.SdRptTbl.StatusType ChkLastBackup(MsftExchange.ExchangeVersionType MSEVersion)
        {
            // Starts as Good and is replaced by the result of LastRecentBackups, by NotSupported,
            // or by NotCompared when an exception escapes.
            Alvovio.Diag.Tables.SdRptTbl.StatusType toSetStatus = Alvovio.Diag.Tables.SdRptTbl.StatusType.Good;

            try
            {
                // This reads as (MSEVersion == Exchange2003) == false, so every known version
                // other than 2003 is checked. Exchange 2003 and Unknown get the NotSupported test,
                // which is returned at once.
                if (MSEVersion == MsftExchange.ExchangeVersionType.Exchange2003 == false && MSEVersion != MsftExchange.ExchangeVersionType.Unknown)
                {
                    toSetStatus = LastRecentBackups(MSEVersion);
                }
                else
                {
                    toSetStatus = SdRptTbl.StatusType.NotSupported;
                    AddTest(new Framework.RptTestSingleCol(RptGuid, toSetStatus, RptNotSupported));
                    return toSetStatus;
                }
            }
            catch (Exception e)
            {
                // Any exception from LastRecentBackups ends up here. Only its stack trace is
                // logged, an internal-error test is added, and NotCompared is returned, which Run
                // turns into Failed.
                toSetStatus = SdRptTbl.StatusType.NotCompared;
                Log(new CmdLogEntry(new Framework.ObjectName(), SdCmdLogTbl.EntryType.Error, e.StackTrace));
                AddTest(new Framework.RptTestSingleCol(RptGuid, toSetStatus, RptInternalError));
            }
            
            return toSetStatus;
        }

        /// <summary>Report the last backups of each database</summary>
        internal Alvovio.Diag.Tables.SdRptTbl.StatusType LastRecentBackups(MsftExchange.ExchangeVersionType mseVersion)
        {
            // Overall result. It stays Good when there are no entries, and that includes the empty
            // list FillBackupArray returns after an exception.
            Alvovio.Diag.Tables.SdRptTbl.StatusType restultStatus = Alvovio.Diag.Tables.SdRptTbl.StatusType.Good;
            List<MSEBackupEntry> dateArray = this.FillBackupArray(mseVersion);
            foreach (MSEBackupEntry item in dateArray)
            {
                // Each database gets its own grid holding a single row, and that grid is attached
                // to its own test below.
                Framework.TestsMultipleCol testCol1Col = new Framework.TestsMultipleCol();
                testCol1Col.Headers = this.AddReportHeader(mseVersion);
                testCol1Col.ShowGridLines = true;
                testCol1Col.ShowHeaders = true;
                // A date left empty in the inventory arrives as default(DateTime), the earliest
                // DateTime. The age computed for it therefore runs to hundreds of thousands of
                // days and exceeds any threshold smaller than that.
                bool lastDif = IsOlderThan(DaysSinceLastBackup, item.LastDif);
                bool lastInc = IsOlderThan(DaysSinceLastBackup, item.LastInc);
                bool lastFull = IsOlderThan(DaysSinceLastBackup, item.LastFull);
                bool lastCopy = IsOlderThan(DaysSinceLastBackup, item.LastCopy);

                Alvovio.Diag.Tables.SdRptTbl.StatusType rqStatus = SdRptTbl.StatusType.Good;
                string rq = string.Empty;
                string resultString = string.Empty;
                Row riskRow = new Row();

                // On Exchange 2007 only full and incremental backups are judged; on any other
                // version, one stale date among the four makes the database Risk. Example with a
                // threshold of 7: a 2-day-old full backup, a 3-day-old incremental and a
                // 10-day-old copy give Good on 2007 but Risk elsewhere.
                if (mseVersion == MsftExchange.ExchangeVersionType.Exchange2007)
                {
                    rqStatus = lastFull || lastInc ? SdRptTbl.StatusType.Risk : SdRptTbl.StatusType.Good;
                    rq = lastFull || lastInc ? "RBP_RecentBackup_BAD_LT" : "RBP_RecentBackup_Good_LT";
                }
                else
                {
                    rqStatus = lastFull || lastInc || lastDif || lastCopy ? SdRptTbl.StatusType.Risk : SdRptTbl.StatusType.Good;
                    rq = lastFull || lastInc || lastDif || lastCopy ? "RBP_RecentBackup_BAD_LT" : "RBP_RecentBackup_Good_LT";
                }

                // Cell order must match AddReportHeader: status, server, database, full and
                // incremental, then differential and copy on every version except Exchange 2007.
                riskRow.Cells.Add(new StatusCell(rqStatus));
                riskRow.Cells.Add(new TextCell(item.ServerName));
                riskRow.Cells.Add(new TextCell(item.DatabaseName));
                riskRow.Cells.Add(new TextCell(item.LastFull.ToString()));
                riskRow.Cells.Add(new TextCell(item.LastInc.ToString()));

                if (mseVersion != MsftExchange.ExchangeVersionType.Exchange2007)
                {
                    riskRow.Cells.Add(new TextCell(item.LastDif.ToString()));
                    riskRow.Cells.Add(new TextCell(item.LastCopy.ToString()));
                }

                // The BAD or Good resource text is formatted with the server name, the database
                // name and the day threshold.
                resultString = Framework.LtString.Format(rq, item.ServerName, item.DatabaseName, DaysSinceLastBackup);
                testCol1Col.Rows.Add(riskRow);

                // Only Risk can occur here, so once any database is stale the overall result stays
                // Risk for the rest of the loop.
                if (rqStatus != SdRptTbl.StatusType.Good)
                {
                    restultStatus = rqStatus;
                }
                
                // One test is added per database, carrying its status, message and one-row grid.
                AddTest(new Framework.TestResult(RptGuid, rqStatus, resultString, testCol1Col));
            }

            return restultStatus;
        }

        /// <summary>Return the header for the report</summary>
        internal List<Framework.Grid.Header> AddReportHeader(MsftExchange.ExchangeVersionType MSEVersion)
        {
            List<Framework.Grid.Header> rtnList = new List<Framework.Grid.Header>();
            rtnList.Add(new Framework.Grid.Header("RBP_RecentBackup_Status_Header_LT"));
            rtnList.Add(new Framework.Grid.Header("RBP_RecentBackup_Server_Header_LT"));
            rtnList.Add(new Framework.Grid.Header("RBP_RecentBackup_Database_Header_LT"));
            rtnList.Add(new Framework.Grid.Header("RBP_RecentBackup_LastFull_Header_LT"));
            rtnList.Add(new Framework.Grid.Header("RBP_RecentBackup_LastInc_Header_LT"));

            // Exchange 2007 gets five columns, every other version seven; LastRecentBackups adds
            // its cells under the same condition.
            if (MSEVersion != MsftExchange.ExchangeVersionType.Exchange2007)
            {
                rtnList.Add(new Framework.Grid.Header("RBP_RecentBackup_LastDif_Header_LT"));
                rtnList.Add(new Framework.Grid.Header("RBP_RecentBackup_LastCopy_Header_LT"));
            }

            return rtnList;
        }

        /// <summary>Return is the date is older than given days</summary>
        internal bool IsOlderThan(int Days, DateTime BackupDateTime)
        {
            bool rtnValue = false;
            // Both times are converted to UTC before subtracting, and TimeSpan.Days truncates.
            // With Days = 3, a backup 3 days 2 hours old gives 3 >= 3 and counts as old, while one
            // 2 days 23 hours old gives 2 and does not. With Days = 0, even a backup less than a
            // full day in the future counts as old.
            TimeSpan tm = (DateTime.Now.ToUniversalTime() - BackupDateTime.ToUniversalTime());
            if (tm.Days >= Days)
            {
                rtnValue = true;
            }

            // Each call writes both UTC times to the detail log, which makes four entries per
            // database.
            Log(new CmdLogEntry(new Framework.ObjectName(this), Alvovio.Diag.Tables.SdCmdLogTbl.EntryType.Detail, "Now.UniversalTime: " + DateTime.Now.ToUniversalTime().ToString() + " | BackupDateTime.UniversalTime: " + BackupDateTime.ToUniversalTime().ToString()));

            return rtnValue;
        }

        /// <summary>Fill the backup array structure from the inventory</summary>
        internal List<MSEBackupEntry> FillBackupArray(MsftExchange.ExchangeVersionType MSEVersion)
        {
            // Rows arrive from BuildSQL as (node, key, value), ordered by node number, and the
            // consecutive rows of one node are accumulated into one MSEBackupEntry. Any exception,
            // such as a date that does not parse, throws away every entry collected so far.
            List<MSEBackupEntry> rtnList = new List<MSEBackupEntry>();
            try
            {
                // Build SQL results DataTable
                DataTable results = this.BuildSQL().ExecuteRows();
                int itemCounter = 0;
                int propCount = 0;
                // Expected property count per node: on Exchange 2007 it is Server, Name, full and
                // incremental; elsewhere differential and copy are added. For example, a non-2007
                // node that has all six keys emits its entry on its sixth row.
                int backupPropCount = (MSEVersion == MsftExchange.ExchangeVersionType.Exchange2007) ? 4 : 6;
                string clearServerName = string.Empty;
                string clearDatabaseName = string.Empty;
                DateTime lastFull = default(DateTime);
                DateTime lastDif = default(DateTime);
                DateTime lastInc = default(DateTime);
                DateTime lastCopy = default(DateTime);

                IFormatProvider FormatDate;
                // Dates are parsed using the current culture's date format. Stored text written in
                // another culture's format may be read with day and month swapped or may throw,
                // and a throw empties the whole list.
                FormatDate = new CultureInfo(CultureInfo.CurrentCulture.Name).DateTimeFormat;

                Log(new CmdLogEntry(new Framework.ObjectName(this), Alvovio.Diag.Tables.SdCmdLogTbl.EntryType.Detail, 
                    "CurrentCulture: " + CultureInfo.CurrentCulture.Name + " | DateTimFormat: " + FormatDate.ToString()));
                    
                // Fill methods properties

                foreach (DataRow results2Row in results.Rows)
                {
                    // Column 0 is the node number. When it differs from the tracked node, the
                    // server, name, counter and dates are all cleared before the row's own key is
                    // stored. For example, with rows for node 5 followed by node 6, the first
                    // node-6 row resets everything and then records its value.
                    int OrderID = Convert.ToInt32(results2Row[0]);
                    if (OrderID != itemCounter && itemCounter != 0)
                    {
                        itemCounter = OrderID;
                        propCount = 0;
                        clearServerName = string.Empty;
                        clearDatabaseName = string.Empty;
                        lastFull = default(DateTime);
                        lastDif = default(DateTime);
                        lastInc = default(DateTime);
                        lastCopy = default(DateTime);
                    }

                    // The first row seeds the node number being tracked; after that it
                    // advances when a new node starts or an entry is completed.
                    if (itemCounter == 0)
                    {
                        itemCounter = Convert.ToInt32(results2Row[0]);
                    }

                    // Column 1 is the key and column 2 its value. Each recognized key fills one
                    // slot and adds one to the count, so a key repeated within a node is counted
                    // twice.
                    if (results2Row[1].ToString() == "Server")
                    {
                        clearServerName = results2Row[2].ToString();
                        propCount++;
                    }

                    if (results2Row[1].ToString() == "Name")
                    {
                        clearDatabaseName = results2Row[2].ToString();
                        propCount++;
                    }

                    if (results2Row[1].ToString() == "LastFullBackup")
                    {
                        // An empty value keeps default(DateTime); any other text goes to
                        // DateTime.Parse, and a failure there clears the list in the catch below.
                        lastFull = (string.IsNullOrEmpty(results2Row[2].ToString())) ? default(DateTime) : DateTime.Parse(results2Row[2].ToString(), FormatDate);
                        propCount++;
                    }

                    if (results2Row[1].ToString() == "LastIncrementalBackup")
                    {
                        lastInc = (string.IsNullOrEmpty(results2Row[2].ToString())) ? default(DateTime) : DateTime.Parse(results2Row[2].ToString(), FormatDate);
                        propCount++;
                    }

                    if (results2Row[1].ToString() == "LastDifferentialBackup")
                    {
                        lastDif = (string.IsNullOrEmpty(results2Row[2].ToString())) ? default(DateTime) : DateTime.Parse(results2Row[2].ToString(), FormatDate);
                        propCount++;
                    }

                    if (results2Row[1].ToString() == "LastCopyBackup")
                    {
                        lastCopy = (string.IsNullOrEmpty(results2Row[2].ToString())) ? default(DateTime) : DateTime.Parse(results2Row[2].ToString(), FormatDate);
                        propCount++;
                    }

                    // An entry is emitted only once the server, the name and exactly the expected
                    // number of properties have been seen. A node missing any property never
                    // produces an entry; propCount restarts when the next node begins.
                    if (!string.IsNullOrEmpty(clearServerName) && !string.IsNullOrEmpty(clearDatabaseName) && propCount == backupPropCount)
                    {
                        // Only the count restarts here. Server, name and dates stay set until the
                        // node number changes.
                        itemCounter = OrderID;
                        propCount = 0;
                        rtnList.Add(new MSEBackupEntry(clearServerName, clearDatabaseName, lastFull, lastDif, lastInc, lastCopy));
                    }
                }
            }
            catch(Exception ex )
            {
                // No partial results are returned. The list is emptied, the message and stack
                // trace are logged, and the reporter's status is set to Error, so
                // LastRecentBackups sees no entries.
                rtnList.Clear();
                Log(new CmdLogEntry(new Framework.ObjectName(), Alvovio.Diag.Tables.SdCmdLogTbl.EntryType.Error, 
                    "Exception :" + ex.Message + "\n" + ex.StackTrace));
                base.Status = Alvovio.Diag.Tables.SdRptTbl.StatusType.Error;
            }

            return rtnList;
        }
        /// <summary>Build SQL query to pull date information</summary>
        internal Framework.Sql BuildSQL()
        {
            // The filter requires the command name to equal ScExchangeCmdName and the key to be
            // one of the six backup-related keys. The inner clause starts with And for the first
            // key, uses Or for the rest, and is then attached to the outer clause with And.
            Framework.SqlWhere sqlWhere = new Framework.SqlWhere();
            Framework.SqlWhere sqlWhereInner = new Framework.SqlWhere();

            sqlWhereInner.And(MSExchangeTbl.sKey_LTH, Framework.SqlWhere.Operator.Eql, "Server");
            sqlWhereInner.Or(MSExchangeTbl.sKey_LTH, Framework.SqlWhere.Operator.Eql, "Name");
            sqlWhereInner.Or(MSExchangeTbl.sKey_LTH, Framework.SqlWhere.Operator.Eql, "LastFullBackup");
            sqlWhereInner.Or(MSExchangeTbl.sKey_LTH, Framework.SqlWhere.Operator.Eql, "LastIncrementalBackup");
            sqlWhereInner.Or(MSExchangeTbl.sKey_LTH, Framework.SqlWhere.Operator.Eql, "LastDifferentialBackup");
            sqlWhereInner.Or(MSExchangeTbl.sKey_LTH, Framework.SqlWhere.Operator.Eql, "LastCopyBackup");
            sqlWhere.And(MSExchangeTbl.sCmdName_LTH, Framework.SqlWhere.Operator.Eql, this.ScExchangeCmdName);
            sqlWhere.And(sqlWhereInner);
            Framework.Sql sql = new Framework.Sql(this.Db, MSExchangeTbl.ToString());
            // FillBackupArray reads the fields by index, so the order node number, key, value must
            // stay as built here. The ascending node order is what keeps each node's rows together
            // for its reset logic.
            sql.AddFieldKeyword(MSExchangeTbl.iNodeNumber_LTH, Framework.SqlInst.Keyword.Distinct);
            sql.AddField(MSExchangeTbl.sKey_LTH);
            sql.AddField(MSExchangeTbl.sValue_LTH);
            sql.AddOrderBy(MSExchangeTbl.iNodeNumber_LTH, Framework.SqlInst.OrderBy.ASC);
            sql.Where = sqlWhere;
            return sql;
        }
        #endregion

        #region MSEBackupEntry structure
        /// <summary>Return all backup instances per server, database</summary>
        /// <remarks>
        /// ServerName is the name of the computer
        /// Database name - name of the database
        /// LastFull -Time of the last full backup
        /// LastDif - Time of the last differential backup
        /// LastInc - Time of the last incremental backup
        /// LastCopy - Time of the last copy backup
        /// </remarks>
        internal struct MSEBackupEntry
        {
            internal string ServerName;
            internal string DatabaseName;
            internal DateTime LastFull;
            internal DateTime LastDif;
            internal DateTime LastInc;
            internal DateTime LastCopy;

            /// <summary>
            /// Arguments come in the order server, database, full, differential, incremental, copy.
            /// This is not the full-then-incremental column order of the report, so callers must
            /// pass the dates positionally in this sequence.
            /// </summary>
            internal MSEBackupEntry(string _ServerName, string _DatabaseName, DateTime _LastFull, DateTime _LastDif, DateTime _LastInc, DateTime _LastCopy)
            {
                this.ServerName = _ServerName;
                this.DatabaseName = _DatabaseName;
                this.LastFull = _LastFull;
                this.LastDif = _LastDif;
                this.LastInc = _LastInc;
                this.LastCopy = _LastCopy;
            }
        }
        #endregion

        #region ProgressFields enum
        /// <summary>
        /// Four integer constants, 0 through 3, described as progress bar fields.
        /// </summary>
        internal static class ProgressFields
        {
            #region memberfields

            /// <summary> Progress bar field.</summary>
            internal const int Field0 = 0;

            /// <summary> Progress bar field.</summary>
            internal const int Field1 = 1;

            /// <summary> Progress bar field.</summary>
            internal const int Field2 = 2;

            /// <summary> Progress bar field.</summary>
            internal const int Field3 = 3;
            #endregion
        }
        #endregion
    }
}
