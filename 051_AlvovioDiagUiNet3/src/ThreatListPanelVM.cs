/*
 * Backs a threat list panel: once the view has loaded, it reads scan items and the definition
 * status from the database. It preselects items whose status is Rejected, Fail or Threat, then
 * runs them through a shared filter into a sorted display list. FilterItems is the hub: the
 * reload, the filter checkbox setters and the filter dialog all call it. Each pass rebuilds the
 * display list, the per-status counts, the score histogram, the select-all tri-state and the
 * enabled state of the action buttons. The buttons are built once in the constructor, and which
 * ones exist depends on machine and session checks and on scan settings. Sorting uses a priority
 * list of column headers that header clicks reorder.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using DefStatusType = Alvovio.Diag.Framework.Win.SMR.Smr.DefStatusType;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Keeps two views of the data: _AllItems holds everything loaded and DisplayList holds the
    /// filtered, sorted subset the grid shows. Counts and histogram data are derived from _AllItems
    /// on every filter pass.
    /// </summary>
    [Localize]
    public class ThreatListPanelVM : UserControlViewModel<ThreatListPanel>
    {
        // Localized strings
        public LtString SmrVersionStr { get; private set; }
        public LtString DefinitionsStr { get; private set; }
        public LtString NoItemsPresentStr { get; private set; }
        public LtString HistogramTipStr { get; private set; }
        public LtString MinScoreReservation { get; private set; }

        // List of buttons on the right
        [Localize]
        public ObservableCollection<ThreatListButton> ButtonList { get; private set; }
        /// <summary>
        /// Copy and Remove stay null when InitButtons skips them, so every use of these fields
        /// checks for null first.
        /// </summary>
        private ThreatListButton CopyButton;
        private ThreatListButton InsightButton;
        private ThreatListButton RemoveButton;

        /// <summary>
        /// Set by ReloadItems from the database and read only by DefinitionStatusClick to choose
        /// the status line of its message.
        /// </summary>
        private DefStatusType definitionStatus;

        /// <summary>
        /// Null until ReloadItems runs from the Loaded handler; FilterItems enumerates it directly,
        /// so a load must happen before any filtering.
        /// </summary>
        internal List<CombinedSmrItem> _AllItems = null;
        /// <summary>
        /// Replaced with a fresh list on every FilterItems pass; it holds the items that passed the
        /// full filter, before sorting.
        /// </summary>
        private List<CombinedSmrItem> _FilteredItems = null;

        [DependsOn("BadCount")]
        public LtString BadCountStr
        {
            // UpdateString reuses the cached LtString while the formatted id is unchanged and
            // builds and translates a new one only when the count changes, e.g. when BadCount goes
            // from 3 to 4.
            get { return UpdateString(ref _BadCountStr, LtString.Format("WordParen_LT", "Bad_LT", BadCount)); }
        }
        private LtString _BadCountStr;

        [DependsOn("InvestigateCount")]
        public LtString InvestigateCountStr
        {
            get { return UpdateString(ref _InvestigateCountStr, LtString.Format("WordParen_LT", "Investigate_LT", InvestigateCount)); }
        }
        private LtString _InvestigateCountStr;

        [DependsOn("GoodCount")]
        public LtString GoodCountStr
        {
            get { return UpdateString(ref _GoodCountStr, LtString.Format("WordParen_LT", "Good_LT", GoodCount)); }
        }
        private LtString _GoodCountStr;

        public bool ShowBadItems
        {
            // Setting this writes straight into the shared Filter, raises the change and refilters
            // at once, so counts and the display list update together.
            get { return Filter.ShowBadItems; }
            set
            {
                Filter.ShowBadItems = value;
                OnPropertyChanged("ShowBadItems");
                FilterItems();
            }
        }

        public bool ShowInvestigateItems
        {
            get { return Filter.ShowInvestigateItems; }
            set
            {
                Filter.ShowInvestigateItems = value;
                OnPropertyChanged("ShowInvestigateItems");
                FilterItems();
            }
        }

        public bool? ShowGoodItems
        {
            // Reports true or false when the signed and unsigned good flags agree and null when
            // they differ, e.g. after the filter dialog turned on only signed items; setting null
            // turns both flags off.
            get { return (Filter.ShowGoodSignedItems == Filter.ShowGoodUnsignedItems) ? Filter.ShowGoodSignedItems : (bool?)null; }
            set
            {
                Filter.ShowGoodSignedItems = Filter.ShowGoodUnsignedItems = value ?? false;
                OnPropertyChanged("ShowGoodItems");
                FilterItems();
            }
        }

        [DependsOn("BadCount")]
        public bool BadItemsPresent
        {
            // Drives visibility of the bad checkbox; the DependsOn attribute names BadCount as its
            // source.
            get { return (BadCount > 0); }
        }

        [DependsOn("InvestigateCount")]
        public bool InvestigateItemsPresent
        {
            get { return (InvestigateCount > 0); }
        }

        [DependsOn("GoodCount")]
        public bool GoodItemsPresent
        {
            get { return (GoodCount > 0); }
        }

        public bool ShowWarning
        {
            // Read from the scan settings on each access; no change notification is raised for it
            // here.
            get { return !ThreatScanSettings.Current.WasSmrAvailable; }
        }

        public LtString WarningText { get; private set; }

        /// <summary>
        /// Maps each score to its per-status counts, ordered by score; UpdateFilterCounts replaces
        /// the whole dictionary and never edits it in place.
        /// </summary>
        public SortedDictionary<int, StatusCounts> QuickFilterScores
        {
            get { return _QuickFilterScores; }
            private set
            {
                _QuickFilterScores = value;
                OnPropertyChanged("QuickFilterScores");
            }
        }
        private SortedDictionary<int, StatusCounts> _QuickFilterScores = null;

        public LtString DefStatus { get; private set; }

        public string SmrDllVersion
        {
            get { return GetSmrVersion.SmrDllVersion; }
        }

        [DependsOn("DisplayList")]
        public bool AreItemsPresent
        {
            // False both when DisplayList is still null before the first load and when the filter
            // leaves it empty.
            get { return (DisplayList != null && DisplayList.Count > 0); }
        }

        [Localize]
        public ObservableCollection<CombinedSmrItem> DisplayList
        {
            get { return _DisplayList; }
            private set
            {
                _DisplayList = value;
                OnPropertyChanged("DisplayList");
            }
        }
        private ObservableCollection<CombinedSmrItem> _DisplayList = null;


        /// <summary>
        /// Setting this pushes the value to every displayed item, with null treated as unchecking
        /// all, and enables or disables the buttons to match. UpdateSelectAll writes the backing
        /// field directly so this loop does not run.
        /// </summary>
        public bool? IsSelectAllChecked
        {
            get { return _IsSelectAllChecked; }
            set
            {
                _IsSelectAllChecked = value;
                OnPropertyChanged("IsSelectAllChecked");

                // Update check mark on all the checkboxes
                foreach (CombinedSmrItem item in _DisplayList)
                    item.IsSelected = value ?? false;
                // Enables the buttons only when the new state checks every item.
                UpdateButtons(value ?? false);
            }
        }
        private bool? _IsSelectAllChecked = null;

        public ICommand CopyToClipBoardCmd { get; set; }
        public LtString CopylisttoclipboardStr { get; private set; }

        #region Count properties
        /// <summary>
        /// These counts are assigned only at the end of FilterItems; each assignment raises its own
        /// change, which the dependent string and presence properties follow.
        /// </summary>
        public int BadCount
        {
            get { return _BadCount; }
            set { _BadCount = value; OnPropertyChanged("BadCount"); }
        }
        private int _BadCount = 0;

        public int InvestigateCount
        {
            get { return _InvestigateCount; }
            set { _InvestigateCount = value; OnPropertyChanged("InvestigateCount"); }
        }
        private int _InvestigateCount = 0;

        public int GoodCount
        {
            get { return _GoodCount; }
            set { _GoodCount = value; OnPropertyChanged("GoodCount"); }
        }
        private int _GoodCount = 0;
        #endregion

        #region Sort and filter data
        /// <summary>
        /// Column priority list: the first entry is the primary sort key and later entries break
        /// ties. It starts with Score ascending, and each header appears at most once.
        /// </summary>
        private List<string> _SortOrder = new List<string> { "Score_LT" };
        /// <summary>
        /// Sort direction per header; a header keeps its entry even after it stops being the
        /// primary key.
        /// </summary>
        private Dictionary<String, GridViewColumnLT.SortOrder> _SortDirection = new Dictionary<string, GridViewColumnLT.SortOrder> { { "Score_LT", GridViewColumnLT.SortOrder.Ascending } };

        /// <summary>
        /// Shared with the filter dialog, which copies its settings back in on OK. Bad and
        /// investigate items start visible.
        /// </summary>
        private ThreatListFilter Filter = new ThreatListFilter{ ShowInvestigateItems = true, ShowBadItems = true };

        /// <summary>
        /// The score bound setters store into Filter without refiltering; ShowFilterDlg raises
        /// their change after it applies a filter.
        /// </summary>
        public int? ExplicitLowScore
        {
            get { return Filter.MinScore; }
            set { Filter.MinScore = value; OnPropertyChanged("ExplicitLowScore"); }
        }

        public int? ExplicitHighScore
        {
            get { return Filter.MaxScore; }
            set { Filter.MaxScore = value; OnPropertyChanged("ExplicitHighScore"); }
        }

        /// <summary>
        /// Reentrancy guard: FilterItems raises change events for the filter checkbox properties,
        /// and the guard makes any nested FilterItems call return at once.
        /// </summary>
        private bool _filtering = false;

        private bool IsSameMachine()
        {
            // With no current AppUi instance both checks answer true, so the Copy button is
            // created and the session part of the Remove condition passes.
            return (AppUi.Current == null) ? true : AppUi.Current.IsSameMachine();
        }

        private bool IsSameSession()
        {
            return (AppUi.Current == null) ? true : AppUi.Current.IsSameSession();
        }
        #endregion


        /// <summary>
        /// Buttons are built before anything else, but items load only when the view raises Loaded,
        /// so the lists stay null until then.
        /// </summary>
        internal ThreatListPanelVM(ThreatListPanel control) : base(control)
        {
            InitButtons();

            // Localized strings
            SmrVersionStr = "SMRVersion_LT";
            DefinitionsStr = "Definitions_LT";
            NoItemsPresentStr = "NoItemsToDisplay_LT";
            HistogramTipStr = "ThreatHistogramTip_LT";
            MinScoreReservation = LtString.Format("ThreatListScoreMin_LT", -1000);
            WarningText = "SmrFailedWarning_LT";

            // Stuff we need for copy command
            CopyToClipBoardCmd = new RelayCommand(_ => CopyListToClipboard());
            CopylisttoclipboardStr = "Copylisttoclipboard_LT";

            // Actually Load up the Items
            Loaded += ThreatListPanelVM_Loaded;
        }

        private void ThreatListPanelVM_Loaded(object sender, object eventArgs)
        {
            ReloadItems();
        }


        /// <summary>
        /// Fills the right side buttons
        /// </summary>
        private void InitButtons()
        {
            // Copy is added only on the same machine and starts disabled, and Insight is always
            // added. Remove needs the same session plus reputation-database and SMR availability
            // during the scan, and Filter is always added. The first FilterItems pass then sets
            // Copy, Insight and Remove from the selection.
            ButtonList = new ObservableCollection<ThreatListButton>();

            // Copy only possible in same session  (on the same machine)
            if (IsSameMachine())
            {
                CopyButton = new ThreatListButton
                {
                    Label = "CopyThreatFiles_LT",
                    ImageSource = "/SharedUi3;component/Images/Copy_32.png",
                    ToolTip = "CopyThreatFilesTip_LT",
                    ClickCmd = new RelayCommand( _ => CopyFiles()),
                    IsEnabled = false
                };
                ButtonList.Add(CopyButton);
            }

            // Insight does not need the shared session machine
            InsightButton = new ThreatListButton
            {
                Label = "ThreatInsight_LT",
                ImageSource = "/SharedUi3;component/Images/Cloud.png",
                ToolTip = "ThreatInsightTip_LT",
                ClickCmd = new RelayCommand( _ => ShowInsightDlg())
            };
            ButtonList.Add(InsightButton);

            // Remove only possible in same session (on the same machine)
            if (IsSameSession()
                 && ThreatScanSettings.Current.WasRepDbAvailableDuringScan
                 && ThreatScanSettings.Current.WasSmrAvailable)
            {
                RemoveButton = new ThreatListButton
                {
                    Label = "RemoveThreat_LT",
                    ImageSource = "/SharedUi3;component/Images/delete.png",
                    ToolTip = "RemoveThreatTip_LT",
                    ClickCmd = new RelayCommand( _ => RemoveItems())
                };
                ButtonList.Add(RemoveButton);
            }

            // Nothing to be done for the filter but ask for a dialog
            ButtonList.Add(new ThreatListButton
            {
                Label = "Filter_LT",
                ImageSource = "/SharedUi3;component/Images/Filter_32.png",
                ClickCmd = new RelayCommand(_ => ShowFilterDlg())
            });

            // The property setter is private and does not notify, so the change is raised by hand
            // after the list is filled.
            OnPropertyChanged("ButtonList");
        }


        #region Remove and Copy actions
        /// <summary>
        /// Warns the user one last time before forever removing 
        /// the files that would not have any more copies if removed.
        /// Is only called when dealing with selected items.
        /// </summary>
        /// <returns>true if the actions should procede with the removal</returns>
        private bool PromptCopyItems()
        {
            // Collects selected displayed items that can be copied but have not been copied yet;
            // only these trigger the warning.
            var noCopyItems = new List<CombinedSmrItem>();
            foreach (var item in DisplayList)
            {
                if (item.IsSelected && item.CanCopy && !item.IsCopied)
                    noCopyItems.Add(item);
            }

            if (noCopyItems.Count == 0)
                return true;

            // Three choices: copy first, remove anyway, or cancel. Copying returns CopyFiles'
            // result, which is false when the user dismisses the folder browser, so removal stops.
            // Cancel and any other answer also return false.
            switch (LtMessageBox.Show("TAS_RemoveWithoutCopyWarning_LT", UiNames.ThisApp, "CopyThenRemove_LT", "RemoveWithoutCopying_LT", "Cancel_LT")) 
            {
                case "CopyThenRemove_LT":
                    return CopyFiles(noCopyItems);

                case "RemoveWithoutCopying_LT":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the given Items to the chosen folder.
        /// If no Items are given all the list elements are copied.
        /// </summary>
        /// <param name="files"></param>
        /// <returns>whether any items were copied.</returns>
        private bool CopyFiles(IEnumerable<CombinedSmrItem> files = null)
        {
            // If no Items are given copy all part of the list
            if (files == null)
                files = DisplayList;

            // Check for a proper folder to move to
            string DestFolder = null;
            // DestFolder receives the translated prompt text shown by the folder browser, not a
            // path.
            using (var db = App.Current.OpenDbLang(TranslationContext.CurrentPerson)) 
                DestFolder = "SelectFolderCopiedTo_LT".Translate();

            string DestDir = SdFolderBrowserDialog.ShowDialog(DestFolder);
            // An empty or null result means the user cancelled the browser, so nothing is copied.
            if (string.IsNullOrEmpty(DestDir))
                return false;

            // Create the directory if needed
            if (!SdPath.CreateDirPath(DestDir))
            {
                LtMessageBox.Show(LtString.Format("UnableToCreateFolderX_LT", DestDir), null);
                return false;
            }


            // Copy them off
            var context = new QuickProgressVM<List<KeyValuePair<string, string>>>("CopyingFilesDots_LT", 
                (BackgroundWorker bw) => DoCopy(DestDir, files, bw), null);
            context.ShowDialog();

            new CopyResultVM(context.Result).ShowDialog();
            return true;
        }

        /// <summary>
        /// Copies items to a folder  
        /// </summary>
        /// <param name="destfolder"></param>
        /// <param name="itemlist"></param>
        /// <param name="worker"></param>
        /// <returns>A list of items that can be used by pass/fail copy done</returns>
        private List<KeyValuePair<string, string>> DoCopy(string destfolder, IEnumerable<CombinedSmrItem> itemlist, BackgroundWorker worker)
        {
            // The items are passed on as a sequence of SmrItem through EnumerableConverter,
            // together with the threat scan copy type.
            var copy = new CopyFiles { Worker = worker };
            return copy.CopyItems(destfolder,
                                            new EnumerableConverter<CombinedSmrItem, SmrItem>(itemlist),
                                            UiActionCopy.CopyType.ThreatScan);
        }
        #endregion



        /// <summary>
        /// Shows the cloud insight details on the selected items.
        /// </summary>
        private void ShowInsightDlg()
        {
            // Requires at least one selected item, but hands the whole display list to the insight
            // dialog.
            if (_DisplayList.Exists((CombinedSmrItem item) => item.IsSelected))
            {
                var dlg = new ThreatInsightDlgVM(_DisplayList);
                dlg.ShowDialog();
            }
            else
                LtMessageBox.Show("NoItemsSelected_LT", null);

        }

        /// <summary>
        /// Gets from the box the the selected items are to be removed.  
        /// Only the selected items.  
        /// If there are items removed will prompt to restart.
        /// </summary>
        private void RemoveItems()
        {
            // A false answer from the copy prompt cancels the whole removal before the handler
            // runs.
            if (!PromptCopyItems())
                return;
            
            bool rebootNeeded = false;
            // The handler works on the display list and reports through the out flag whether a
            // restart is needed.
            new ThreatListRemoveHandler(DisplayList).Run(out rebootNeeded);
            if (rebootNeeded)
            {
                // When the non-blocking reboot request is accepted, the application shuts down;
                // otherwise the user is told the reboot failed.
                if (AppUi.Current.EnableReboot(AppUi.RebootType.SmrThreatListRemoval, blocking: false))
                {
                    AppUi.Current.Shutdown();
                }
                else
                {
                    var UserMessage = LtString.Format("ThreatFailedReboot_LT", "Alvovio Diagnostic Tool");
                    LtMessageBox.Show(UserMessage, null);
                }
            }
        }

        /// <summary>
        /// Shows the Filter dialog.  
        /// </summary>
        private void ShowFilterDlg()
        {
            // The dialog gets all items and the current filter. Only an OK result copies its
            // settings into Filter and refilters, and score bound changes are raised because the
            // dialog may have moved them.
            var dlg = new ThreatItemFilterDlgVM(_AllItems, Filter);
            if (dlg.ShowDialog() == true)
            {
                dlg.SaveFilter(Filter);
                FilterItems();
                OnPropertyChanged("ExplicitLowScore");
                OnPropertyChanged("ExplicitHighScore");
            }
        }



        internal void DefinitionStatusClick()
        {
            // Builds a message box text in three parts. First comes the definitions version line,
            // or a no-definitions line. Then comes a line chosen by definitionStatus, and last a
            // fixed notice. Each piece is translated with the current iso code and the open
            // language database.
            var message = new StringBuilder();
            string iso = App.Current.Iso;
            LtStringEx text = null;
            using (var lang = App.Current.OpenDbLang(TranslationContext.CurrentPerson))
            {
                try
                {
                    string defVersion = "";
                    // An empty stored value counts as no version, just as a read that throws does,
                    // since the catch leaves the message empty.
                    using (var db = App.Current.Sdb.OpenDb())
                        defVersion = DbVar.Get<string>(db, "SpeDefVersion", string.Empty);

                    if (!string.IsNullOrEmpty(defVersion))
                    {
                        text = new LtStringEx("ThreatScanDefs_LT", defVersion);
                        text.SetTranslation(iso, lang);
                        message.AppendLine(text.Text);
                        message.AppendLine("");
                    }
                }
                catch (Exception) { }

                // An empty message here means no version was found, either because the value was
                // empty or because reading it threw.
                if (message.Length == 0)
                {
                    text = new LtStringEx("NoScanDefs_LT");
                    text.SetTranslation(iso, lang);
                    message.AppendLine(text.Text);
                }

                // Default gives the default line, Downloaded and Current share the current line,
                // and any other value, including the Unknown fallback from ReloadItems, gives the
                // download error line.
                switch (definitionStatus)
                {
                    case DefStatusType.Default:
                        text = new LtStringEx("DefaultDefs_LT");
                        break;
                    case DefStatusType.Downloaded:
                    case DefStatusType.Current:
                        text = new LtStringEx("CurrentDefs_LT");
                        break;
                    default:
                        text = new LtStringEx("DefsDlError_LT");
                        break;
                }
                text.SetTranslation(iso, lang);
                message.AppendLine(text.Text);
                message.AppendLine("");

                text = new LtStringEx("NotProdDefs_LT");
                text.SetTranslation(iso, lang);
                message.AppendLine(text.Text);

                // This last translated string is used as the message box title, not as body text.
                text = new LtStringEx("SyvenorSpeDefs_LT");
                text.SetTranslation(iso, lang);
                SdMessageBox.Show(message.ToString(), text.Text);
            }
        }

        // Called every time there is new data, or new SmrLpScanItems or SmrRemovedItems changes, ignore or dispute
        private void ReloadItems()
        {
            using (var db = App.Current.Sdb.OpenDb())
            {
                // Items and definition status are read in one database session; DefStatus gets the
                // single-word form of the status for display.
                _AllItems = CombinedSmrItem.LookupList(db);
                definitionStatus = DbVar.Get<DefStatusType>(db, "SpeDefStatus", DefStatusType.Unknown);
                DefStatus = SpeStatus.DefStatusTypeSingleWord(definitionStatus);
            }
            // Preselects every item whose status is Rejected, Fail or Threat and clears the
            // selection on all others, such as Approved, replacing any earlier selection on
            // reload.
            _AllItems.ForEach((CombinedSmrItem item) => {
                item.IsSelected = item.Status == SmrLpFileTbl.StatusType.Rejected
                                || item.Status == SmrLpFileTbl.StatusType.Fail
                                || item.Status == SmrLpFileTbl.StatusType.Threat;
            });
                        
            // Refiltering rebuilds the display list, counts, histogram and select-all state from
            // the reloaded items.
            FilterItems();
        }


        /// <summary>
        /// Updates the selecte all checkbox based on wheter an item was clicked
        /// </summary>
        /// <param name="item_checked">the clicked item was checked</param>
        internal void UpdateSelectAll(bool item_checked)
        { 
            // Seeds the scan with the clicked item's state so it can stop early. For example, a
            // checked click starts with has_selected true, and the first unselected item found
            // ends the loop with an indeterminate state.
            UpdateSelectAll(item_checked, !item_checked);
        }

        /// <summary>
        /// Scans the displayed items until both a selected and an unselected item are seen. Both
        /// seen gives null, and all selected gives true. None selected gives false. An empty list
        /// sees neither and ends as true, with the buttons disabled.
        /// </summary>
        private void UpdateSelectAll(bool has_selected_item = false, bool has_deselected_item = false)
        {
            foreach(var item in _DisplayList)
            {
                if (item.IsSelected)
                {
                    has_selected_item = true;
                    if (has_deselected_item)
                        break;
                }
                else
                {
                    has_deselected_item = true;
                    if (has_selected_item)
                        break;
                }
            }

            // Need the check mark to have 3 states, 'unchecked', 'checked', and 'indetermed'
            if (has_selected_item && has_deselected_item)
                _IsSelectAllChecked = null;
            else
                _IsSelectAllChecked = !has_deselected_item;

            // Buttons are enabled when at least one displayed item is selected.
            UpdateButtons(has_selected_item);
            OnPropertyChanged("IsSelectAllChecked");
        }

        /// <summary>
        /// Enables/disables buttons.  All or nothing.
        /// </summary>
        /// <param name="enable"></param>
        private void UpdateButtons(bool enable)
        {
            // Copy and Remove may not exist for this machine or session, so each button is checked
            // for null.
            if (CopyButton != null)
                CopyButton.IsEnabled = enable;
            if (InsightButton != null)
                InsightButton.IsEnabled = enable;
            if (RemoveButton != null)
                RemoveButton.IsEnabled = enable;
        }

        // Called when we get a mouse double-click on an SmrLpScanItem
        internal void OnItemClicked(object sender)
        {
            // Expects the double-clicked element to carry the item in its Tag; any other Tag opens
            // nothing.
            var panel = sender as System.Windows.FrameworkElement;
            CombinedSmrItem smrItem = panel.Tag as CombinedSmrItem;
            if (smrItem != null)
                new ThreatItemDetailsDlg(smrItem).ShowDialog();
        }

        // Called when the column header is clicked.
        // Rearranges the priority of sorting for quick sorting.
        // Also determines how the sorting order should be displayed
        internal GridViewColumnLT.SortOrder SortBy(string header_ltid)
        {
            // The select column has a header template and no id, so a null header is mapped to a
            // fixed key.
            if (header_ltid == null)
                header_ltid = "Check"; // This has no LTID because it has a header template.

            // First demote the old first place sort and its current direction
            int current_index = _SortOrder.IndexOf(header_ltid);
            if (current_index < 0)
            { // The item will be top of the pile
                _SortDirection[header_ltid] = GridViewColumnLT.SortOrder.Ascending;
                _SortOrder.Insert(0, header_ltid);
            }
            else if (current_index == 0)
            { // The item is already at the top of the pile so need to switch its sort
                var currentHeaders = new List<string>(_SortDirection.Keys);
                foreach (var h_ltid in currentHeaders)
                { // Switch all the directions, including the current one
                    var current_order = _SortDirection[h_ltid];
                    _SortDirection[h_ltid] = (current_order == GridViewColumnLT.SortOrder.Ascending) ? GridViewColumnLT.SortOrder.Descending : GridViewColumnLT.SortOrder.Ascending;
                }
            }
            else
            { // The item is not in the first place so demote the first place and pop this one up the pile
                _SortOrder.RemoveAt(current_index);
                _SortOrder.Insert(0, header_ltid);
                _SortDirection[header_ltid] = GridViewColumnLT.SortOrder.Ascending;
            }

            SortDisplayItems();

            // Returns the clicked column's direction so the header can show the matching
            // indicator.
            return _SortDirection[header_ltid];
        }

        private void SortDisplayItems()
        {
            // Reorders _DisplayList with the Sort helper and the current priority list; this does
            // not refilter.
            if (_SortOrder.Count > 0)
                _DisplayList.Sort((a, b) => Compare(a, b));
        }

        private int Compare(CombinedSmrItem a, CombinedSmrItem b)
        {
            // Walks the columns in priority order; the first non-zero comparison decides and is
            // negated for a descending column. Items equal on every column compare as 0.
            foreach (var column in _SortOrder)
            {
                int comparison = Compare(column, a, b);
                if (comparison != 0)
                {
                    if (_SortDirection[column] == GridViewColumnLT.SortOrder.Descending)
                        return (-comparison);
                    else
                        return comparison;
                }
            }

            return 0;
        }

        private int Compare(String column, CombinedSmrItem a, CombinedSmrItem b)
        {
            // Booleans compare false before true, so the check column ascending lists unselected
            // items first. Score compares numerically, and the text columns compare the displayed
            // text culture-invariantly, ignoring case. An unknown header compares as equal.
            switch (column)
            {
                case "Check":           return a.IsSelected.CompareTo(b.IsSelected);
                case "Score_LT":        return a.Score.CompareTo(b.Score);

                case "ThreatItem_LT":   return String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
                case "Type_LT":         return String.Compare(a.Type.Text, b.Type.Text, StringComparison.InvariantCultureIgnoreCase);
                case "Status_LT":       return String.Compare(a.StatusStr.Text, b.StatusStr.Text, StringComparison.InvariantCultureIgnoreCase);
                case "Recommendation_LT": return String.Compare(a.RecommendStr.Text, b.RecommendStr.Text, StringComparison.InvariantCultureIgnoreCase);
            }
            return 0;
        }
        #region Filter and Sorting

        /// <summary>
        /// Filters the `_AllItems`  to create the `DisplayList`.
        /// </summary>
        internal void FilterItems()
        {
            // A nested call made while filtering returns immediately, so change events raised
            // below cannot restart the pass.
            if (_filtering)
                return;

            _filtering = true;

            // Count up the colors before we filter by color.

            int CountGood = 0, CountWarning = 0, CountBad = 0; // Used for display only
            _FilteredItems = new List<CombinedSmrItem>();
            var _AllScoreFilteredItems = new List<CombinedSmrItem>();
            foreach (var item in _AllItems)
            {
                // Filter 
                bool matchesScore, matchesCustom;
                // Matches reports the overall result plus its score and custom parts. Only the
                // overall result decides display, the score part feeds the histogram, and the
                // custom part feeds the status counts.
                if (Filter.Matches(item, out matchesScore, out matchesCustom))
                    _FilteredItems.Add(item);

                // Count based on score and not matching the custom filter
                if (matchesScore) 
                    _AllScoreFilteredItems.Add(item);
                if (matchesCustom)
                {
                    // Approved counts as good, Fail and Threat as investigate, and Rejected as
                    // bad; any other status is not counted.
                    switch (item.Status)
                    {
                        case SmrLpFileTbl.StatusType.Approved: CountGood++; break;
                        case SmrLpFileTbl.StatusType.Fail:
                        case SmrLpFileTbl.StatusType.Threat: CountWarning++; break;
                        case SmrLpFileTbl.StatusType.Rejected: CountBad++; break;
                    }
                }
            }

            // Sort the filtered items
            var filteredItemsList = new ObservableCollection<CombinedSmrItem>(_FilteredItems);
            // The new collection is sorted before it is assigned, so the grid receives it already
            // in order.
            if (_SortOrder.Count > 0)
                filteredItemsList.Sort((a, b) => Compare(a, b));

            // Update the UI elements flagged with the property changed
            DisplayList = filteredItemsList;

            // The histogram is rebuilt before the counts are assigned; both come from this same
            // pass.
            UpdateFilterCounts(_AllScoreFilteredItems);
            BadCount = CountBad;
            InvestigateCount = CountWarning;
            GoodCount = CountGood;

            // This helps clean up the 'Select all' check mark state 
            UpdateSelectAll(false, false);

            // Raised because the filter dialog may have changed the underlying flags without going
            // through these setters.
            OnPropertyChanged("ShowGoodItems");
            OnPropertyChanged("ShowInvestigateItems");
            OnPropertyChanged("ShowBadItems");
            UpdateIsoText();

            _filtering = false;
        }

        /// <summary>
        /// Updates the string with new ltid and updates for language change.
        /// </summary>
        /// <param name="to_update">the LtString to update</param>
        /// <param name="new_value">the things to count</param>
        /// <returns>the string updated for the right language</returns>
        private LtString UpdateString(ref LtString to_update, string new_value)
        {
            // The cached string is kept while its id equals the new value. Otherwise it is
            // replaced and translated, and a failed translation is swallowed, which leaves the
            // new, untranslated string in place.
            if (to_update == null || to_update.Id != new_value)
            {
                to_update = new_value;
                try
                {
                    using (var lang = Globals.UiSdb.Current.OpenDbLang(Alvovio.Diag.Framework.TranslationContext.CurrentPerson))
                        to_update.SetTranslation(Alvovio.Help.UiProperties.Current.Iso, lang);
                }
                catch { }

            }
            return to_update;
        }
        #endregion

        /// <summary>
        /// Used by the histogram to keep track of all the score, at once
        /// </summary>
        /// <param name="_AllScoreFilteredItems"> things to filter </param>
        private void UpdateFilterCounts(List<CombinedSmrItem> _AllScoreFilteredItems)
        {
            int maxValue = int.MinValue;
            int minValue = int.MaxValue;

            // Buckets score-matching items by exact score, e.g. scores -5 Approved, -5 Rejected
            // and 10 Threat give {-5: good 1, bad 1; 10: warning 1}.
            var newgraph = new SortedDictionary<int, StatusCounts>();

            foreach (var item in _AllScoreFilteredItems)
            {
                int tempScore = item.Score;
                minValue = Math.Min(minValue, tempScore);
                maxValue = Math.Max(maxValue, tempScore);

                StatusCounts repTypeCount = null;
                int score = tempScore;
                if (!newgraph.TryGetValue(score, out repTypeCount))
                {
                    repTypeCount = new StatusCounts();
                    newgraph[score] = repTypeCount;
                }

                // Uses the same status-to-color mapping as the counts in FilterItems; statuses
                // outside these four add nothing but still create their score bucket.
                switch (item.Status)
                {
                    case SmrLpFileTbl.StatusType.Approved: repTypeCount.CountGood++; break;
                    case SmrLpFileTbl.StatusType.Rejected: repTypeCount.CountBad++; break;
                    case SmrLpFileTbl.StatusType.Fail:
                    case SmrLpFileTbl.StatusType.Threat: repTypeCount.CountWarning++; break;
                }
            }
            // Assigning through the property raises the change so the histogram redraws from the
            // new dictionary.
            this.QuickFilterScores = newgraph;
        }

        // __________________________________________ COPY TO CLIPBOARD
        /// <summary>
        /// Copy list to clipboard.
        /// </summary>
        private void CopyListToClipboard()
        {
            // Starts with the list control's tab-separated header row, then adds one line for each
            // item in the control, in its shown order, whether selected or not.
            StringBuilder builder = View.detectedRisksList.GetTabDelimitedHeaders();

            foreach (var selectedItem in View.detectedRisksList.Items)
            {
                var item = selectedItem as CombinedSmrItem;
                if (item != null)
                {
                    // The fields are always written as score, name, type, status and
                    // recommendation, so this order has to match the headers the control produces.
                    builder.AppendLine(item.Score.ToString() + "\t" + item.Name + "\t" + item.Type.Text + "\t" + item.StatusStr.Text + "\t" + item.RecommendStr.Text);
                }
            }

            // Placed on the clipboard as Unicode text.
            SdClipboard.SetData(System.Windows.DataFormats.UnicodeText, builder.ToString());
        }
    }

    
    /// <summary>
    /// Bindable description of one right-hand action button. Only IsEnabled raises change
    /// notification, and the other properties are set once when InitButtons creates the button.
    /// </summary>
    [Localize]
    public class ThreatListButton : NotifyPropertyChanged
    {
        public ICommand ClickCmd { get; set; }

        public LtString ToolTip { get; set; }
        public string ImageSource { get; set; }

        public LtString Label { get; set; }

        private bool _IsEnabled = true;
        /// <summary>
        /// True to enable button, false to gray out.  By default true.
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
