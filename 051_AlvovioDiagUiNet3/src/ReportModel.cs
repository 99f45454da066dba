/*
 * Holds one diagnostic report for the UI: its status, text lines, knowledge-base articles, test
 * details and an optional automatic fix, all exposed as bindable properties that raise change
 * notifications. The body and the details are loaded lazily from the language database.
 * IsBodyRefreshed fills LineList and KbList and looks up the fix handler. IsDetailsRefreshed fills
 * DetailList or DetailGrid. Each is guarded by a dirty flag, so it loads only once. FixNow runs
 * the handler found while loading the body, logs its start and outcome, and shuts the app down for
 * a reboot on success. CopyToClipboard renders the whole report as text, loading the details first
 * if they are needed.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public partial class ReportModel : NotifyPropertyChanged, ICopyToClipBoard
    {
        public int Id { get; set; }
        /// <summary>
        /// Zero when KbList is null. ReadBody raises a change for this name itself, because
        /// replacing KbList raises nothing here.
        /// </summary>
        public int KbListCount { get { return KbList!=null ? KbList.Count : 0; } }

        [DependsOn("Status")]
        public LtString ClickWeb { get { if(Status != SdRptTbl.StatusType.StOk) return ClickWebSolution; else return  ClickWebInfo; } }
        public LtString ClickWebSolution { get; set; }
        public LtString ClickWebInfo { get; set; }

        public LtString FixCompletedStr { get; set; }
        public LtString FixNowStr { get; set; }
        /// <summary>
        /// False until ReadBody has found a handler, and afterwards it follows whatever the handler
        /// reports.
        /// </summary>
        public bool IsFixCompleted { get { return AutofixHandler != null && AutofixHandler.IsCompleted; } }
        [DependsOn("IsFixCompleted")]
        public bool IsFixNotCompleted { get { return !IsFixCompleted; } }
        private bool _IsUsingTestResults = false;

        /// <summary>
        /// True only when ReadBody found a handler and AppUi says this is the same session; FixNow
        /// checks it again before acting.
        /// </summary>
        public bool IsFixButtonVisible { get { return AutofixHandler != null && AppUi.Current.IsSameSession(); } }
        [DependsOn("IsFixButtonVisible")]
        public Visibility FixButtonVisibility { get { return IsFixButtonVisible ? Visibility.Visible : Visibility.Collapsed; } }
        /// <summary>
        /// Each read creates a new RelayCommand that wraps FixNow.
        /// </summary>
        public ICommand FixCmd { get { return new RelayCommand(FixNow); } }
        [DependsOn("IsFixCompleted")]
        [NonLocalize]
        public LtString FixButtonStr { get { return IsFixCompleted ? FixCompletedStr : FixNowStr; } }

        ProductModel _ParentProductModel;
        public ProductModel Parent { get { return _ParentProductModel; } }

        public ObservableCollection<RptKb> KbList { get; set; }
        public ObservableCollection<RptTest> DetailList { get { return _DetailList; } set { _DetailList = value; } }
        public ShGrid DetailGrid { get; set; }
        
        [Localize]
        public ObservableCollection<LineModel> LineList { get; set; }
        SdRptTbl.StatusType _Status;
        /// <summary>
        /// Set only through the private setter, from the constructor; the notification lets
        /// ClickWeb, which depends on it, refresh.
        /// </summary>
        public SdRptTbl.StatusType Status
        {
            get { return _Status; }
            private set
            {
                _Status = value;
                OnPropertyChanged("Status");
            }
        }
        
        [LocalizeFromCollected]
        public LtString Title { get; set; }
        internal ObjectName Source { get; set; }

        public LtString CopyReportStr { get; set; }
        public LtString CopyAllReportsForProductStr { get; set; }
        public LtString CopyAllReportsStr { get; set; }
        public LtString DetailsStr { get; set; }

        long _RptInfoRowId;
        ReportStatusLt _ReportStatusLt = new ReportStatusLt();

        /// <summary>
        /// Starts true so the first IsDetailsRefreshed call loads the details.
        /// </summary>
        bool _IsDetailListDirty = true;

        /// <summary>
        /// Starts true so the first IsBodyRefreshed call loads the body.
        /// </summary>
        bool _IsBodyDirty = true;

        /// <summary>
        /// Both are filled by ReadBody; AutofixId is assigned only when LookupFix returns a
        /// handler.
        /// </summary>
        IAutofixHandler AutofixHandler;
        string AutofixId;
        ObservableCollection<RptTest> _DetailList;

        /// <summary>
        /// Returns this same instance, giving bindings a property path to the model itself.
        /// </summary>
        public ReportModel ReportObject { get { return this; } }

        /// <summary>
        /// Acts only when a handler exists, the button is visible and the fix is not yet completed;
        /// in any other state a click does nothing.
        /// </summary>
        private void FixNow(object o)
        {
            if (AutofixHandler != null)
                if (IsFixButtonVisible)
                    if (!IsFixCompleted)
                    {
                        // The BeginAutoFix entry is written and its database session closed before
                        // the fix starts; the outcome is written later in a second session.
                        using (Db db = App.Current.Sdb.OpenDb())
                            new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.BeginAutoFix, AutofixId).Write(db);
                        {
                            CmdLogEntry entry;
                            var res = AutofixResult.AdminPrivRequired;
                            string safeMode = null;
                            try
                            {
                                // The handler is cast to IAutofixHandlerImmediate; a failed cast
                                // or any exception from Fix lands in the catch below.
                                var fixResult = ((IAutofixHandlerImmediate)AutofixHandler).Fix(out safeMode).Result;
                                // Canceled maps to Cancel, SafeMode to AdminPrivRequired and Error
                                // to Error; any other type maps to Success.
                                res = fixResult == Diag.Reporting.AutofixResult.Type.Canceled ? AutofixResult.Cancel : fixResult == Diag.Reporting.AutofixResult.Type.SafeMode ? AutofixResult.AdminPrivRequired : fixResult == Diag.Reporting.AutofixResult.Type.Error ? AutofixResult.Error : AutofixResult.Success;
                                switch (res)
                                {
                                    case AutofixResult.Cancel:
                                        entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.EndAutoFix, "Canceled - " + AutofixId); break;
                                    case AutofixResult.AdminPrivRequired:
                                        // safeMode is filled by the handler through out; a null
                                        // value is logged as an empty string.
                                        entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.AdminPrivRequired, safeMode ?? ""); break;
                                    // Covers both Error and Success, which are logged the same way
                                    // as EndAutoFix with the bare fix id.
                                    default:
                                        entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.EndAutoFix, AutofixId); break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The full exception text is logged, and the result is forced to
                                // AdminPrivRequired so the ping below reports a non-success.
                                entry = new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.AutofixException, ex.ToString());
                                res = AutofixResult.AdminPrivRequired;
                                ex.ReportToAlvovio("Error while performing fix:", "Autofix " + AutofixId);
                            }
                            // Raised on every path, including failures, so the button text and
                            // IsFixNotCompleted re-read the handler's state.
                            OnPropertyChanged("IsFixCompleted");
                            new PingAutofix(AutofixId, res, safeMode, null);
                            using (Db db = App.Current.Sdb.OpenDb())
                                entry.Write(db);
                            // Only Success triggers the reboot. The reboot is enabled before
                            // Shutdown so it takes effect on exit.
                            if (res == AutofixResult.Success)
                            {
                                AppUi.Current.EnableReboot(AppUi.RebootType.RebootCommandAfterFix, true);
                                AppUi.Current.Shutdown();
                            }

                        }
                    }
        }

        /// <summary>
        /// Creates empty collections and assigns resource keys to the text properties; the public
        /// constructor chains here first.
        /// </summary>
        private ReportModel()
        {
            Id = 0;
            LineList = new ObservableCollection<LineModel>();
            KbList = new ObservableCollection<RptKb>();
            DetailList = new ObservableCollection<RptTest>();

            ClickWebSolution = "RptClickForWeb_LT";
            ClickWebInfo = "RptClickForWebInfo_LT";

            FixNowStr = "FixNow_LT";
            FixCompletedStr = "FixCompleted_LT";

            CopyReportStr = "CopyReport_LT";
            CopyAllReportsForProductStr = "CopyAllReportsForProduct_LT";
            CopyAllReportsStr = "CopyAllReports_LT";
            DetailsStr = "Details_LT";
        }

        public ReportModel(ProductModel parentModel, SdRptTbl.StatusType status, long rptInfoRowId) : this()
        {
            _ParentProductModel = parentModel;
            Status = status;
            _RptInfoRowId = rptInfoRowId;
        }

        /// <summary>
        /// The flag is cleared before ReadBody runs, so if ReadBody throws, later calls still
        /// return false and do not retry.
        /// </summary>
        public bool IsBodyRefreshed()
        {
            if (_IsBodyDirty)
            {
                _IsBodyDirty = false;
                ReadBody();
                return true;
            }
            return false;
        }

        private void ReadBody()
        {
            using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                // The order of the AddLineList calls sets the display order: Status, then
                // Solution, then Overview.
                AddLineList(dbLang, "Status_LT", GetStatusStr(Status));
                var rptInfo = SdVarClass.Lookup<RptInfo>(dbLang, _RptInfoRowId, App.Current.ExecutionDir);
                _IsUsingTestResults = rptInfo.IsUsingTestResults;
                if (!string.IsNullOrEmpty(rptInfo.AutofixId))
                {
                    try
                    {
                        string fixID;
                        // Splits the stored id at '|' into the plugin key, which is returned, and
                        // the fix key, which comes back through out.
                        string pluginID = SdString.BisectAt(rptInfo.AutofixId, '|', out fixID);
                        IProductPlugin pp;
                        // An unknown plugin, or one that is not an IAutofixProductPlugin, leaves
                        // no handler. Exceptions are swallowed, so the report still loads without
                        // a fix button.
                        if (App.Current.ProductPlugins.TryGetValue(pluginID, out pp))
                        {
                            var ppf = (pp as IAutofixProductPlugin);
                            if (ppf != null)
                            {
                                AutofixHandler = ppf.LookupFix(fixID);
                                if (AutofixHandler != null)
                                    AutofixId = fixID;
                                // Raised even when LookupFix returned null, so the bindings
                                // re-read the current state either way.
                                OnPropertyChanged("IsFixButtonVisible");
                                OnPropertyChanged("IsFixCompleted");
                            }
                        }
                    }
                    catch { }
                }
                 // An empty solution or overview adds no line.
                 AddLineList(dbLang, "Solution_LT", rptInfo.Solution);
                 AddLineList(dbLang, "Overview_LT", rptInfo.Overview);
                // Each load replaces KbList with a copy of rptInfo.RptKbList rather than appending
                // to it, then translates every article to the current Iso.
                KbList = new ObservableCollection<RptKb>(rptInfo.RptKbList);
                OnPropertyChanged("KbListCount");
                foreach (RptKb rptKb in KbList)
                    rptKb.SetTranslation(App.Current.Iso, dbLang);
            }
        }

        private void AddLineList(DbLang dbLang, string col0, string col1)
        {
            // A null or empty text adds nothing, so missing sections produce no blank rows.
            if (!string.IsNullOrEmpty(col1))
            {
                LineModel lineModel = new LineModel(col0, col1);
                LineList.Add(lineModel);
            }
        }


        private string GetStatusStr(SdRptTbl.StatusType status)
        {
            // Any status not listed, including values added to the enum later, shows the Unknown
            // text.
            switch (status)
            {
                case SdRptTbl.StatusType.StError:
                    return _ReportStatusLt.Error.Text;
                case SdRptTbl.StatusType.StWarning:
                    return _ReportStatusLt.Warning.Text;
                case SdRptTbl.StatusType.StOk:
                    return _ReportStatusLt.Ok.Text;
                case SdRptTbl.StatusType.StNoData:
                    return _ReportStatusLt.NoData.Text;
                default:
                    return _ReportStatusLt.Unknown.Text;

            }
        }

        /// <summary>
        /// Works like IsBodyRefreshed: only the first call loads and returns true.
        /// </summary>
        public bool IsDetailsRefreshed()
        {
            if (_IsDetailListDirty)
            {
                _IsDetailListDirty = false;
                ReadDetails();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reloads unconditionally, ignoring the dirty flag, so the details are translated again
        /// into the current Iso.
        /// </summary>
        public void UpdateDetailsForNewIso()
        {
            ReadDetails();
        }

        private void ReadDetails()
        {
            TestResults trs = null;
            // Cleared first so repeated loads do not duplicate rows. DetailGrid is not cleared, so
            // a grid from an earlier load stays if no result rows are found now.
            DetailList.Clear();
            using(DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                var sdRowList = SdRow.LookupList(dbLang, Source) as System.Collections.Generic.List<SdRow>;
                foreach(var sdRow in sdRowList)
                {
                    object o = SdVarClass.Lookup(dbLang, sdRow.VarClassRowId, App.Current.ExecutionDir);
                    // Rows whose object is an RptTest are translated and listed. Every other row
                    // is looked up again as a TestResult and collected for the grid.
                    if (o is RptTest)
                    {
                        var test = o as RptTest;
                        test.Translate(dbLang, App.Current.Iso);
                        DetailList.Add(test);
                    }
                    else
                    {
                        if (trs == null)
                            trs = new TestResults();
                        var tr = SdVarClass.Lookup(dbLang, sdRow.VarClassRowId, App.Current.ExecutionDir) as TestResult;
                        trs.Add(tr);
                    }
                }
                // A grid is built and announced only when at least one row was not an RptTest.
                if (trs != null)
                {
                    trs.FillGridWithResults();
                    DetailGrid = trs.Grid;
                    OnPropertyChanged("DetailGrid");
                }
            }
        }

        #region Copy to clipboard
        /// <summary>
        /// Title and the parent product must be set. Each section is preceded by a blank line,
        /// which is written only when that section has content.
        /// </summary>
        public void CopyToClipboard(StringBuilder clipBoardData)
        {
            clipBoardData.AppendLine(LtString.Format("ReportModelTitle_LT", Title.Text).Translate());
            clipBoardData.AppendLine(LtString.Format("ReportModelProduct_LT", _ParentProductModel.Name).Translate());
            if (LineList.Count > 0) clipBoardData.AppendLine();
            foreach (LineModel line in LineList)
                line.CopyToClipboard(clipBoardData);

            if (KbList.Count > 0)
            {
                clipBoardData.AppendLine();
                clipBoardData.AppendLine("ReportModelSyvenorArticles_LT".Translate());
                foreach (RptKb kb in KbList)
                {
                    clipBoardData.AppendLine();
                    kb.CopyToClipboard(clipBoardData, false);
                }
            }
            // Loads the details if that has not happened yet, so the copy is complete even when
            // the Details expander was never opened.
            IsDetailsRefreshed();
            // The Details heading appears if there is either a test list or a grid. Each test is
            // preceded by a dashed rule, and one more rule closes the list.
            if ((DetailList.Count > 0) || (DetailGrid != null))
            {
                clipBoardData.AppendLine();
                clipBoardData.AppendLine("ReportModelDetails_LT".Translate());
            }
            if (DetailList.Count > 0)
            {
                foreach (RptTest rt in DetailList)
                {
                    clipBoardData.AppendLine("------------------------------------------------------------------------------------------------------------------");
                    rt.CopyToClipboard(clipBoardData);
                }
                clipBoardData.AppendLine("------------------------------------------------------------------------------------------------------------------");
            }
            // The grid comes last and at the top level gets no leading tab.
            using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
                CopyGridToClipboard(dbLang, DetailGrid, false, clipBoardData);
        }
        void CopyGridToClipboard(DbLang dbLang, ShGrid displayGrid, bool addtab, StringBuilder clipBoardData)
        {
            // A null grid copies nothing, and headers are written only when the grid shows them.
            if (displayGrid != null)
            {
                if (displayGrid.ShowHeaders)
                {
                    CopyGridHeaderToClipBoard(dbLang, displayGrid, addtab, clipBoardData);
                }
                foreach (Row row in displayGrid.Rows)
                {
                    CopyGridRowToClipboard(dbLang, row, addtab, clipBoardData);
                }
            }
        }
        internal static void CopyGridHeaderToClipBoard(DbLang dbLang, ShGrid displayGrid, bool addTab, StringBuilder clipboard)
        {
            // The header texts on one line, tab separated and indented like the rows below them.
            if (addTab)
                clipboard.Append("\t");
            // Each header is followed by a tab, so the line ends with a trailing tab.
            foreach (Header header in displayGrid.Headers)
            {
                clipboard.Append(dbLang.Text(header.Text, App.Current.Iso));
                clipboard.Append("\t");
            }
            clipboard.AppendLine();
        }
        /// <summary>
        /// A status cell writes its enum name plus a tab and stays on the same line. A text cell
        /// ends the line and then writes its nested grid, indented one tab, by recursion. For
        /// example, a row with status Ok and text x produces "Ok\tx" followed by a newline.
        /// </summary>
        void CopyGridRowToClipboard(DbLang dbLang, Row row, bool addTab, StringBuilder clipboard)
        {
            if (addTab)
                clipboard.Append("\t");
            foreach (Cell cell in row.Cells)
            {
                if (cell is StatusCell)
                {
                    clipboard.Append((cell as StatusCell).Status.ToString());
                    clipboard.Append("\t");
                }
                else if (cell is TextCell)
                {
                    clipboard.AppendLine(dbLang.Text((cell as TextCell).ShText.Text, App.Current.Iso));
                    if ((cell as TextCell).ShGrid != null)
                    {
                        CopyGridToClipboard(dbLang, (cell as TextCell).ShGrid, true, clipboard);
                    }
                }
            }
        }
        #endregion Copy to clipboard

        /// <summary>
        /// Retranslates the status texts and the body lines only; the articles and the details are
        /// translated when they are loaded.
        /// </summary>
        public void SetTranslation(string isoLang, DbLang dbLang)
        {
            _ReportStatusLt.SetTranslation(isoLang, dbLang);
            foreach (LineModel line in LineList)
                line.SetTranslation(isoLang, dbLang);
        }
    }
}
