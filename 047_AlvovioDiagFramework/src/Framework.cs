/*
 * Supplies the base types that diagnostic scripts build reports from: a single-column test grid, a
 * statement that pulls reports from another file or assembly into a script, and reporter bases
 * that gather tests and write finished reports to the database. Reporter-derived classes record
 * tests in RptTestList and RptTestResults and fold each test's status into their own Status. In
 * Done they then log a skip reason, leave their output to an enclosing report, or write it through
 * Rpt. PsReporter subclasses instead build a PsReport in Run, run their SubReporters with
 * ParentReport set, and in Done attach the result to the parent or write it. ReporterWithPs pairs
 * one of each, and AutofixUtils gates fixes on a database switch and the reporter's status.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    #region Tests
    /// <summary>
    /// A grid of test rows whose column layout is fixed at construction by an OptionTypes value.
    /// Each AddTest overload checks that value and throws InvalidOperationException when called for
    /// a layout it does not fill, so row cells line up with the headers.
    /// </summary>
    public class TestsSingleCol : Tests
    {
        #region Enums

        /// <summary>
        /// Only four distinct values exist; every other member is an alias equal to one of them, so
        /// comparisons in this class treat, for example, Defect and Status_Text as the same layout.
        /// NoHeader equals Epander_Status_Text and therefore still gets Expander, Status and Tests
        /// headers.
        /// </summary>
        public enum OptionTypes
        {
            Text,
            Status_Text,
            Expander_Text,
            Epander_Status_Text,
            NullIfEmpty = Status_Text, // RptDiskUsage: a status grid, left out when empty as every Tests grid is
            // the EPMP reports' names: a status and text per test
            Defect = Status_Text, AddTestDescription = Status_Text,
            GenerateStatus = Status_Text, // EPConsole's service permissions: a status per test
            // the EPClient and endpoint reports' names: what each caller's AddTest calls take
            AddMergeRow = Epander_Status_Text,
            NoHeader = Epander_Status_Text,
            ShowWrappedAndExpandTips = Status_Text,
            MergeSameRow = Status_Text,
            AppendRows = Status_Text,
            ValidateFileVer = Text,
            // Syvenor's debug status report combines these two: a status and text per test
            Performance = Status_Text,
            Status = Status_Text
        } ;

        #endregion

        #region Member Variables

        /// <summary>
        /// Set by the constructor and not changed afterwards; every AddTest overload branches on
        /// it.
        /// </summary>
        private OptionTypes _OptionTypes;

        #endregion

        #region Member Functions

        /// <summary>
        /// Plain text layout with a single Tests header, filled through AddTest(string).
        /// </summary>
        public TestsSingleCol()
        {
            _OptionTypes = OptionTypes.Text;
            Headers.Add(new Grid.Header("Tests"));
        }

        /// <summary>
        /// A status column gives the Status_Text layout, otherwise Text; the flag is also passed to
        /// the base constructor, and only the Tests header is added here.
        /// </summary>
        public TestsSingleCol(bool hasStatusColumn)
            : base(hasStatusColumn)
        {
            _OptionTypes = hasStatusColumn ? OptionTypes.Status_Text : OptionTypes.Text;
            Headers.Add(new Grid.Header("Tests"));
        }

        /// <summary>
        /// Builds a Text grid holding one row per given string, in order; an empty array gives an
        /// empty grid.
        /// </summary>
        public TestsSingleCol(params string[] tests)
            : this(false)
        {
            foreach (var test in tests)
                AddTest(test);
        }

        /// <summary>
        /// Headers are added left to right as Expander, Status, Tests, matching the order in which
        /// AddTest adds cells. For example Epander_Status_Text gets all three, Expander_Text gets
        /// Expander and Tests, Status_Text gets Status and Tests, and Text gets only Tests.
        /// </summary>
        public TestsSingleCol(OptionTypes optionTypes)
        {
            _OptionTypes = optionTypes;
            ShowGridLines = false;
            if (_OptionTypes == OptionTypes.Epander_Status_Text || _OptionTypes == OptionTypes.Expander_Text)
                Headers.Add(new Grid.Header("Expander"));
            if (_OptionTypes == OptionTypes.Epander_Status_Text || _OptionTypes == OptionTypes.Status_Text)
            {
                HasStatusColumn = false;
                Headers.Add(new Grid.Header("Status"));
            }
            Headers.Add(new Grid.Header("Tests"));
        }

        /// <summary>
        /// Text layout only: adds a row with one text cell and leaves Status untouched.
        /// </summary>
        public void AddTest(string text)
        {
            if (_OptionTypes == OptionTypes.Text)
            {
                var row = new Grid.Row();
                row.Cells.Add(new Grid.TextCell(text));
                Rows.Add(row);
            }
            else
                throw new InvalidOperationException("TestsSingleCol was initialized to require " + _OptionTypes);
        }

        /// <summary>
        /// Serves Status_Text and Epander_Status_Text; in the latter an ExpanderCell with no nested
        /// grid fills the first column so the cells stay under their headers. A call with only
        /// status and text binds here rather than to the params overload, because C# prefers a
        /// method applicable in its normal form over one applicable only in expanded form.
        /// </summary>
        public void AddTest(SdRptTbl.StatusType status, string text, Grid.TextCell.WrapType wrapOption = Grid.TextCell.WrapType.WrapNormal)
        {
            if (_OptionTypes == OptionTypes.Status_Text || _OptionTypes == OptionTypes.Epander_Status_Text)
            {
                var row = new Grid.Row();
                if (_OptionTypes == OptionTypes.Epander_Status_Text)
                    row.Cells.Add(new Grid.ExpanderCell());
                row.Cells.Add(new Grid.StatusCell(status));
                Grid.TextCell textCell;
                row.Cells.Add(textCell = new Grid.TextCell(text));
                textCell.TextWrapping = wrapOption;
                Rows.Add(row);
                // Folds the row's status into the grid's overall Status through
                // SdRptTbl.UpdateStatus.
                Status = SdRptTbl.UpdateStatus(Status, status);
            }
            else
                throw new InvalidOperationException("TestsSingleCol was initialized to require " + _OptionTypes);
        }

        /// <summary>
        /// Raises the grid Status to at least the given value, then raises the first StatusCell of
        /// each row that is below it, keeping cells already at or above it. Comparisons use the
        /// enum's numeric order, so with one row below and one above the argument only the lower
        /// row changes. Text-only rows have no StatusCell and are passed over.
        /// </summary>
        public void SetMaxStatus(SdRptTbl.StatusType status)
        {
            if (Status < status)
                Status = status;
            foreach (Grid.Row row in Rows)
                foreach (Grid.Cell cell in row.Cells)
                    if (cell is Grid.StatusCell)
                    {
                        // Each break ends only the scan of the current row, so at most one
                        // StatusCell per row is read or changed.
                        if ((cell as Grid.StatusCell).Status >= status)
                            break;
                        (cell as Grid.StatusCell).Status = status;
                        break;
                    }
        }

        /// <summary>
        /// Expander_Text only; passes StatusType.None, which this layout neither shows nor merges
        /// into Status.
        /// </summary>
        public void AddTest(string text, params string[] expanderlist)
        {
            if (_OptionTypes == OptionTypes.Expander_Text)
                AddTest(SdRptTbl.StatusType.None, text, expanderlist);
            else
                throw new InvalidOperationException("TestsSingleCol was initialized to require " + _OptionTypes);
        }

        /// <summary>
        /// Adds a row whose text cell can carry a nested grid of detail lines. The status argument
        /// is placed and merged only in Epander_Status_Text; in Expander_Text it is ignored.
        /// </summary>
        public void AddTest(SdRptTbl.StatusType status, string text, params string[] expanderlist)
        {
            var expander = new Grid.ExpanderCell();

            if (_OptionTypes == OptionTypes.Epander_Status_Text || _OptionTypes == OptionTypes.Expander_Text)
            {
                var row = new Grid.Row();

                row.Cells.Add(expander);
                if (_OptionTypes == OptionTypes.Epander_Status_Text)
                    row.Cells.Add(new Grid.StatusCell(status));

                var testResult = new TestResult();
                testResult.Result = text;

                // With details, the expander is marked displayed and a nested Text-mode grid gets
                // one row per detail string: text "Drive C" with details "a" and "b" gives one row
                // whose text cell holds a two-row grid. With none, Tests stays unset and the
                // expander keeps its default state.
                if (expanderlist.Length > 0)
                {
                    expander.IsDisplayed = true;
                    var tests = new TestsSingleCol();
                    for (var i = 0; i < expanderlist.Length; i++)
                        tests.AddTest(expanderlist[i]);
                    testResult.Tests = tests;
                }

                // The text cell goes last, after the expander and the optional status cell,
                // matching the header order.
                row.Cells.Add(CreateTextCell(testResult));
                Rows.Add(row);

                if (_OptionTypes == OptionTypes.Epander_Status_Text)
                    Status = SdRptTbl.UpdateStatus(Status, status);
            }
            else
                throw new InvalidOperationException("TestsSingleCol was initialized to require " + _OptionTypes);
        }

        /// <summary>
        /// Copies the result text into a new cell and hangs the result's nested grid, which is null
        /// when there were no details, on ShGrid.
        /// </summary>
        private Grid.TextCell CreateTextCell(TestResult testResult)
        {
            var cell = new Grid.TextCell(testResult.Result);
            cell.ShGrid = testResult.Tests;
            return cell;
        }

        #endregion
    }
    #endregion

    #region StatementTypes
    /// <summary>
    /// A script statement that, while a script file is loaded, merges collectors and reporters from
    /// another resource into the loading script; run as a command it only returns TEST.
    /// </summary>
    public class AddReport : ScriptCmd, IStatement
    {
        #region Properties
        public string ResourceFile { get; set; }

        public string ResourceName { get; set; }

        public bool IsCreateResource { get; set; }
        #endregion

        #region Member Functions
        public AddReport() { }
        public AddReport(string resourceFile, string resourceName)
        {
            ResourceFile = resourceFile;
            ResourceName = resourceName;
        }

        public override SdCmdTbl.Status Run()
        {
            return SdCmdTbl.Status.TEST;
        }

        /// <summary>
        /// The resource path is relative to ScGlobal.ExecutionDir. With IsCreateResource the file
        /// is loaded as an assembly, the type named ResourceName is created from it and, if it
        /// implements IAddReports, asked to add its own reports; otherwise it is passed over.
        /// Without it the file is loaded as a script whose collectors go to script.Collectors and
        /// whose reporters go to RptTestSectionReporters, which RunAdditionalReports later runs as
        /// sections. Any exception leaves the script with whatever was added before it.
        /// </summary>
        public void AddToScriptFile(ScriptFileLoader scriptFileLoader, Script script, string scanGuid, string sourceFile)
        {
            var file = System.IO.Path.Combine(ScGlobal.ExecutionDir, ResourceFile);

            try
            {
                if (IsCreateResource)
                {
                    var objectHandle = Activator.CreateInstanceFrom(file, ResourceName);
                    var addReports = objectHandle.Unwrap() as IAddReports;
                    if (addReports != null)
                        addReports.Add(scriptFileLoader, script, scanGuid, sourceFile);
                }
                else
                {
                    var fileScript = scriptFileLoader.LoadScript<Script>(file, ResourceName, scanGuid, sourceFile);
                    if (fileScript != null)
                    {
                        foreach (var collector in fileScript.Collectors)
                            script.Collectors.Add(collector);
                        foreach (Reporter reporter in fileScript.Reporters)
                            script.RptTestSectionReporters.Add(reporter);
                    }
                }
            }
            catch (Exception)
            {
                // swallow the exception
            }
        }

        #endregion
    }
    #endregion

    #region Collector

    /// <summary>
    /// Base for collectors that target Windows; the constructor marks each derived collector for
    /// that platform through OS.
    /// </summary>
    public abstract class CollectorWin : Collector
    {
        #region Member Functions

        protected CollectorWin()
        {
            OS = Help.Globals.PlatformId.Windows;
        }

        #endregion
    }

    #endregion

    #region Reporter
    /// <summary>
    /// Base for reporters that gather tests, fold each test's status into their own Status and
    /// write the finished report through Rpt in Done. A reporter can also run as a section inside
    /// another report, in which case it is not written on its own.
    /// </summary>
    public abstract class Reporter : ReporterBase
    {
        #region Member Variables

        /// <summary>
        /// Tests added through AddTest(RptTest), including sections produced by
        /// RunAdditionalReports.
        /// </summary>
        internal List<RptTest> RptTestList = new List<RptTest>();
        /// <summary>
        /// Results added through AddTest(TestResult).
        /// </summary>
        internal TestResults RptTestResults = new TestResults();
        /// <summary>
        /// Candidate titles paired with a status; searched by TitleForStatus.
        /// </summary>
        private readonly List<RptTitle> _RptTitleList = new List<RptTitle>();
        /// <summary>
        /// Set by RunAsRptTestSection so that Done does not write this reporter separately.
        /// </summary>
        private bool _IsRptTextSection;

        #endregion

        #region Properties

        public abstract string Overview { get; }
        public abstract string Problem { get; }

        public virtual string FullReportPageName
        {
            get { return null; }
        }

        /// <summary>
        /// Returns placeholder text unless a derived reporter overrides it.
        /// </summary>
        public virtual string TitleForReporting
        {
            get { return "Has not been set."; }
        }

        public abstract List<RptKb> RptKbList { get; }

        /// <summary>
        /// The title depends on the current Status, so it can change as tests are added.
        /// </summary>
        public override string Title
        {
            get { return TitleForStatus; }
        }

        /// <summary>
        /// Returns the first title whose status equals Status exactly, else the last title
        /// registered for AnyStatus (None), else null. For example, with titles (None, "Ok") and (a
        /// warning status, "Check"), a reporter at that warning status gets "Check" and every other
        /// status gets "Ok".
        /// </summary>
        protected string TitleForStatus
        {
            get
            {
                string defaultTitle = null;
                foreach (var rptTitle in _RptTitleList)
                {
                    if (rptTitle.Status == Status)
                        return rptTitle.Title;
                    if (rptTitle.Status == SdRptTbl.StatusType.None)
                        defaultTitle = rptTitle.Title;
                }
                return defaultTitle;
            }
        }

        public List<RptTitle> RptTitleList
        {
            get { return _RptTitleList; }
        }

        /// <summary>The status of a title given for any status (TitleForStatus falls back to it).</summary>
        protected const SdRptTbl.StatusType AnyStatus = SdRptTbl.StatusType.None;
        #endregion

        #region Member Functions
        /// <summary>
        /// A SKIPPED command result becomes NA, and FILTER or DISABLE left on the reporter become
        /// COMPLETED, before the output is handled. A SKIP status logs the decorated source as the
        /// reason and writes nothing; otherwise the report is written unless this reporter ran as a
        /// section. base.Done runs last in every case.
        /// </summary>
        protected override void Done(SdCmdTbl.Status status)
        {
            // a multireport can not return a positive result status but individual reports can
            if (status == SdCmdTbl.Status.SKIPPED)
                Status = SdRptTbl.StatusType.NA;
            else if (Status == SdRptTbl.StatusType.FILTER || Status == SdRptTbl.StatusType.DISABLE)
                Status = SdRptTbl.StatusType.COMPLETED;

            if (Status == SdRptTbl.StatusType.SKIP)
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.REASON, DecoratedSource.ToString()));

            // don't write text sections, they will included in the final report
            else if (!_IsRptTextSection)
                new Rpt().Write(Db, this);
            base.Done(status);
        }

        /// <summary>
        /// Runs each reporter queued in the script root's RptTestSectionReporters, such as those
        /// AddReport queues, as a section of this report: its resulting status is merged into this
        /// reporter's and the section is added as a test.
        /// </summary>
        protected void RunAdditionalReports()
        {
            foreach (var reporter in GetScriptRoot().RptTestSectionReporters)
            {
                reporter.CheckForDuplicateCmd = false; // hacky for now...turn off duplicate check because we want to produce the same TA core on Svr/WS in same scan
                var report = reporter.RunAsRptTestSection();
                UpdateStatus(report.Status); //since we done update status of the 3rdpty report
                AddTest(report);
            }
        }

        /// <summary>
        /// The section flag is set before running, so that when this reporter's Done runs it does
        /// not write itself; the finished reporter is then wrapped in an RptTestSection.
        /// </summary>
        private RptTestSection RunAsRptTestSection()
        {
            _IsRptTextSection = true;
            OnExecute();
            return new RptTestSection(this);
        }

        /// <summary>
        /// Combines the current Status with newStatus through SdRptTbl.UpdateStatus; used by both
        /// AddTest overloads and for sections.
        /// </summary>
        private void UpdateStatus(SdRptTbl.StatusType newStatus)
        {
            Status = SdRptTbl.UpdateStatus(Status, newStatus);
        }

        /// <summary>
        /// Only turns FILTER into COMPLETED; Show calls it when the stored display state is
        /// "Display".
        /// </summary>
        private void UpdateStatus()
        {
            if (Status == SdRptTbl.StatusType.FILTER)
                Status = SdRptTbl.StatusType.COMPLETED;
        }

        public void AddTest(RptTest rptTest)
        {
            RptTestList.Add(rptTest);
            UpdateStatus(rptTest.Status);
        }

        /// <summary>
        /// Same as the RptTest overload but stores the result in RptTestResults.
        /// </summary>
        public void AddTest(TestResult testResults)
        {
            RptTestResults.Add(testResults);
            UpdateStatus(testResults.Status);
        }

        /// <summary>
        /// Each KB entry is tied to this reporter and its ShortName, the same ShortName that
        /// CreateKbId puts into the link id.
        /// </summary>
        protected RptKb NewKb(string title, int reportSubGuid, String purpose, string destUrl)
        {
            return new RptKb(title, new ObjectName(this, ShortName), reportSubGuid,purpose, destUrl);
        }

        /// <summary>
        /// This is sealed so every reporter runs InitReport first, before the auto-error check. In
        /// auto-error mode each script item flagged IsDcAutoError gets a no-data test from this
        /// reporter and KB urls are still built. Returning CantRun then makes Done set the status
        /// to NA.
        /// </summary>
        protected sealed override SdCmdTbl.Status Init()
        {
            // InitReport runs before the auto-error check, so derived setup happens even when the
            // reporter is then skipped.
            InitReport();
            try
            {
                // In auto-error mode each flagged script item records a no-data test against this
                // reporter and KB urls are still built; returning SKIPPED makes Done set the
                // status to NA.
                if (GetScriptRoot().IsDcAutoError)
                {
                    var scriptItemNames = new List<string>();
                    foreach (var item in GetScriptRoot().GetScriptItemList())
                    {
                        if (item.Value.IsDcAutoError)
                        {
                            scriptItemNames.Add(item.Value.Name);
                            item.Value.AddNoDataTest(this);
                        }
                    }
                    CreateKbUrls();
                    return SdCmdTbl.Status.SKIPPED;
                }
            }
            catch (NodeNotFoundException)
            {
            }
            // Reached when auto-error mode is off or the check hit NodeNotFoundException; the
            // reporter then runs normally.
            return SdCmdTbl.Status.TEST;
        }

        /// <summary>
        /// Hook for derived reporters, empty by default and called at the start of Init.
        /// </summary>
        public virtual void InitReport()
        {
        }
        protected void CreateKbUrls()
        {
            var kbid = CreateKbId();
            foreach (var rptKb in RptKbList)
            {
                // Every KB link shares the same id, built from ShortName and the last
                // dot-separated part of RptSource (a coded reporter has none: its Source's name),
                // and differs only by its sub guid. For example, ShortName "Disk" and RptSource
                // "a.b.Space" give "Disk.Space".
                rptKb.Url = CED.UrlForCedKb(kbid, rptKb.ReportSubGuid);
            }
        }

        /// <summary>
        /// Uses RptSource when set and the Source's name otherwise, keeping only the text after the
        /// last dot.
        /// </summary>
        private string CreateKbId()
        {
            var rptSplit = (RptSource ?? Source.Name).Split('.');
            var source = rptSplit.Length == 0 ? rptSplit[0] : rptSplit[rptSplit.Length - 1];
            return ShortName + "." + source;
        }

        /// <summary>
        /// Removes this reporter's stored report, when one exists for Source, before the base
        /// deletion runs.
        /// </summary>
        public override SdCmdTbl.Status OnDeleteFromDb()
        {
            var rpt = SdRpt.Lookup(Db, Source);
            if (rpt != null)
            {
                SdRpt.Delete(Db, rpt);
            }
            return base.OnDeleteFromDb();
        }

        /// <summary>
        /// A database value under ShortName.reportName.DisplayState overrides the show flag: the
        /// OMITTED status name hides the report, "Display" keeps it and turns FILTER into
        /// COMPLETED, and any other non-empty value leaves Status alone. Only when nothing is
        /// stored does show decide, with false giving OMITTED. For example ShortName "Disk" and
        /// reportName "Free" read "Disk.Free.DisplayState".
        /// </summary>
        public void Show(bool show, string reportName)
        {
            var displayState = DbVar.Get<String>(Db, ShortName + "." + reportName + ".DisplayState");
            if (!String.IsNullOrEmpty(displayState))
            {
                if (displayState.Equals(SdRptTbl.StatusType.OMITTED.ToString()))
                {
                    Status = SdRptTbl.StatusType.OMITTED;
                    return;
                }
                if (displayState.Equals("Display"))
                {
                    UpdateStatus();
                    return;
                }
            }
            else if (!show)
                Status = SdRptTbl.StatusType.OMITTED;
        }
        #endregion
    }
    #endregion

    #region ReporterEx

    /// <summary>
    /// Reporter whose KB list is filled by derived classes through AddKb and whose localized
    /// strings are keyed by ReportName.
    /// </summary>
    public abstract class ReporterEx : Reporter
    {
        #region Member Variables

        /// <summary>
        /// Returned by RptKbList; it starts empty, so CreateKbUrls has nothing to do until AddKb is
        /// called.
        /// </summary>
        private readonly List<RptKb> _kblist = new List<RptKb>();

        #endregion

        #region Properties

        protected abstract string ReportName { get; }

        public override List<RptKb> RptKbList
        {
            get { return _kblist; }
        }
        #endregion

        #region Member Functions

        protected void AddKb(string title, int reportSubGuid, String purpose, string destUrl)
        {
            _kblist.Add(NewKb(title, reportSubGuid, purpose, destUrl));
        }

        /// <summary>
        /// Builds the key ReportName_sub_id_LT and formats it with the parameters: ReportName
        /// "Disk" and sub_id "Free" give "Disk_Free_LT".
        /// </summary>
        protected string BuildLT(string sub_id, params object[] parameters)
        {
            return LtString.Format(ReportName + "_" + sub_id + "_LT", parameters);
        }
        #endregion
    }
    #endregion

    #region GenericReporter

    /// <summary>
    /// Reporter keyed by ForProduct: Source and ShortName both come from it, and the reporter's
    /// name is not added to the source.
    /// </summary>
    public abstract class GenericReporter : ReporterEx
    {
        protected sealed override bool AddNameToSource
        {
            get { return false; }
        }
        /// <summary>
        /// Rewrites title and URL values that end in _LT before storing them: with ForProduct "P",
        /// "Size_LT" becomes "|? P_Size_LT|Size_LT"; other values pass through. This method hides
        /// ReporterEx.AddKb, so a call made through a ReporterEx reference stores the value
        /// unchanged.
        /// </summary>
        protected void AddKb(string title, int reportSubGuid, String purpose, string destUrl_ltid)
        {
            if (title.EndsWith("_LT"))
                title = "|? " + ForProduct + "_" + title + "|" + title;
            if (destUrl_ltid.EndsWith("_LT"))
                destUrl_ltid = "|? " + ForProduct + "_" + destUrl_ltid + "|" + destUrl_ltid;

            base.AddKb(title, reportSubGuid, purpose, destUrl_ltid);
        }

        /// <summary>
        /// Built fresh from ForProduct on each read; the empty internal setter discards any
        /// assignment.
        /// </summary>
        public override ObjectName Source
        {
            get { return new ObjectName(this, ForProduct); }
            internal set { } // don't allow setting the source
        }

        public override string ShortName
        {
            get { return ForProduct; }
        }
    }

    #endregion GenericReporter

    #region ParameterizedReporter

    /// <summary>
    /// Reporter configured through properties rather than overrides: category, short name and LT
    /// prefix are set from outside, and its name is both required and added to the source.
    /// </summary>
    public abstract class ParameterizedReporter : ReporterEx
    {
        public ParameterizedReporter()
        {
            // LTPrefix starts as ReportName, read from the derived class during construction, and
            // can be replaced afterwards.
            LTPrefix = ReportName;
        }

        protected sealed override bool AddNameToSource
        {
            get { return true; }
        }

        protected sealed override bool NameRequired
        {
            get { return true; }
        }

        public string LTPrefix { get; set; }

        public Database.ProdScan.CategoryType SetCategory { get; set; }

        public override Database.ProdScan.CategoryType Category
        {
            get { return SetCategory; }
        }

        public string SetShortName { get; set; }

        public override string ShortName
        {
            get { return SetShortName; }
        }

        /// <summary>
        /// Keys derive from LTPrefix: with LTPrefix "Net" this gives "Net_Overview_LT", and Title
        /// gives "Net_Title_LT".
        /// </summary>
        public override string Overview
        {
            get { return LTPrefix + "_Overview_LT"; }
        }

        /// <summary>
        /// This fixed key replaces Reporter's status-based title, so RptTitleList has no effect on
        /// this reporter's Title.
        /// </summary>
        public override string Title
        {
            get { return LTPrefix + "_Title_LT"; }
        }

        public override string Problem
        {
            get { return ""; }
        }

        /// <summary>
        /// Same as BuildLT but keyed by LTPrefix, which can differ from ReportName once set.
        /// </summary>
        protected string BuildPluginLT(string sub_id, params object[] parameters)
        {
            return LtString.Format(LTPrefix + "_" + sub_id + "_LT", parameters);
        }
    }

    #endregion ParameterizedReporter

    #region PsReporter
    /// <summary>
    /// Reporter that builds a document report object instead of a test grid. SubReporters are
    /// nested content, which the ContentProperty attribute lets markup list as children, and they
    /// run right after this reporter builds its report.
    /// </summary>
    [System.Windows.Markup.ContentProperty("SubReporters")]
    public abstract class PsReporter : ReporterBase
    {
        #region Properties

        public List<PsReporter> SubReporters
        {
            get { return _SubReporters; }
        }

        /// <summary>
        /// Set by Run; when RunReport returns null, Done neither writes nor attaches anything.
        /// </summary>
        protected internal PsReport PsReport { get; protected set; }
        /// <summary>
        /// Set by the parent before this reporter runs; when set, Done attaches to it instead of
        /// writing.
        /// </summary>
        protected PsReport ParentReport { get; set; }
        public int ParentSequenceId { get; set; }

        public override Database.ProdScan.CategoryType Category
        {
            get { return Database.ProdScan.CategoryType.Framework; }
        }

        private List<PsReporter> _SubReporters = new List<PsReporter>();
        #endregion

        #region Member Functions

        #region Display Options

        private PsDoc.Display _Display = PsDoc.Display.DEFAULT;

        public PsDoc.Display Display
        {
            get { return _Display; }
            set { _Display = value; }
        }

        #endregion Display Options

        protected override SdCmdTbl.Status Init()
        {
            return SdCmdTbl.Status.TEST;
        }

        /// <summary>
        /// Sealed so every subclass follows the same order: build the report, copy Display onto it,
        /// then run the sub reporters with it as their parent.
        /// </summary>
        public sealed override SdCmdTbl.Status Run()
        {
            PsReport = RunReport();
            if (PsReport != null)
                PsReport.Display = Display;
            RunSubReports();
            return SdCmdTbl.Status.TEST;
        }

        protected abstract PsReport RunReport();

        /// <summary>
        /// ParentReport is set before DirectCmd so that, when each sub reporter's Done runs, it
        /// adds its report to this one's SubReports instead of writing it. If RunReport returned
        /// null, ParentReport is null and the sub reporter writes its own report.
        /// </summary>
        private void RunSubReports()
        {
            foreach (var reporter in SubReporters)
            {
                reporter.ParentReport = PsReport;
                reporter.DirectCmd(new ObjectName(), this);
            }
        }

        /// <summary>
        /// Applies the same status mapping as Reporter.Done, keeps the report's own title when
        /// Title is null, and attaches the report to the parent or, at top level, writes it. A SKIP
        /// status is logged and the report is still attached or written.
        /// </summary>
        protected override void Done(SdCmdTbl.Status status)
        {
            // a multireport can not return a positive result status but individual reports can
            if (status == SdCmdTbl.Status.SKIPPED)
                Status = SdRptTbl.StatusType.NA;
            else if (Status == SdRptTbl.StatusType.FILTER || Status == SdRptTbl.StatusType.DISABLE)
                Status = SdRptTbl.StatusType.COMPLETED;

            if (Status == SdRptTbl.StatusType.SKIP)
                Log(new CmdLogEntry(new ObjectName(), SdCmdLogTbl.EntryType.REASON, DecoratedSource.ToString()));

            if (PsReport != null)
            {
                PsReport.Title = Title ?? PsReport.Title;
                if (ParentReport != null)
                    ParentReport.SubReports.Add(PsReport);
                else
                    new Rpt().Write(Db, this);
            }
            base.Done(status);
        }

        /// <summary>
        /// Shared by the table helpers: an optional intro paragraph, then an alternately styled
        /// table read from the named data table, with ColumnMap passed through and an empty
        /// header-translation prefix.
        /// </summary>
        private void RunTableReport(PsReport_WithTable_Base report, string text, string table, string tabletitle, Dictionary<string, string> columnmap)
        {
            if (text != null)
                report.AddParagraphBefore(text);
            report.Table = new Framework.PsDoc.Table
            {
                AlternateStyle = true,
                Title = tabletitle,
                DataSource = new PsDoc.TableDataSource
                {
                    TableName = table,
                    AutoTranslateColumnHeaderPrefix = "",
                    ColumnMap = columnmap
                }
            };
        }

        /// <summary>
        /// The SQL counterpart: table rows come from the query, and mergeTable is handed to the
        /// data source.
        /// </summary>
        private void RunSqlReport(PsReport_WithTable_Base report, string text, string sql, string tabletitle, string mergeTable)
        {
            if (text != null)
                report.AddParagraphBefore(text);
            report.Table = new Framework.PsDoc.Table
            {
                AlternateStyle = true,
                Title = tabletitle,
                DataSource = new PsDoc.SqlDataSource
                {
                    Sql = sql,
                    AutoTranslateColumnHeaderPrefix = "",
                    MergeTable = mergeTable
                }
            };
        }

        /// <summary>
        /// Builds and returns a table report; nothing is attached or written until Done.
        /// </summary>
        protected PsReport_WithTable RunTableReport(string table, string title = null, string text = null, string tabletitle = null, Dictionary<string, string> columnmap = null)
        {
            PsReport_WithTable report;
            RunTableReport(report = new PsReport_WithTable(){Title = title}, text, table, tabletitle, columnmap);
            return report;
        }

        /// <summary>
        /// Adds a bar graph over the same table; the graph title falls back to the report title
        /// when graphtitle is null.
        /// </summary>
        protected PsReport_WithGraph RunBarGraphTableReport(string table, string title = null, string graphtitle = null, string text = null, string tabletitle = null, Dictionary<string, string> columnmap = null)
        {
            PsReport_WithGraph report;
            RunTableReport(report = new PsReport_WithGraph() { Title = title }, text, table, tabletitle, columnmap);
            report.Graph = new Framework.PsDoc.BarGraph
            {
                Title = graphtitle ?? title,
                DataSource = new PsDoc.TableDataSource
                {
                    TableName = table,
                    AutoTranslateColumnHeaderPrefix = "",
                }
            };
            return report;
        }

        protected PsReport_WithTable RunSqlReport(string sql, string title = null, string text = null, string tabletitle = null, string mergeTable = null)
        {
            PsReport_WithTable report;
            RunSqlReport(report = new PsReport_WithTable() { Title = title }, text, sql, tabletitle, mergeTable);
            return report;
        }

        /// <summary>
        /// A non-empty mergeTable marks the report mergeable with its title as Id. The graph runs
        /// graphsql when given and the table query otherwise.
        /// </summary>
        protected PsReport_WithGraph RunBarGraphSqlReport(string sql, string graphsql = null, string title = null, string graphtitle = null, string text = null, string tabletitle = null, string mergeTable = null)
        {
            PsReport_WithGraph report;
            report = new PsReport_WithGraph() { Title = title };
            if (!mergeTable.IsNullOrEmpty())
            {
                report.CanMerge = true;
                report.Id = title;
            }

            RunSqlReport(report, text, sql, tabletitle, mergeTable);
            report.Graph = new Framework.PsDoc.BarGraph
            {
                Title = graphtitle ?? title,
                DataSource = new PsDoc.SqlDataSource
                {
                    Sql = graphsql ?? sql,
                    AutoTranslateColumnHeaderPrefix = "",
                }
            };
            return report;
        }

        /// <summary>
        /// Same as the bar variant but draws a pie chart, and leaves CanMerge and Id unset even
        /// when mergeTable is given.
        /// </summary>
        protected PsReport_WithGraph RunPieChartSqlReport(string sql, string graphsql = null, string title = null, string graphtitle = null, string text = null, string tabletitle = null, string mergeTable = null)
        {
            PsReport_WithGraph report;
            RunSqlReport(report = new PsReport_WithGraph() { Title = title }, text, sql, tabletitle, mergeTable);
            report.Graph = new Framework.PsDoc.PieChart
            {
                Title = graphtitle ?? title,
                DataSource = new PsDoc.SqlDataSource
                {
                    Sql = graphsql ?? sql,
                    AutoTranslateColumnHeaderPrefix = "",
                }
            };
            return report;
        }
        #endregion
    }
    #endregion

    #region PsTextReport

    /// <summary>
    /// A text-only report whose paragraphs, title and short name are supplied through properties;
    /// it can be marked as a preface or an appendix.
    /// </summary>
    public class PsTextReport : PsReporter
    {
        #region Member Variables

        private readonly List<PsDoc.TextElement> _Paragraphs = new List<PsDoc.TextElement>();
        /// <summary>
        /// Shared by all instances: each constructor call takes the next number as Name, so the
        /// first instance gets "1" and the second "2", giving each the name it requires.
        /// </summary>
        private static int serial;

        #endregion Member Variables

        #region Constructors

        public PsTextReport()
        {
            Name = (++serial).ToString();
        }

        #endregion Constructors

        #region Properties

        public bool IsPreface { get; set; }
        public bool IsAppendix { get; set; }

        public override string ShortName
        {
            get { return SetShortName; }
        }

        public string SetShortName { get; set; }

        public override string Title
        {
            get { return SetTitle; }
        }

        protected override bool AddNameToSource
        {
            get { return true; }
        }

        protected override bool NameRequired
        {
            get { return true; }
        }

        public string SetTitle { get; set; }

        public List<PsDoc.TextElement> Paragraphs
        {
            get { return _Paragraphs; }
        }

        #endregion Properties

        /// <summary>
        /// Copies the title, placement flags and current paragraphs into a new PsReport_TextOnly;
        /// paragraphs added to the list later do not reach that report.
        /// </summary>
        protected override PsReport RunReport()
        {
            var report = new PsReport_TextOnly
            {
                Title = Title,
                IsPreface = IsPreface,
                IsAppendix = IsAppendix
            };
            report.Paragraphs.AddRange(Paragraphs);
            return report;
        }
    }
    #endregion

    #region PsReporter<T>

    /// <summary>
    /// Lets a document reporter read the Reporter it is paired with in ReporterWithPs.
    /// </summary>
    public abstract class PsReporter<T> : PsReporter where T : Reporter
    {
        protected internal T AssociatedReporter { get; set; }
    }

    #endregion

    #region ReporterWithPs

    /// <summary>
    /// Pairs a test reporter with a document reporter and runs both under this reporter's parent.
    /// </summary>
    public abstract class ReporterWithPs<T, U> : Reporter
        where T : Reporter
        where U : PsReporter<T>
    {
        #region Member Variables
        private T _Reporter;
        private U _PsReporter;
        #endregion

        #region Properties
        public T Reporter
        {
            get { return _Reporter; }
            set
            {
                _Reporter = value;
                Associate();
            }
        }

        public U PsReporter
        {
            get { return _PsReporter; }
            set
            {
                _PsReporter = value;
                Associate();
            }
        }

        /// <summary>
        /// Called from both setters so the link holds in either order: setting PsReporter first
        /// gives it a null reporter, and setting Reporter afterwards fills that in.
        /// </summary>
        private void Associate()
        {
            if (PsReporter != null)
                PsReporter.AssociatedReporter = Reporter;
        }

        public override Database.ProdScan.CategoryType Category
        {
            // Follows the wrapped reporter's category, or Framework when none is set.
            get { return Reporter != null ? Reporter.Category : Database.ProdScan.CategoryType.Framework; }
        }
        #endregion

        #region Member Functions

        /// <summary>
        /// Sets its own Status to OMITTED, then runs the test reporter before the document
        /// reporter, both reparented to this wrapper's parent.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            Status = SdRptTbl.StatusType.OMITTED;

            if (Reporter != null)
            {
                Reporter.SetParent(GetParent());
                Reporter.DirectCmd(new ObjectName(), this);
            }

            if (PsReporter != null)
            {
                PsReporter.SetParent(GetParent());
                PsReporter.DirectCmd(new ObjectName(), this);
            }
            return SdCmdTbl.Status.TEST;
        }
        #endregion

        #region NotNeeded (should be supressed but still accessed during the base constructor)
        public override string Overview
        {
            get { return ""; }
        }

        public override string Problem
        {
            get { return ""; }
        }

        /// <summary>
        /// Returns a new empty list on each read.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get { return new List<RptKb>(); }
        }
        #endregion NotNeeded
    }
    #endregion ReporterWithPs

    #region Fixing Utils

    public static class AutofixUtils
    {
        #region CanFix

        /// <summary>
        /// Opens a database on every read and returns false only when EnableAutofix reads as false;
        /// true is passed as the default for DbVar.Get.
        /// </summary>
        public static bool IsAutofixFeatureEnabled
        {
            get
            {
                using (var db = App.Current.Sdb.OpenDb())
                {
                    var isAutofixEnabled = DbVar.Get(db, "EnableAutofix", true);
                    if (isAutofixEnabled == false)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// A command-line AllStatusType other than None first overwrites the reporter's Status, so
        /// this check can change the reporter. Fixing is refused for COMPLETED, FILTER and OMITTED
        /// and allowed for every other status; with the command line at None, the reporter's own
        /// status decides.
        /// </summary>
        internal static bool CanFix(IReporterWithAutofix reporter)
        {
            if (ScGlobal.CmdLine.AllStatusType != SdRptTbl.StatusType.None)
                reporter.Status = ScGlobal.CmdLine.AllStatusType;
            if (reporter.Status == SdRptTbl.StatusType.COMPLETED || reporter.Status == SdRptTbl.StatusType.FILTER ||
                reporter.Status == SdRptTbl.StatusType.OMITTED)
                return false;
            return true;
        }

        #endregion
    }

    #endregion
}
