/*
 * Backs the SMR scan results page. Once Created fires, it copies the home page button's display
 * list into SmrItemList. It also exposes localized label ids and handles the definitions info box,
 * the filter dialog, check-box selection, copying to a folder, and removal. Removal first saves
 * undo information for every selected item and then marks the removable ones. After that it hands
 * the scan's program list to RemovePrograms, enables an SPE reboot and leaves the home page with a
 * Remediation result. SpeReportUiScanViewModel builds its list from the report database instead
 * and keeps it across loaded events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3 {
    [Localize]
    public class SMRUiScanViewModel : UserControlViewModel<SMRUiScan> {
        /// <summary>
        /// The home view model is set only by the public constructor; Close, Exit and ButtonRemove
        /// call it, so they need that constructor.
        /// </summary>
        ISMRHomeViewModel _ISMRHomeViewModel;
        protected SMRHomePageButton SMRHomePageButton { get; private set; }
        [Localize]
        public ObservableCollection<SmrItem> SmrItemList { get; private set; }
        public virtual bool IsDisplayedDefintions { get { return true; } }
        // the scan window shows the definitions and its Done button; the report pages' view models do not
        public bool IsVisibleDefinitions { get { return true; } }
        public bool IsVisibleCancelButton { get { return true; } }
        public virtual bool IsVisibleCopyButton { get { return true; } }

        public LtString RemoveButtonText { get; set; }
        public virtual bool IsVisibleRemoveButton { get { return true; } }

        /// <summary>
        /// Scans the whole list on each read. Change notification comes only from SmrItemCheck, so
        /// any code that changes IsSelected must call it for bindings to update.
        /// </summary>
        public bool AreAnyItemsChecked {
            get {
                if (SmrItemList != null) {
                    foreach (var item in SmrItemList) {
                        if (item.IsSelected) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        public bool IsCheckboxDisplayed { get { return true; } }

        public LtString DefStatus { get; set; }
        public string SMRDllVersion { get { return GetSmrVersion.SmrDllVersion; } }


        public LtString ScanCompletedStr { get; set; }
        public LtString FilterDisplayStr { get; set; }
        public LtString DefinitionsStr { get; set; }
        public LtString SMRVersionStr { get; set; }
        public LtString RiskStr { get; set; }
        public LtString TypeStr { get; set; }
        public LtString StatusStr { get; set; }
        public LtString RecommendationStr { get; set; }
        public LtString CopyFilesStr { get; set; }
        public LtString DoneStr { get; set; }


        /// <summary>
        /// Only assigns the label ids; the list, the button and the home view model stay null.
        /// </summary>
        protected SMRUiScanViewModel() {
            Init();
        }

        /// <summary>
        /// An empty collection is created so bindings have a list before Created fires and
        /// DisplayList fills it. The DLL version is collected here so SMRDllVersion can return it.
        /// </summary>
        public SMRUiScanViewModel(ISMRHomeViewModel iSMRHomeViewModel, SMRHomePageButton sMRHomePageButton) {
            Init();
            this._ISMRHomeViewModel = iSMRHomeViewModel;
            SMRHomePageButton = sMRHomePageButton;
            this.SmrItemList = new ObservableCollection<SmrItem>();
            GetSmrVersion.CollectSmrDllVersion();

            this.Created += SMRUiScanViewModel_Created;
        }

        /// <summary>
        /// Each label is assigned a text id as a string; translation of these ids happens
        /// elsewhere.
        /// </summary>
        private void Init() {
            this.ScanCompletedStr = "ScanCompleted_LT";
            this.FilterDisplayStr = "FilterDisplay_LT";
            this.DefinitionsStr = "Definitions_LT";
            this.SMRVersionStr = "SMRVersion_LT";
            this.RiskStr = "Risk_LT";
            this.TypeStr = "Type_LT";
            this.StatusStr = "Status_LT";
            this.RecommendationStr = "Recommendation_LT";
            this.CopyFilesStr = "CopyFiles_LT";
            this.DoneStr = "Done_LT";
            this.RemoveButtonText = "Remove_LT";
        }

        private void SMRUiScanViewModel_Created(object sender, object eventArgs) {
            DisplayList();
        }

        /// <summary>
        /// Builds a new collection instead of changing the old one, so the "SmrItemList" change has
        /// to be raised by hand for bound views to pick up the new instance.
        /// </summary>
        private void DisplayList() {
            SmrScanBase.ClearDuplicateSPEDataOnDisplay();
            DefStatus = SpeStatus.DefStatusTypeSingleWord(SMRHomePageButton.SmrScan.Smr.DefStatus);
            this.SmrItemList = new ObservableCollection<SmrItem>(SMRHomePageButton.DisplayList);
            UpdateIsoText();
            OnPropertyChanged("SmrItemList");
        }

        public void Close() {
            _ISMRHomeViewModel.ExitHome(FinalResultType.Cancel);
        }

        public void Exit(FinalResultType finalResult) {
            _ISMRHomeViewModel.ExitHome(finalResult);
        }


        /// <summary>
        /// Builds one message box text in this order: build date and sequence number, or a
        /// no-definitions line; a line for the definitions status; then a not-production line. Each
        /// string is translated with the current ISO language from the language database, which
        /// stays open for the whole method. The definitions object is disposed in finally even when
        /// reading it throws.
        /// </summary>
        public void DefinitionClick() {
            StringBuilder sb = new StringBuilder();
            SmrDefinitions def = null;
            string iso = App.Current.Iso;
            LtStringEx LtStr = null;
            using (var dbLang = App.Current.OpenDbLang())
            {
                try {
                    def = SMRHomePageButton.SmrScan.Smr.GetDefinitions("");
                    var buildDate = def.BuildDate;

                    LtStr = new LtStringEx("ScanDefs_LT", def.BuildDate.ToShortDateString(), def.SequenceNumber.ToString());
                    LtStr.SetTranslation(iso, dbLang);
                    sb.AppendLine(LtStr.Text);
                    sb.AppendLine("");
                }
                catch (System.Exception) { }
                finally {
                    if (def != null)
                        def.Dispose();
                }

                // The builder is empty only when the try block threw before appending, because any
                // exception there is swallowed.
                if (sb.Length == 0) {
                    LtStr = new LtStringEx("NoScanDefs_LT");
                    LtStr.SetTranslation(iso, dbLang);
                    sb.AppendLine(LtStr.Text);
                }

                // Default maps to DefaultDefs_LT, Failover and Overdue both map to CurrentDefs_LT,
                // and any other status maps to DefsDlError_LT.
                switch (SMRHomePageButton.SmrScan.Smr.DefStatus) {
                    case Framework.Win.SMR.Smr.DefStatusType.Default:
                        LtStr = new LtStringEx("DefaultDefs_LT");
                        break;
                    case Framework.Win.SMR.Smr.DefStatusType.Failover: // fall through
                    case Framework.Win.SMR.Smr.DefStatusType.Overdue:
                        LtStr = new LtStringEx("CurrentDefs_LT");
                        break;
                    default:
                        LtStr = new LtStringEx("DefsDlError_LT");
                        break;
                }

                LtStr.SetTranslation(iso, dbLang);
                sb.AppendLine(LtStr.Text);
                sb.AppendLine("");
                LtStr = new LtStringEx("NotProdDefs_LT");
                LtStr.SetTranslation(iso, dbLang);
                sb.AppendLine(LtStr.Text);

                LtStr = new LtStringEx("SyvenorSpeDefs_LT");
                LtStr.SetTranslation(iso, dbLang);
                SdMessageBox.Show(sb.ToString(), LtStr.Text);
            }
        }

        /// <summary>
        /// The dialog works on the button's filter set. The list is rebuilt only when the dialog
        /// returns true; false or null leaves it unchanged.
        /// </summary>
        public void FilterClick() {
            var showDlg = new SMRUiFilterViewModel(SMRHomePageButton.SmrItemFilters, false).ShowDialog();
            if (showDlg.GetValueOrDefault() && showDlg.HasValue) {
                DisplayList();
            }
        }

        /// <summary>
        /// Sets every item before raising a single notification for AreAnyItemsChecked.
        /// </summary>
        public void AllRiskCheckClicked(bool isChecked) {
            foreach (SmrItem item in SmrItemList) {
                item.IsSelected = isChecked;
            }
            SmrItemCheck();
        }

        public void SmrItemCheck() {
            OnPropertyChanged("AreAnyItemsChecked");
        }

        private struct CopyItem {
            public string Name;
            public string FilePath;
            public long ByteLength;

            public CopyItem(string name, string filePath, long byteLength) {
                this.Name = name;
                this.FilePath = filePath;
                this.ByteLength = byteLength;
            }
        }

        /// <summary>
        /// Nothing is copied if the folder dialog returns null or empty, or if the folder can't be
        /// created. Otherwise the list is passed to CopyItems in per-registration mode and the
        /// results are shown in a dialog.
        /// </summary>
        public void ButtonCopy() {
               string selectedPath = SdFolderBrowserDialog.ShowDialog(LtStringEx.Translate("SelectFolder_LT", null, null), null);
               if (!string.IsNullOrEmpty(selectedPath) && SdPath.CreateDirPath(selectedPath)) {
                   var copyResults = new CopyFiles().CopyItems(selectedPath, SmrItemList, UiActionCopy.CopyType.PerRegistration);
                   new CopyResultVM(copyResults).ShowDialog();
           }
        }

        /// <summary>
        /// Returns false for the three DigSig program types and true for every other type.
        /// </summary>
        private bool CanCopy(Framework.Win.SMR.ProgramType programType) {
            switch (programType) {
                case ProgramType.DigSig_Cryptography:
                case ProgramType.DigSig_Embedded:
                case ProgramType.DigSig_HashStr:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Every item is cast to SpeSmrItem. A selected item with disposition AvsCheck or
        /// AvcCallFamily is not removed here and its name goes into a comma-separated list. If only
        /// such items are selected, a can't-repair message ends the method. If they are mixed with
        /// others, the user must answer Yes to go on. For example, selecting A (AvsCheck) and B
        /// (another disposition) lists "A"; Yes and then Yes at the reboot prompt marks only B as
        /// Remove, which gives a count of 1.
        /// </summary>
        public virtual void ButtonRemove() {
            bool selectionRequiredReboot = false, selectionDidNotRequireReboot = false;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (SmrItem item in SmrItemList) {
                if (item.IsSelected) {
                    if ((item as SpeSmrItem).SmrProgram.Disposition == ProgramDisposition.AvsCheck
                        || (item as SpeSmrItem).SmrProgram.Disposition == ProgramDisposition.AvcCallFamily) {
                        selectionRequiredReboot = true;
                        sb.AppendDelimited(item.Name, ", ");
                    }
                    else {
                        selectionDidNotRequireReboot = true;
                    }
                }
            }
            // With nothing selected both flags are false, so control falls straight through to the
            // reboot prompt with a count of 0.
            if (selectionRequiredReboot && !selectionDidNotRequireReboot) {
                LtMessageBox.Show(LtString.Format("CantRepair_LT", Environment.NewLine, sb.ToString()), null);
                return;
            }
            if (selectionRequiredReboot && selectionDidNotRequireReboot) {
                if (LtMessageBox.Show(LtString.Format("CanCantRepair_LT", Environment.NewLine, sb.ToString()), "RemoveRisks_LT"
                      , System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No) {
                    return;
                }
            }
            if (LtMessageBox.Show(LtString.Format("RebootToRemove_LT", Environment.NewLine), "RemoveRisks_LT"
                  , System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes) {
                // SaveHistory has to run first. It marks every selected item SaveUndoInfo and
                // writes the undo file, and then the loop below overwrites the mark with Remove
                // for the removable items.
                SaveHistory();
                int programCnt = 0;
                // Only removable items get Remove here; the others keep SaveUndoInfo from
                // SaveHistory.
                foreach (SmrItem item in SmrItemList) {
                    if (item.IsSelected && (item as SpeSmrItem).SmrProgram.Disposition != ProgramDisposition.AvsCheck
                        && (item as SpeSmrItem).SmrProgram.Disposition != ProgramDisposition.AvcCallFamily) {
                        (item as SpeSmrItem).SmrProgram.Action = SmrAction.Remove;
                        programCnt++;
                    }
                }
                // The ping reports how many programs were marked Remove.
                JsonPing.Send(UiActionRemove.Create(UiActionRemove.Type.StartRemove, programCnt));

                SMRHomePageButton.SmrScan.Smr.RemovePrograms(SMRHomePageButton.SmrScan.SmrProgramList);
                AppUi.Current.EnableReboot(AppUi.RebootType.SPE, false);
                _ISMRHomeViewModel.ExitHome(FinalResultType.Remediation); // dismiss dialog
            }
        }

        /// <summary>
        /// The number of selected items is passed into the history file name.
        /// </summary>
        private void SaveHistory() {
            int saveCnt = 0;
            foreach (SmrItem item in SmrItemList) {
                if (item.IsSelected) {
                    (item as SpeSmrItem).SmrProgram.Action = SmrAction.SaveUndoInfo;
                    saveCnt++;
                }
            }
            SMRHomePageButton.SmrScan.Smr.SaveUndoInfo(SMRHomePageButton.SmrScan.SmrProgramList
                , GetHistoryFile(saveCnt));
        }

        /// <summary>
        /// Builds remediate_&lt;date&gt;_&lt;time&gt;_r&lt;count&gt;.dat inside the SPE history
        /// folder, creating the folder if needed and using the local short date and time. If the
        /// folder can't be created, a message is shown and an empty path is returned, which
        /// SaveUndoInfo then receives.
        /// </summary>
        private string GetHistoryFile(int saveCnt) {
            string folderPath = GlobalSmr.GetSpeHistoryFolder();
            if (SdPath.CreateDirPath(folderPath)) {
                DateTime localDT = DateTime.Now;
                return System.IO.Path.Combine(folderPath
                    , string.Format("remediate_{0}_{1}_r{2}.dat", ConvertTimeStr(localDT.ToShortDateString())
                        , ConvertTimeStr(localDT.ToShortTimeString()), saveCnt));
            }
            LtMessageBox.Show(LtString.Format("UnableToCreateDir_LT", folderPath), null);
            return string.Empty;
        }

        /// <summary>
        /// Only slash, colon and space become underscores; for example, "10:30 AM" becomes
        /// "10_30_AM". Other separators a culture may use are kept.
        /// </summary>
        private string ConvertTimeStr(string str) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(str);
            sb.Replace('/', '_');
            sb.Replace(':', '_');
            sb.Replace(' ', '_');
            return sb.ToString();
        }
    }

    /// <summary>
    /// Report view of SPE results. The copy button shows only when the Sdb's FileNameOriginal is
    /// null or empty.
    /// </summary>
    [Localize]
    public class SpeReportUiScanViewModel : SMRUiScanViewModelBase {
        List<SmrItem> _SmrItemList;
        bool _IsVisibleCopyButton;
        public override bool IsVisibleCopyButton { get { return _IsVisibleCopyButton; } }

        public SpeReportUiScanViewModel(SMRUiScan sMRUiScan)
            : base(sMRUiScan) {
            _IsVisibleCopyButton = string.IsNullOrEmpty(App.Current.Sdb.FileNameOriginal);
        }

        /// <summary>
        /// On a loaded event the list built earlier is returned unchanged. Otherwise the filter
        /// counts are reset and every file in the database is counted, including files the filters
        /// then hide, but only files that pass the filters are listed.
        /// </summary>
        protected override List<SmrItem> CreateDisplayList(bool isLoadedEvent) {
            if (isLoadedEvent && _SmrItemList != null)
                return _SmrItemList; // file already read so keep display as is.
            
            _SmrItemList = new List<SmrItem>();

            SmrItemFilters.ResetFilterCounts(); // reset
            using (var db = App.Current.Sdb.OpenDb()) {
                foreach (var smrFile in SmrFile.LookupListSorted(db)) {
                    SmrItemFilters.AddFilterCounts(smrFile.SmrType, smrFile.Status);
                    if (SmrItemFilters.IsSmrProgramDisplayed(smrFile.SmrType, smrFile.Status)) {
                        _SmrItemList.Add(new SpeDbSmrItem(smrFile));
                    }
                }
            }
            return _SmrItemList;
        }
    }
}
