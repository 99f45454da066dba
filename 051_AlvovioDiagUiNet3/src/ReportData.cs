/*
 * Presents one report row (SdRpt) to the UI as a bindable view model. Header properties read
 * directly from the report. The body is loaded lazily the first time IsOpen is set true: RptInfo
 * with its overview, solution, KB links, full report page and autofix data, plus the report's test
 * rows. A one-time opened ping is also sent then. After loading, a single ReportInfo change
 * notification serves the properties marked DependsOn it. Commands copy a translated text version
 * of the report, open KB links, run the autofix and navigate to the full report page;
 * ReloadAfterAutofix re-reads the report and forces the body to load again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net3
{
    public class ReportData : NotifyPropertyChanged, IOpenProductReportPing
    {
        #region Members

        /// <summary>
        /// Replaced by ReloadAfterAutofix with a fresh lookup; every header property reads through
        /// it.
        /// </summary>
        private SdRpt _report;

        private ReportDataAutofix _Autofix;
        /// <summary>
        /// Null until the body loads, and set back to null if loading throws; each body property
        /// checks it before use.
        /// </summary>
        private RptInfo _reportinfo;

        private string _FullReportPageName;

        private bool _IsOpen;

        private bool _IsVisible = true;

        /// <summary>
        /// Ensures the opened ping is sent at most once per instance.
        /// </summary>
        private bool ping_sent;
        /// <summary>
        /// Ensures the body is read at most once per load cycle; ReloadAfterAutofix clears it to
        /// force another read.
        /// </summary>
        private bool _body_loaded;

        private ICollection _Tests;

        #endregion Members

        public ReportData(SdRpt report, Dictionary<string, Dictionary<string, int>> sequence_table)
        {
            _report = report;
            Sequence = ReadSequenceFromDictionary(sequence_table);

        }

        /// <summary>
        /// Looks up the sequence by the product short name, then by the string form of the source,
        /// and returns 0 when either key is missing. For example, the table {P: {S: 5}} gives 5 for
        /// product P and source S, and 0 for any other pair.
        /// </summary>
        private int ReadSequenceFromDictionary(Dictionary<string, Dictionary<string, int>> sequence_table)
        {
            Dictionary<string, int> product_table;
            int sequence;
            if (sequence_table.TryGetValue(_report.ForProduct, out product_table) && product_table.TryGetValue(_report.Source.ToString(), out sequence))
                return sequence;
            return 0;
        }

        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                // Raises a change notification only when the value actually changes.
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    this.OnPropertyChanged("IsVisible");
                }
            }
        }

        public CategoryType Category
        {
            get
            {
                return _report.Category;
            }
        }

        /// <summary>
        /// The Status of this report, set by compilers usually
        /// </summary>
        [DependsOn("ReportInfo")]
        public SdRptTbl.StatusType Status
        {
            get
            {
                return _report.Status;
            }
        }

        /// <summary>
        /// The product associated with this report
        /// </summary>
        public string ShortName
        {
            get
            {
                return _report.ForProduct;
            }
        }

        /// <summary>
        /// The source
        /// </summary>
        public ObjectName Source
        {
            get
            {
                return _report.Source;
            }
        }

        public string TitleForReporting
        {
            get
            {
                return _report.TitleForReporting;
            }
        }

        /// <summary>
        /// A string description of the status
        /// </summary>
        [DependsOn("ReportInfo")]
        public string StatusText
        {
            get
            {
                return TranslateStatus(Status);
            }
        }

        /// <summary>
        /// Maps a status to a translation key. ScriptError is translated at once into the UI
        /// language, while the other keys are returned untranslated; unlisted values give the
        /// unknown key.
        /// </summary>
        internal static string TranslateStatus(SdRptTbl.StatusType status)
        {
            switch (status)
            {
                case SdRptTbl.StatusType.RequiresAttention:
                    return "RequiresAttention_LT";
                case SdRptTbl.StatusType.Warning:
                    return "Warning_LT";
                case SdRptTbl.StatusType.Ok:
                    return "Ok_LT";
                case (SdRptTbl.StatusType.ScriptError):
                    return Alvovio.Help.LtStringEx.Translate("Inconclusive_LT", Alvovio.Diag.SdFactory.Return<IUiProperties>().Iso);
                default:
                    return "Unknown_LT";
            }
        }

        [DependsOn("ReportInfo")]
        public string Title
        {
            get
            {
                return _report.Title;
            }
        }

        /// <summary>
        /// Uses the plugin's display name if a product plugin is registered under the report's
        /// product short name; otherwise falls back to the short name itself.
        /// </summary>
        private string ProductDisplayName
        {
            get
            {
                IProductPlugin product;
                if (App.Current.ProductPlugins.TryGetValue(_report.ForProduct, out product))
                {
                    return product.DisplayName;
                }
                else
                {
                    return _report.ForProduct;
                }
            }
        }

        [DependsOn("ReportInfo")]
        public string Overview
        {
            get
            {
                if (_reportinfo != null)
                    return _reportinfo.Overview;
                return null;
            }
        }

        /// <summary>
        /// Only display the "Overview" control if its not empty
        /// </summary>
        [DependsOn("Overview")]
        public bool IsOverviewVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Overview);
            }
        }

        [DependsOn("ReportInfo")]
        public string Solution
        {
            get
            {
                if (_reportinfo != null)
                    return _reportinfo.Solution;
                return null;
            }
        }

        /// <summary>
        /// Only display the "Solution" control if its not empty
        /// </summary>
        [DependsOn("Solution")]
        public bool IsSolutionVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Solution);
            }
        }

        #region Autofix

        [DependsOn("ReportInfo")]
        public bool IsFixEnabled
        {
            get
            {
                return _Autofix != null && _Autofix.IsFixEnabled;
            }
        }

        [DependsOn("ReportInfo")]
        public bool IsFixButtonVisible
        {
            get
            {
                return _Autofix != null && _Autofix.IsFixButtonVisible;
            }
        }

        /// <summary>
        /// Shows the fix-now key while the autofix is enabled and the completed key otherwise,
        /// including when there is no autofix data.
        /// </summary>
        [DependsOn("IsFixCompleted")]
        public string FixButtonText
        {
            get
            {
                return IsFixEnabled
                    ? "FixNow_LT"
                    : "FixCompleted_LT";
            }
        }

        #endregion Autofix

        /// <summary>
        /// Ok reports get the informational wording; every other status gets the plain web link
        /// wording.
        /// </summary>
        [DependsOn("Status")]
        public string SolutionButtonText
        {
            get
            {
                return Status == SdRptTbl.StatusType.Ok
                    ? "RptClickForWebInfo_LT"
                    : "RptClickForWeb_LT";
            }
        }

        /// <summary>
        /// True if the view full report button is to be visible.
        /// </summary>
        public bool IsViewFullReportButtonVisible
        {
            // Visible only when a full report page name was loaded and a page with exactly that
            // name exists among the application's pages.
            get
            {
                return !string.IsNullOrEmpty(_FullReportPageName) && AppUi3.Current.Pages.TrueForAny(page => page.Name == _FullReportPageName);
            }
        }

        /// <summary>
        /// Ordering value read from the sequence table at construction; 0 when no entry exists.
        /// </summary>
        public int Sequence { get; private set; }

        public bool IsOpen
        {
            get
            {
                return _IsOpen;
            }
            set
            {
                // The field is set before the body loads. Setting it false neither unloads the
                // body nor resends the ping.
                _IsOpen = value;

                if (value)
                {
                    LoadReportBody();
                    SendReportOpenedPing();
                }
            }
        }

        private void SendReportOpenedPing()
        {
            if (!ping_sent)
            {
                new ReportOpenedPing().Send(this);
                ping_sent = true;
            }
        }
        #region Loading Body Data
        /// <summary>
        /// The flag is set before the try, so a failed load is not retried on the next open; only
        /// ReloadAfterAutofix clears it. Any exception, including a null lookup result reaching
        /// FullReportPageName, leaves _reportinfo null and skips the notifications. The tests are
        /// still loaded afterwards.
        /// </summary>
        private void LoadReportBody()
        {
            if (!_body_loaded)
            {
                _body_loaded = true;

                try
                {
                    using (Db Db = App.Current.Sdb.OpenDb())
                    {
                        _reportinfo = SdVarClass.Lookup<RptInfo>(Db, _report.RptInfoRowId, App.Current.ExecutionDir);
                    }
                    _FullReportPageName = _reportinfo.FullReportPageName;

                    // Passes this instance to a new ReportDataAutofix and stores the object that
                    // Load returns.
                    _Autofix = new ReportDataAutofix(this).Load(_reportinfo);

                    OnPropertyChanged("ReportInfo");    // This is what does all the property updating
                    // These three are raised by name because none of them is marked DependsOn
                    // ReportInfo.
                    OnPropertyChanged("FixButtonText");
                    OnPropertyChanged("FixCmd");
                    OnPropertyChanged("IsViewFullReportButtonVisible");
                }
                catch
                {
                    _reportinfo = null;
                }


                LoadReportTests();
            }
        }

        #region Autofix

        /// <summary>
        /// Precondition: _Autofix must be set. The report is re-read from the user database by its
        /// source, then the body, autofix state and tests load again.
        /// </summary>
        internal void ReloadAfterAutofix()
        {
            _Autofix.AutofixHandler = null; // Tidy up the prior handler

            using (Db Db = UserSdb.Current.OpenDb())
            {
                _report = SdRpt.Lookup(Db, _report.Source);
            }
            _body_loaded = false; // So that LoadReportBody loads the rptinfo rows this time
            LoadReportBody();
        }
        #endregion Autofix

        /// <summary>
        /// Each row's stored object is sorted. TestResult instances are gathered into one
        /// TestResults set, shown as a single grid after the other objects; every other non-null
        /// object is listed as it is. A row that fails to load is skipped. If opening the database
        /// or listing the rows fails, Tests is left unchanged.
        /// </summary>
        private void LoadReportTests()
        {
            var tests = new List<object>();
            var results = new TestResults();

            try
            {
                using (Db Db = App.Current.Sdb.OpenDb())
                {
                    foreach(SdRow row in SdRow.LookupList(Db, _report.Source))
                    {
                        try
                        {
                            object o = SdVarClass.Lookup(Db, row.VarClassRowId, App.Current.ExecutionDir);
                            if (o != null)
                            {
                                var result = o as TestResult;
                                if (result != null)
                                {
                                    results.Add(result);
                                }
                                else
                                {
                                    tests.Add(o);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                 }
            }
            catch
            {
                return;
            }
            if (results.HasResults)
            {
                tests.Add(new ReportGrid.TestResultGrid(results));
            }
            // Going through the setter raises Tests, which HasTests depends on.
            Tests = tests;
        }

        public ICollection Tests
        {
            get
            {
                return _Tests;
            }
            set
            {
                _Tests = value;
                OnPropertyChanged("Tests");
            }
        }

        [DependsOn("Tests")]
        public bool HasTests
        {
            get
            {
                // False before the tests load, and also false when no row produced an object.
                return _Tests != null && _Tests.Count > 0;
            }
        }

        #endregion Loading Body Data

        /// <summary>
        /// A right-click always shows the menu, even when there is a single article.
        /// </summary>
        internal void OnSolutionButtonRightClick()
        {
            OpenKbList(false);
        }

        public ICommand SolutionCmd
        {
            get
            {
                return new RelayCommand(o => OpenKbList(true));
            }
        }

        [DependsOn("ReportInfo")]
        public bool IsSolutionButtonVisible
        {
            get
            {
                // Visible only when the loaded info has at least one KB article.
                return _reportinfo != null && _reportinfo.RptKbList != null && _reportinfo.RptKbList.Count > 0;
            }
        }

        /// <summary>
        /// Each article is first given the product, the category and a translation from the local
        /// language database. With auto_follow_if_single and exactly one article, that article
        /// opens directly. Otherwise a context menu with one item per article opens at once; for
        /// example, two articles with auto-follow on still give a menu.
        /// </summary>
        private void OpenKbList(bool auto_follow_if_single)
        {
            if (_reportinfo != null && _reportinfo.RptKbList != null)
            {
                // Try get local language results
                using (var local = App.Current.Sdb.OpenDbLang())
                {
                    foreach (var kb in _reportinfo.RptKbList)
                    {
                        kb.ProductShortName = _report.ShortName;
                        kb.Category = Category;
                        kb.SetTranslation(App.Current.Iso, local);
                    }
                }

                // Only one result
                if (auto_follow_if_single && _reportinfo.RptKbList.Count == 1)
                {
                    LinkKb(_reportinfo.RptKbList[0]);
                    return;
                }

                // Build context menu and popup
                if (_reportinfo.RptKbList.Count > 0)
                {
                    ContextMenu ContextMenu = new ContextMenu();

                    foreach (var kb in _reportinfo.RptKbList)
                    {
                        // Copied into a per-iteration local so each menu item's command opens its
                        // own article.
                        var thiskb = kb;

                        // Build
                        var menu_item = new MenuItem();
                        menu_item.Header = new LtTextBlock { Text = kb.Title };
                        menu_item.Command = new RelayCommand(o => LinkKb(thiskb));

                        // Add
                        ContextMenu.Items.Add(menu_item);
                    }

                    ContextMenu.IsOpen = true;
                }
            }
        }

        private void LinkKb(RptKb kb)
        {
            new RptKbClicked(kb).Display();
            return;
        }

        public ICommand CopyCmd
        {
            get
            {
                return new RelayCommand(CopyReport);
            }
        }

        /// <summary>
        /// The local database translates the field labels and the Sdb database translates the
        /// report's own strings; the finished text goes to the clipboard.
        /// </summary>
        private void CopyReport(object o)
        {
            using (var local = App.Current.OpenDbLang(TranslationContext.Local))
            using (var sdb = App.Current.OpenDbLang(TranslationContext.Sdb))
            {
                SdClipboard.SetText(GetReportText(local, sdb));
            }
        }

        /// <summary>
        /// Loads the body first, so copying works for a report that was never opened. Each line is
        /// a translated label, a tab and the translated value. Overview and solution appear only
        /// when non-empty, followed by the KB list and then, if there are tests, the details
        /// section.
        /// </summary>
        internal string GetReportText(DbLang local, DbLang sdb)
        {
            LoadReportBody();
            var sb = new StringBuilder();
            sb.AppendLine(LtStringEx.Translate("Title_LT", local) + ":\t" + LtStringEx.Translate(Title, sdb));
            sb.AppendLine(LtStringEx.Translate("Product_LT", local) + ":\t" + LtStringEx.Translate(ProductDisplayName, sdb));
            sb.AppendLine(LtStringEx.Translate("Status_LT", local) + ":\t" + LtStringEx.Translate(StatusText, sdb));
            if (IsOverviewVisible)
                sb.AppendLine(LtStringEx.Translate("Overview_LT", local) + ":\t" + LtStringEx.Translate(Overview, sdb));
            if (IsSolutionVisible)
                sb.AppendLine(LtStringEx.Translate("Solution_LT", local) + ":\t" + LtStringEx.Translate(Solution, sdb));

            sb.Append(GetReportKBListText(local, sdb));

            if (HasTests)
                sb.Append(GetDetailsText(local, sdb));
            return sb.ToString();
        }

        /// <summary>
        /// Empty unless there are KB articles; each article adds its title and its URL, indented by
        /// one and two tabs.
        /// </summary>
        private string GetReportKBListText(DbLang local, DbLang sdb)
        {
            if (IsSolutionButtonVisible)
            {
                var sb = new StringBuilder();
                sb.AppendLine(LtStringEx.Translate("ReportModelSyvenorArticles_LT", local));
                foreach (RptKb kb in _reportinfo.RptKbList)
                {
                    sb.AppendLine("\t" + LtStringEx.Translate(kb.Title, sdb));
                    sb.AppendLine("\t\t" + LtStringEx.Translate(kb.DestUrl, sdb));
                }
                return sb.ToString();
            }
            return "";
        }
        private string GetDetailsText(DbLang local, DbLang sdb)
        {
            var sb = new StringBuilder();
            sb.AppendLine();
            sb.AppendLine(LtStringEx.Translate("Details_LT", local) + ":");
            foreach (object o in Tests)
                sb.Append(GetTestText(o, 1, local, sdb));
            return sb.ToString();
        }
        /// <summary>
        /// Objects implementing ICopyableReportTest describe themselves. Any other object is
        /// written as its type name at the given tab depth; for example, indent 1 puts one tab
        /// before the name.
        /// </summary>
        private string GetTestText(object o, int indent, DbLang local, DbLang sdb)
        {
            var test = o as Alvovio.Diag.Tables.ICopyableReportTest;
            if (test == null)
                return new string('\t', indent) + o.GetType().Name + Environment.NewLine;
            return test.GetTestText(indent, local, sdb);
        }

        /// <summary>
        /// Runs the autofix for this report
        /// </summary>
        public ICommand FixCmd
        {
            get
            {
                // Does nothing when no autofix data was loaded.
                return new RelayCommand(o =>
                {
                    if (_Autofix != null)
                        _Autofix.FixNow(o);
                });
            }
        }

        /// <summary>
        /// Navigates to the full report page
        /// </summary>
        public ICommand ViewFullReportCmd
        {
            get
            {
                // Navigates by the stored page name, which IsViewFullReportButtonVisible checks
                // against the existing pages.
                return new RelayCommand(o => AppUi3.Current.Navigate(_FullReportPageName, null));
            }
        }
    }
}
