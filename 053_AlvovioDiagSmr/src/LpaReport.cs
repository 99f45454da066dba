/*
 * Builds the load-point analysis report grid from data already stored in the database. CreateGrid
 * stores the Db, then runs checks in a fixed sequence: submitted files, bad files, autorun.inf per
 * drive, and the Winlogon Shell and userinit values. Each check adds TestResult entries to the
 * shared _TestResults, which finally fills and returns its grid. Every check reads _Db, so
 * CreateGrid must set it before any of them run. Missing or unreadable data becomes an Unknown
 * result instead of an exception, except where a lookup throws outside a try.
 */
namespace Alvovio.Diag.Smr
{
    using System;
    using System.Data;
    using System.IO;
    using System.Text;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Grid;
    using Alvovio.Diag.Framework.Win;
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Tables;

    public class LpaReport
    {
        /// <summary>
        /// Full registry key read for both Winlogon checks. The short form below is used only in
        /// message text.
        /// </summary>
        private const string WinLogon = "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
        private const string WinLogonSmall = "...\\Winlogon\\";
        private Db _Db;
        /// <summary>
        /// Collects results across all checks during one CreateGrid call. Calling CreateGrid twice
        /// on one instance keeps adding to the same collection.
        /// </summary>
        private TestResults _TestResults = new TestResults();

        public ShGrid CreateGrid(Db db)
        {
            _Db = db;
            CheckForSubmitFiles();
            CheckForBadFiles();
            CheckAutoRuns();
            CheckRegValue("Shell", "explorer.exe");
            CheckRegValue("userinit", GetUserInitPath());
            _TestResults.FillGridWithResults();
            return _TestResults.Grid;
        }

        /// <summary>
        /// Always adds one result. Zero submitted files gives Noted with no file table, and any
        /// other count gives Warning plus the list of scored files.
        /// </summary>
        private void CheckForSubmitFiles()
        {
            int cntSubmit = new SmrLpRep().GetSubmitted(_Db);
            TestResult testResult = new TestResult("ChkForSubmitFiles",
                    cntSubmit == 0 ? SdRptTbl.StatusType.Noted : SdRptTbl.StatusType.Warning,
                    LtString.Format("SubmitFiles_LT", cntSubmit));

            if (cntSubmit != 0)
            {
                AddFilesToSubmit(testResult);
            }
            _TestResults.Add(testResult);
        }

        /// <summary>
        /// Adds a result only when bad files exist. Inside this branch the status always resolves
        /// to Warning.
        /// </summary>
        private void CheckForBadFiles()
        {
            int cntBad = new SmrLpRep().GetBadRep(_Db);
            if (cntBad != 0)
            {
                TestResult testResult = new TestResult("ChkForBadFiles",
                    cntBad == 0 ? SdRptTbl.StatusType.Noted : SdRptTbl.StatusType.Warning,
                    LtString.Format("BadFilesList_LT", cntBad));
                AddFilesToBad(testResult);
                _TestResults.Add(testResult);
            }
        }

        /// <summary>
        /// Lists files with status Downgraded or Undetermined, highest score first. Each SmrLpFile
        /// row is joined to FsFiles and then FsDirectories to get its directory and file name.
        /// </summary>
        private void AddFilesToSubmit(TestResult testResult)
        {
            testResult.Tests = new TestsMultipleCol();
            testResult.Tests.Headers.Add(new Header("Score"));
            testResult.Tests.Headers.Add(new Header("File"));
            testResult.Tests.ShowHeaders = true;

            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(_Db);
            sql.AddFields(SmrLpFileTbl.Score_LTH, FsDirectories.Path_LTH, FsFiles.Filename_LTH);
            sql.Join(SqlInst.JoinType.InnerJoin, FsFiles.UID, SmrLpFileTbl.FileIdFK);
            sql.Join(SqlInst.JoinType.InnerJoin, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
            sql.AddOrderBy(SmrLpFileTbl.Score_LTH, SqlInst.OrderBy.Descending);
            sql.Where.Or(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SmrLpFileTbl.StatusType.Downgraded);
            sql.Where.Or(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SmrLpFileTbl.StatusType.Undetermined);

            // Columns come back in AddFields order: 0 is the score, 1 the directory path and 2 the
            // file name.
            DataTable fileTable = sql.ExecuteRows();

            foreach (DataRow fileRow in fileTable.Rows)
            {
                Row row = new Row();
                row.Cells.Add(new TextCell(fileRow.ItemArray[0].ToString()));
                row.Cells.Add(new TextCell(RegPath.Combine(fileRow.ItemArray[1].ToString(), fileRow.ItemArray[2].ToString())));
                testResult.Tests.Rows.Add(row);
            }
        }

        /// <summary>
        /// Same query and layout as AddFilesToSubmit, filtered to status Bad only.
        /// </summary>
        private void AddFilesToBad(TestResult testResult)
        {
            testResult.Tests = new TestsMultipleCol();
            testResult.Tests.Headers.Add(new Header("Score"));
            testResult.Tests.Headers.Add(new Header("File"));
            testResult.Tests.ShowHeaders = true;

            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(_Db);
            sql.AddFields(SmrLpFileTbl.Score_LTH, FsDirectories.Path_LTH, FsFiles.Filename_LTH);
            sql.Join(SqlInst.JoinType.InnerJoin, FsFiles.UID, SmrLpFileTbl.FileIdFK);
            sql.Join(SqlInst.JoinType.InnerJoin, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
            sql.AddOrderBy(SmrLpFileTbl.Score_LTH, SqlInst.OrderBy.Descending);
            sql.Where.Or(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equals, (int)SmrLpFileTbl.StatusType.Bad);

            DataTable fileTable = sql.ExecuteRows();

            foreach (DataRow fileRow in fileTable.Rows)
            {
                Row row = new Row();
                row.Cells.Add(new TextCell(fileRow.ItemArray[0].ToString()));
                row.Cells.Add(new TextCell(RegPath.Combine(fileRow.ItemArray[1].ToString(), fileRow.ItemArray[2].ToString())));
                testResult.Tests.Rows.Add(row);
            }
        }

        /// <summary>
        /// Reports autorun.inf presence per drive from the AutoRuns variable stored for the
        /// execution directory. A failed lookup, caught here, and a null result are both reported
        /// as one Unknown result.
        /// </summary>
        private void CheckAutoRuns()
        {
            AutoRuns autoRuns = null;
            string testName = "AutoRuns";
            try
            {
                autoRuns = DbVarClass<AutoRuns>.Lookup(_Db, App.Current.ExecutionDir);
            }
            catch (Exception) { }
            if (autoRuns == null)
            {
                _TestResults.Add(new TestResult(testName, SdRptTbl.StatusType.Unknown,
                    LtString.Format("RegValueNotCollected_LT", "autorun.inf")));
                return;
            }

            StringBuilder noAutorunInf = new StringBuilder();
            StringBuilder hasAutorunInf = new StringBuilder();
            // A drive whose status is Noted has no autorun.inf. Any other status counts as
            // present. With C: Noted and E: Warning, this adds a High result for "E:" and a Noted
            // result for "C:". An empty list adds nothing.
            foreach (AutoRun autoRun in autoRuns.AutoRunList)
            {
                if (autoRun.Status == SdRptTbl.StatusType.Noted)
                {
                    noAutorunInf.AppendDelimited(autoRun.Drive, ", ");
                }
                else
                {
                    hasAutorunInf.AppendDelimited(autoRun.Drive, ", ");
                }
            }
            if (hasAutorunInf.Length > 0)
            {
                _TestResults.Add(new TestResult(testName, SdRptTbl.StatusType.High,
                    LtString.Format("AutorunInfPresent_LT", hasAutorunInf.ToString())));
            }
            if (noAutorunInf.Length > 0)
            {
                _TestResults.Add(new TestResult(testName, SdRptTbl.StatusType.Noted,
                    LtString.Format("AutorunInfNotPresent_LT", noAutorunInf.ToString())));
            }
        }

        /// <summary>
        /// Compares one Winlogon value, read from the host registry view, with an expected string,
        /// ignoring case. There are three outcomes: collected with no error (Noted on a match,
        /// Warning otherwise), collected with an error code (Unknown), or not collected (Unknown).
        /// Every outcome gets a single-column detail showing the full key path.
        /// </summary>
        private void CheckRegValue(string regValueName, string expectedValue)
        {
            StRegValue regVal = StRegValue.LookupByPath(_Db, WinLogon, regValueName, SystemView.Host);
            TestResult testResult = null;
            string testName = "ChkRegValue" + regValueName;

            if (regVal.IsPresent())
            {
                if (regVal.Error == 0)
                {
                    string shortPath = RegPath.Combine(WinLogonSmall, regValueName);

                    string result = string.Empty;
                    SdRptTbl.StatusType status = SdRptTbl.StatusType.Noted;
                    if (!regVal.Value.Equals(expectedValue, StringComparison.OrdinalIgnoreCase))
                    {
                        result = LtString.Format("RegValueSetToExpected_LT", shortPath, regVal.Value, expectedValue);
                        status = SdRptTbl.StatusType.Warning;
                    }
                    else
                    {
                        result = LtString.Format("RegValueSetTo_LT", shortPath, regVal.Value);
                    }
                    testResult = new TestResult(testName, status, result.ToString());
                }
                else
                {
                    testResult = new TestResult(testName, SdRptTbl.StatusType.Unknown,
                        LtString.Format("RegValueCollectingError_LT", regVal.Error, WinLogonSmall));
                }
            }
            else
            {
                testResult = new TestResult(testName, SdRptTbl.StatusType.Unknown,
                    LtString.Format("RegValueNotCollected_LT", WinLogonSmall));
            }

            testResult.Tests = new TestsSingleCol(RegPath.Combine(WinLogon, regValueName));
            testResult.Tests.ShowGridLines = false;
            _TestResults.Add(testResult);
        }

        private string GetUserInitPath()
        {
            try
            {
                WinFolder winfolder = WinFolder.Lookup(_Db);
                return Path.Combine(winfolder.System, "userinit.exe,");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
