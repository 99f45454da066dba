/*
 * Runs an online reputation check for the items the user selected. The window forwards row clicks
 * and column-header clicks to its view model, which owns the result rows and the sort state. On
 * the first Loaded, and again whenever proxy settings are accepted, the view model starts a
 * BackgroundWorker that passes the items to SmrLpRep.Collect with the configured proxy. It copies
 * the answers onto each InsightResult by file id and reports progress. The nullable _IsOnline
 * selects one of three states: checking, complete or offline. Only a complete run publishes the
 * rows, sorted by the multi-key order kept in _SortOrder and _SortDirection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for ThreatInsightDlg.xaml
    /// </summary>
    public partial class ThreatInsightDlg : Window
    {
        public ThreatInsightDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is not a ThreatInsightDlgVM.
        /// </summary>
        ThreatInsightDlgVM ViewModel { get { return this.DataContext as ThreatInsightDlgVM; } }

        /// <summary>
        /// The clicked element's Tag is expected to hold an InsightResult, for which the view model
        /// opens a details dialog.
        /// </summary>
        void Item_Click(object sender, MouseButtonEventArgs e)
        { 
            ViewModel.OnItemClicked(sender);
        }

        /// <summary>
        /// Clears the sort mark on every localized column, asks the view model to re-sort, then
        /// marks only the clicked column with the direction it returns.
        /// </summary>
        void Column_Click(object sender, RoutedEventArgs e)
        {
            var view = sender as ListView;
            if (view != null)
            {
                if (view.View is GridView && e.OriginalSource is GridViewColumnHeader)
                {
                    var col = (e.OriginalSource as GridViewColumnHeader).Column as GridViewColumnLT;

                    foreach (var column in (view.View as GridView).Columns)
                    {
                        if (column is GridViewColumnLT)
                            (column as GridViewColumnLT).Sort = GridViewColumnLT.SortOrder.None;
                    }

                    // A header whose column is not a GridViewColumnLT passes null, which SortBy
                    // turns into the key "Check". Compare has no case for that key, so it ties
                    // every pair and the older keys decide the order.
                    var order = ViewModel.SortBy(col == null ? null : col.HeaderLTID);

                    if (col != null)
                        col.Sort = order;
                }
            }
        }
    }

    [Localize]
    internal class ThreatInsightDlgVM : WindowViewModel<ThreatInsightDlg>
    {
        /// <summary>
        /// One row of the dialog. It wraps a CombinedSmrItem and holds the stored and refreshed
        /// reputation that DoGetReputation fills in, and the parent supplies the localized labels
        /// used by Details.
        /// </summary>
        public class InsightResult
        {
            private ThreatInsightDlgVM _Parent;

            public CombinedSmrItem Item { get; set; }

            public LtString OriginalReputation { get; set; }

            public LtString Reputation { get; set; }

            public LtString Prevalence { get; set; }

            public SmrLpFileTbl.StatusType OriginalRepStatus { get; set; }

            public SmrLpFileTbl.StatusType RepStatus { get; set; }

            public string FirstSeen { get; set; }

            /// <summary>
            /// Three "label: value" lines joined by CRLF: first seen, prevalence, then the item's
            /// score.
            /// </summary>
            public string Details
            {
                get
                {
                    return string.Format("{0}: {1}\r\n{2}: {3}\r\n{4}: {5}",
                                            _Parent.FirstSeenStr, FirstSeen,
                                            _Parent.PrevalenceStr, Prevalence, 
                                            _Parent.ScoreStr, Item.Score);
                }
            }

            public string Name { get { return Item.Name; } }

            public string Path { get { return Item.FilePath; } }

            /// <summary>
            /// Reputation and Prevalence stay null until an answer arrives. The comparers and the
            /// clipboard code handle null as a missing value.
            /// </summary>
            public InsightResult(CombinedSmrItem item, ThreatInsightDlgVM parent)
            {
                _Parent = parent;
                Item = item;
                Reputation = null;
                Prevalence = null;
                FirstSeen = "";
            }
        }


        public LtString TitleStr { get; set; }
        public LtString CheckingStr { get; set; }
        public LtString OfflineStr { get; set; }
        public LtString ChangeProxyStr { get; set; }
        public LtString HeaderStr { get; set; }
        public LtString NoteStr { get; set; }

        /// <summary>
        /// Reputation types absent from this map are shown as UnknownStr by Format.
        /// </summary>
        Dictionary<SmrRepTbl.RepType, LtString> ReputationMap;
        [Localize] public List<LtString> ReputationStrs { get; set; }

        Dictionary<SmrRepTbl.PrevalenceType, LtString> PrevalenceMap;
        [Localize] public List<LtString> PrevalenceStrs { get; set; }

        public LtString InaccessibleStr { get; set; }
        public LtString UnknownStr { get; set; }
        public LtString FirstSeenStr { get; set; }
        public LtString PrevalenceStr { get; set; }
        public LtString ScoreStr { get; set; }
        public System.Windows.Input.ICommand CopyToClipBoardCmd { get; set; }
        public LtString CopylisttoclipboardStr { get; private set; }

        private void InitStrings()
        {
            TitleStr = UiNames.ThisApp;
            CheckingStr = "ThreatInsightChecking_LT";
            OfflineStr = "ThreatInsightOffline_LT";
            ChangeProxyStr = "ChangeProxySettings_LT";
            HeaderStr = "ThreatInsightResults_LT";
            NoteStr = "ThreatInsightNote_LT";
            UnknownStr = "Unknown_LT";
            InaccessibleStr = "InaccessibleOrNotAFile_LT";
            FirstSeenStr = "FirstSeen_LT";
            PrevalenceStr = "Prevalence_LT";
            ScoreStr = "Score_LT"; 
            ReputationMap = new Dictionary<SmrRepTbl.RepType, LtString>()
            {
                {SmrRepTbl.RepType.NO_TRUST_MANY, "ThreatInsight_NoTrustMany_LT"},
                {SmrRepTbl.RepType.NO_TRUST_SOME, "ThreatInsight_NoTrustSome_LT"},
                {SmrRepTbl.RepType.NOT_ENOUGH_INFO, "ThreatInsight_NotEnoughInfo_LT"},
                {SmrRepTbl.RepType.TRUST_SOME, "ThreatInsight_TrustSome_LT"},
                {SmrRepTbl.RepType.TRUSTED, "ThreatInsight_AlvovioTrusted_LT"} 
            };
            ReputationStrs = new List<LtString>(ReputationMap.Values);
            PrevalenceMap = new Dictionary<SmrRepTbl.PrevalenceType, LtString>()
            {
                {SmrRepTbl.PrevalenceType.FEW_USERS, "ThreatInsight_FewUsers_LT"},
                {SmrRepTbl.PrevalenceType.MANY_USERS, "ThreatInsight_ManyUsers_LT"}
            };
            PrevalenceStrs = new List<LtString>(PrevalenceMap.Values);

            CopylisttoclipboardStr = "Copylisttoclipboard_LT";
        }

        #region model

        private bool? __IsOnline;
        /// <summary>
        /// The setter raises change notifications for all three derived state properties, so the
        /// view switches between checking (null), complete (true) and offline (false).
        /// </summary>
        private bool? _IsOnline 
        { 
            get { return __IsOnline; } 
            set 
            { 
                __IsOnline = value;
                OnPropertyChanged("IsRepComplete");
                OnPropertyChanged("IsOffline");
                OnPropertyChanged("IsCheckingRep");
            } 
        }

        public bool IsRepComplete { get { return _IsOnline == true; } }

        public bool IsOffline { get { return _IsOnline == false; } }

        public bool IsCheckingRep { get { return _IsOnline == null; } }

        double _Progress = 0;
        public double Progress
        {
            get { return _Progress; }
            set { _Progress = value; OnPropertyChanged("Progress"); }
        }

        /// <summary>
        /// Each read builds a new command. Only a true result from the proxy dialog restarts the
        /// check.
        /// </summary>
        public ICommand ProxySettingsCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    bool? retval = new ThreatAnalysisProxySettings().ShowDialog();
                    if (retval == true)
                        GetReputation();
                });
            }
        }

        #endregion

        #region sort

        /// <summary>
        /// Keeps a most-recent-first list of sort keys. Starting from ThreatItem_LT ascending,
        /// clicking Path_LT gives [Path_LT, ThreatItem_LT] with Path_LT ascending. Clicking Path_LT
        /// again flips every stored direction, so both become descending. Clicking ThreatItem_LT
        /// next moves it to the front as ascending, and Path_LT stays descending. Returns the
        /// clicked key's direction.
        /// </summary>
        internal GridViewColumnLT.SortOrder SortBy(string header_ltid)
        {
            var key = header_ltid ?? "Check";

            var index = _SortOrder.IndexOf(key);
            if (index < 0)
            {
                _SortDirection[key] = GridViewColumnLT.SortOrder.Ascending;
                _SortOrder.Insert(0, key);
            }
            else if (index == 0)
            {
                //switch all the directions
                var keys = new List<string>(_SortDirection.Keys);
                foreach (var k in keys)
                {
                    var dir = _SortDirection[k];
                    if (dir == GridViewColumnLT.SortOrder.Ascending)
                        _SortDirection[k] = GridViewColumnLT.SortOrder.Descending;
                    else
                        _SortDirection[k] = GridViewColumnLT.SortOrder.Ascending;
                }
            }
            else
            {
                _SortOrder.RemoveAt(index);
                _SortOrder.Insert(0, key);
                _SortDirection[key] = GridViewColumnLT.SortOrder.Ascending;
            }

            // Re-sorts the visible rows at once. Before the first complete check, Results is
            // empty.
            SortDisplayItems();

            return _SortDirection[key];
        }

        void SortDisplayItems()
        {
            if (_SortOrder.Count > 0)
                Results.Sort(Compare);
        }

        /// <summary>
        /// Compares rows lexicographically. The first key in _SortOrder that gives a nonzero result
        /// decides, and that result is negated when the key is Descending. Rows equal on every key
        /// return 0.
        /// </summary>
        int Compare(InsightResult a, InsightResult b)
        {
            foreach (var col in _SortOrder)
            {
                int diff = Compare(col, a, b);
                if (diff != 0)
                {
                    return (_SortDirection[col] == GridViewColumnLT.SortOrder.Descending) ? -diff : diff;
                }
            }
            return 0;
        }

        /// <summary>
        /// Unknown column names compare as equal. A null Reputation or Prevalence is passed as a
        /// null string, which string.Compare orders before any text.
        /// </summary>
        int Compare(string column, InsightResult a, InsightResult b)
        {
            switch (column)
            {
                case "ThreatItem_LT":
                    return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
                case "Reputation_LT":
                    return string.Compare(a.Reputation == null ? null : a.Reputation.Text, b.Reputation == null ? null : b.Reputation.Text, StringComparison.InvariantCultureIgnoreCase);
                case "Prevalence_LT":
                    return string.Compare(a.Prevalence == null ? null : a.Prevalence.Text, b.Prevalence == null ? null : b.Prevalence.Text, StringComparison.InvariantCultureIgnoreCase);
                case "FirstSeen_LT":
                    return string.Compare(a.FirstSeen, b.FirstSeen, StringComparison.InvariantCultureIgnoreCase);
                case "Path_LT":
                    return string.Compare(a.Path, b.Path, StringComparison.InvariantCultureIgnoreCase);
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Starts sorted by name ascending. Every key in _SortOrder must also be present in
        /// _SortDirection, or Compare and SortBy throw on lookup.
        /// </summary>
        List<string> _SortOrder = new List<string>() { "ThreatItem_LT" };
        Dictionary<string, GridViewColumnLT.SortOrder> _SortDirection = new Dictionary<string, GridViewColumnLT.SortOrder>() { { "ThreatItem_LT", GridViewColumnLT.SortOrder.Ascending } };

        /// <summary>
        /// Holds only the selected items. Results is replaced by a copy of this list after a
        /// complete check.
        /// </summary>
        List<InsightResult> ItemsToScan = new List<InsightResult>();
        public ObservableCollection<InsightResult> Results { get; private set; }

        /// <summary>
        /// Strings are set up first because InsightResult.Details and the Format methods read them.
        /// </summary>
        public ThreatInsightDlgVM(IEnumerable<CombinedSmrItem> items) 
        {
            InitStrings();

            CopyToClipBoardCmd = new RelayCommand(o => CopyListToClipboard());

            Results = new ObservableCollection<InsightResult>();
            foreach (var item in items)
            {
                if (item.IsSelected)
                    ItemsToScan.Add(new InsightResult(item, this));
            }
            Loaded += new ViewModelEventHandler(ThreatInsightDlgVM_Loaded);
        }

        void ThreatInsightDlgVM_Loaded(object sender, object eventArgs) 
        {
            // Delegates for the same target and method compare equal, so this removes the handler
            // and the check starts only on the first Loaded.
            Loaded -= new ViewModelEventHandler(ThreatInsightDlgVM_Loaded);
            GetReputation();
        }

        /// <summary>
        /// Rows are taken from View.ResultsList.Items, so the text follows the displayed order.
        /// Columns are name, original reputation, new reputation, details and path. Details is
        /// quoted because it contains line breaks.
        /// </summary>
        void CopyListToClipboard()
        {
            if (View == null || View.ResultsList == null)
                return;
            System.Text.StringBuilder sb = View.ResultsList.GetTabDelimitedHeaders();
            if (View.ResultsList.Items != null)
            {
                foreach (var item in View.ResultsList.Items)
                {
                    var res = item as InsightResult;
                    if (res != null)
                    {
                        sb.AppendLine(res.Name + "\t" +
                                        (res.OriginalReputation == null ? "" : res.OriginalReputation.Text) + "\t" + 
                                        (res.Reputation == null ? "" : res.Reputation.Text) + "\t" + 
                                        '"' + res.Details + '"' + "\t" +
                                        res.Path);
                    }
                }
            }
            SdClipboard.SetData(DataFormats.UnicodeText, sb.ToString());
        }

        void GetReputation()
        { 
            // Sets the state to checking before the worker starts, so the view changes state at
            // once.
            _IsOnline = null;
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoGetReputation);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(UpdateUI);
            worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(ProgressChanged);
            // The worker passes itself as the argument, and DoGetReputation hands it to SmrLpRep.
            worker.RunWorkerAsync(worker);
        }

        internal void OnItemClicked(object sender)
        {
            var item = (sender as FrameworkElement).Tag as InsightResult;
            var citem = item.Item;
            if (citem != null)
            {
                var dlg = new ThreatItemDetailsDlg(citem);
                dlg.ShowDialog();
            }
        }

        void ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // ProgressChanged runs on the thread that started the worker, so Progress can raise
            // change notifications for the view from here.
            Progress = e.ProgressPercentage;
        }
        void UpdateUI(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // DoGetReputation sets Result only when every hashed item got an answer. Otherwise
            // Result stays null and the dialog shows offline, as it does when the worker failed.
            _IsOnline = (e.Error == null && e.Result != null);
            // Only a complete check publishes rows. Results is replaced with a new collection
            // built from ItemsToScan and then sorted. The property notification is needed because
            // the collection object itself changes.
            if (IsRepComplete)
            {
                UpdateIsoText();
                // Update the window to show reputation results
                Results = new ObservableCollection<InsightResult>(ItemsToScan);
                SortDisplayItems();
                OnPropertyChanged("Results");
            }
        }

        /// <summary>
        /// Runs on the worker thread and writes straight into the InsightResult objects. Items
        /// without an answer keep their earlier values.
        /// </summary>
        void DoGetReputation(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<Smr.ThreatScan.Item> tsitems = ItemsToScan.ConvertAll(item => item.Item.ToThreatScanItem());
            SmrLpRep rep = new SmrLpRep() { BackgroundWorker = e.Argument as System.ComponentModel.BackgroundWorker };

            rep.Collect(ThreatScanSettings.Current.Proxy.GetProxyConfig(), tsitems, true);

            Dictionary<long, Alvovio.Diag.Framework.Win.SMR.SmrReputation> repDict = new Dictionary<long, Alvovio.Diag.Framework.Win.SMR.SmrReputation>();

            foreach (var item in tsitems)
            {
                // Responses with UID 0 or no reputation are ignored, and a later item with the
                // same UID overwrites an earlier one.
                if (item.UID != 0 && item.ReputationResponse != null)
                {
                    repDict[item.UID] = item.ReputationResponse;
                }
            }

            foreach (var item in ItemsToScan)
            {
                Alvovio.Diag.Framework.Win.SMR.SmrReputation smrRep;

                // Answers are matched to rows by treating the item's FileId as the UID.
                if (repDict.TryGetValue(item.Item.FileId, out smrRep))
                {
                    item.FirstSeen = Format(smrRep.FirstSeen);
                    if (item.Item.SmrRep != null)
                    {
                        item.OriginalRepStatus = ConvertRep(item.Item.SmrRep.Rep);
                        item.OriginalReputation = Format(item.Item.SmrRep.Rep);
                    }
                    else
                    {
                        // Without a stored reputation, the original shows as "not enough info"
                        // with status NONE.
                        item.OriginalRepStatus = SmrLpFileTbl.StatusType.NONE;
                        item.OriginalReputation = Format(SmrRepTbl.RepType.NOT_ENOUGH_INFO);
                    }
                    // The refreshed reputation is derived from both the returned reputation and
                    // the first-seen date.
                    SmrRepTbl.RepType newrep = SmrFileRep.Reputation(smrRep.Reputation, smrRep.FirstSeen);
                    item.Reputation = Format(newrep);
                    item.RepStatus = ConvertRep(newrep);
                    item.Prevalence = Format(SmrFileRep.Prevelance(smrRep.PrevalenceBand));
                }
            }

            // Result stays null unless every item either has no hash or received a response. For
            // example, one item with an MD5 and no answer leaves Result null, and UpdateUI then
            // shows offline.
            if (tsitems.TrueForAll(item => HasRepIfNeeded(item)))
                e.Result = true;
        }

        /// <summary>
        /// Both trust levels map to GOOD, NO_TRUST_SOME to UNKNOWN and NO_TRUST_MANY to BAD.
        /// NOT_ENOUGH_INFO and any other value map to NONE.
        /// </summary>
        SmrLpFileTbl.StatusType ConvertRep(SmrRepTbl.RepType rep)
        {
            switch (rep)
            {
                case SmrRepTbl.RepType.TRUST_SOME:
                case SmrRepTbl.RepType.TRUSTED:
                    return SmrLpFileTbl.StatusType.GOOD;
                case SmrRepTbl.RepType.NO_TRUST_SOME:
                    return SmrLpFileTbl.StatusType.UNKNOWN;
                case SmrRepTbl.RepType.NO_TRUST_MANY:
                    return SmrLpFileTbl.StatusType.BAD;
                default:
                    return SmrLpFileTbl.StatusType.NONE;
            }
        }

        LtString Format(SmrRepTbl.RepType rep)
        {
            LtString str;
            if (!ReputationMap.TryGetValue(rep, out str))
            {
                str = UnknownStr;
            }
            return str;
        }

        LtString Format(SmrRepTbl.PrevalenceType prevalence)
        {
            LtString str;
            if (!PrevalenceMap.TryGetValue(prevalence, out str))
            {
                str = UnknownStr;
            }
            return str;
        }

        /// <summary>
        /// Dates before 1950 count as no date and show blank; for example, DateTime.MinValue gives
        /// "". Other dates use the current culture's short date format.
        /// </summary>
        string Format(System.DateTime date)
        {
            if (date.Year < 1950)
                return "";
            return date.ToShortDateString();
        }

        /// <summary>
        /// An item with neither an MD5 nor a SHA256 needs no answer.
        /// </summary>
        bool HasRepIfNeeded(Alvovio.Diag.Smr.ThreatScan.Item item)
        {
            return (string.IsNullOrEmpty(item.MD5) && string.IsNullOrEmpty(item.SHA256)) || item.ReputationResponse != null;
        }
    }
}
