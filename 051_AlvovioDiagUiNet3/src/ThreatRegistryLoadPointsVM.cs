/*
 * Builds a pass/fail grid that compares collected registry values from the snapshot database with
 * their expected defaults. These cover the Winlogon shell and userinit values and the open
 * commands of executable file types. Each check becomes a TestResult holding a single-column
 * sub-grid of actual value, expected value and, for file-type keys, days since the key changed.
 * The copy command flattens the grid, nested sub-grids included, into text and writes it through
 * SdClipboard.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public partial class ThreatRegistryLoadPointsVM : UserControlViewModel<ThreatRegistryLoadPoints>
    {
        private const string WinLogon = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion\Winlogon";
        private const string WinLogonSmall = @"...\Winlogon\";
        private const string SoftClasses = @"HKEY_LOCAL_MACHINE\SOFTWARE\CLASSES\";

        public LtString CopyreporttoclipboardStr { get; set; }
        public ICommand CopyReportToClipBoardCmd { get; set; }
        [Localize]
        public ShGrid DisplayGrid { get; set; }
        /// <summary>
        /// Set by CreateGrid and read by CheckRegValue and GetUserInitPath; Init disposes this Db
        /// when CreateGrid returns, so it must not be used later.
        /// </summary>
        Db _Db;
        StringBuilder clipBoardData = new StringBuilder();
        /// <summary>
        /// Gains one TestResult per CheckRegValue call; calling CreateGrid again would add
        /// duplicate rows.
        /// </summary>
        TestResults RegistryLPTests = new TestResults();

        public ThreatRegistryLoadPointsVM(ThreatRegistryLoadPoints control) : base(control)
        {
            Init();
        }

        void Init()
        {
            // Without App.Current no grid is built and DisplayGrid stays null, which
            // CopyGridToClipboard accepts.
            if (App.Current != null)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    DisplayGrid = CreateGrid(db);
                }
                DisplayGrid.Margin = new Framework.Grid.Thickness(5);
            }
            CopyreporttoclipboardStr = "Copyreporttoclipboard_LT";
            CopyReportToClipBoardCmd = new RelayCommand(o => CopyReportToClipboard());
            // Any exception from UpdateIsoText is swallowed so construction still finishes.
            try
            {
                UpdateIsoText();
            }
            catch
            {
            }
            // DisplayGrid is an auto-property with no notification, so the change is raised here.
            OnPropertyChanged("DisplayGrid");
        }
        /// <summary>
        /// Rows follow the order of these calls. The last six checks also report how recently their
        /// key was modified.
        /// </summary>
        public ShGrid CreateGrid(Db db)
        {
            this._Db = db;
            
            CheckRegValue(WinLogon, @"Shell", @"explorer.exe");
            CheckRegValue(WinLogon, @"userinit", GetUserInitPath());
            CheckRegValue(@"HKEY_CLASSES_ROOT\.exe", @"(Default)", @"exefile", true);
            CheckRegValue(SoftClasses + @"batfile\shell\open\command", @"(Default)", @"""%1"" %*", true);
            CheckRegValue(SoftClasses + @"comfile\shell\open\command", @"(Default)", @"""%1"" %*", true);
            CheckRegValue(SoftClasses + @"exefile\shell\open\command", @"(Default)", @"""%1"" %*", true);
            CheckRegValue(SoftClasses + @"regfile\shell\open\command", @"(Default)", @"regedit.exe ""%1""", true);
            CheckRegValue(SoftClasses + @"scrfile\shell\open\command", @"(Default)", @"""%1"" /S", true);

            RegistryLPTests.FillGridWithResults();
            return RegistryLPTests.Grid;
        }
        /// <summary>
        /// The test name is "ChkRegValue" plus the value name, or the hive name when the value name
        /// is empty. A value read without error yields Pass or Fail from a case-insensitive
        /// compare, so "Explorer.exe" passes against "explorer.exe". A read error or an uncollected
        /// value yields Warning. The expected value is always added as an Unknown line.
        /// </summary>
        void CheckRegValue(string fullkeypath, string regValueName, string expectedValue, bool checkLastModified = false)
        {
            string actualTxt = string.Empty;
            StRegKey regkey = StRegKey.LookupByPath(_Db, fullkeypath);
            string testname = "ChkRegValue" + ((string.IsNullOrEmpty(regValueName)) ? regkey.HiveName : regValueName);
            StRegValue regvalrow = StRegValue.LookupByPath(_Db, fullkeypath, regValueName);
            string fullpath = RegPath.Combine(fullkeypath, regValueName);
            TestsSingleCol results = new TestsSingleCol(true);
            results.ShowGridLines = false;
            results.ShowHeaders = false;
            TestResult subresults = new TestResult(testname);
            subresults.Result = fullpath;

            if (StRegValue.IsPresent(regvalrow))
            {
                if (regvalrow.Error == WinError.Success) // No Errors
                {
                    SdRptTbl.StatusType status = SdRptTbl.StatusType.Pass;
                    actualTxt = LtString.Format("RegActualValue_LT", regvalrow.Value);
                    if (!regvalrow.Value.Equals(expectedValue, StringComparison.OrdinalIgnoreCase))
                    {
                        status = SdRptTbl.StatusType.Fail;
                    }
                    results.AddTest(status, actualTxt);
                }
                else // Error reading value
                {
                    results.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RegValueCollectingError_LT",
                        regvalrow.Error, fullpath));
                }
            }
            else
            {
                results.AddTest(SdRptTbl.StatusType.Warning, LtString.Format("RegValueNotCollected_LT", fullpath));
            }

            results.AddTest(SdRptTbl.StatusType.Unknown, LtString.Format("RegExpectedValue_LT", expectedValue));

            if (checkLastModified && StRegKey.IsPresent(regkey))
            {
                SdRptTbl.StatusType status = SdRptTbl.StatusType.Pass;
                // Whole days, truncated and made positive: a key changed 9.9 days ago gives 9 and
                // is flagged Change, while one changed 10.2 days ago gives 10 and passes.
                int numlastmod = (int)Math.Abs((DateTime.Now - regkey.LastModifiedTime).TotalDays);
                if (numlastmod < 10)
                {
                    status = SdRptTbl.StatusType.Change;
                }
                else
                {
                    status = SdRptTbl.StatusType.Pass;
                }
                results.AddTest(status, LtString.Format("RegValueLastModified_LT", numlastmod.ToString()));
            }
            subresults.Tests = results;
            RegistryLPTests.Add(subresults);
        }
        string GetUserInitPath()
        {
            try
            {
                WinFolder winfolder = WinFolder.Lookup(_Db);
                return Path.Combine(winfolder.System, "userinit.exe,");
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }
        /// <summary>
        /// The shared builder is cleared first so repeated copies do not pile up, and the DbLang
        /// stays open for the whole walk.
        /// </summary>
        void CopyReportToClipboard()
        {
            clipBoardData.Clear();
            using (Framework.DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                CopyGridToClipboard(dbLang, DisplayGrid, false, clipBoardData);
            }
            SdClipboard.SetData(DataFormats.Text, clipBoardData.ToString());
        }
        /// <summary>
        /// Headers are copied only when the grid shows them; the sub-grids made in CheckRegValue
        /// hide theirs.
        /// </summary>
        void CopyGridToClipboard(Framework.DbLang dbLang, ShGrid displayGrid, bool addtab, StringBuilder clipBoardData)
        {
            if (displayGrid != null)
            {
                if (displayGrid.ShowHeaders)
                {
                    ReportModel.CopyGridHeaderToClipBoard(dbLang, displayGrid, addtab, clipBoardData);
                }
                foreach (Row row in displayGrid.Rows)
                {
                    CopyGridRowToClipboard(dbLang, row, addtab, clipBoardData);
                }
            }
        }
        /// <summary>
        /// Each TextCell's translated text goes on its own line, and other cell types are skipped.
        /// A cell holding a sub-grid recurses with addTab true. The tab is added once per row,
        /// before its first line, and does not grow with depth.
        /// </summary>
        void CopyGridRowToClipboard(Framework.DbLang dbLang, Row row, bool addTab, StringBuilder clipboard)
        {
            if (addTab)
            {
                clipboard.Append("\t");
            }
            foreach (Cell ssCell in row.Cells)
            {
                if (ssCell is TextCell)
                {
                    clipboard.AppendLine((ssCell as TextCell).ShText.Text.Translate());
                    if ((ssCell as TextCell).ShGrid != null)
                    {
                        CopyGridToClipboard(dbLang, (ssCell as TextCell).ShGrid, true, clipboard);
                    }
                }
            } 
        }
    }
}
