/*
 * Drives the restore window for one previous session. The constructor starts a BackgroundWorker
 * that deserializes the session file into an SmrProgramList; on completion, each program is
 * wrapped in a CombinedSmrItem for display, or the failure is reported and the window closes.
 * Restoring asks for confirmation, turns each item's selection into a RESTORE or NONE action on
 * its program and restores that same list. Both steps run between ThreatScan.BeginSmrWpp and
 * EndSmrWpp and share ThreatScan.Current.OperationErrors, which is cleared before each step and
 * shown after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework.Language;
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Help;
using Alvovio.Diag.Smr;
using System.Windows.Forms;
using System.Windows.Input;
namespace Alvovio.Diag.Ui.Net3 {
    [Localize]
    class ThreatRestoreFilesVM : WindowViewModel<ThreatRestoreFiles > {
        public void InitStrings() {
            View.Title = UiNames.ThisApp;
        }
        public ICommand RestoreCmd {
            get {
                return new RelayCommand((o) => {
                    PromptRestoreItems();
                });
            }
        }
        [Localize]
        public ObservableCollection<CombinedSmrItem> DisplayItems {
            get { return _DisplayItems; }
            set {
                _DisplayItems  = value; 
                OnPropertyChanged("DisplayItems");
            }
        }
        private ObservableCollection<CombinedSmrItem> _DisplayItems = new ObservableCollection<CombinedSmrItem>();

        /// <summary>
        /// Null until loading succeeds; PromptRestoreItems hands this same list to RestorePrograms
        /// after setting the actions.
        /// </summary>
        SmrProgramList _Programs;
        ThreatPreviousSession _Session;

        public ThreatRestoreFilesVM(ThreatPreviousSession session) {
            _Session = session;
            InitStrings();
            // Runs while DisplayItems is still empty, so no item is changed here.
            IsSelectAllChecked = false;
            LoadItems(session.SessionFilePath);
        }

        private void PromptRestoreItems() {
            if (LtMessageBox.Show("ThreatRestoreWarning_LT", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes) {
                ThreatScan.BeginSmrWpp("RestorePrograms");
                try {
                    foreach (CombinedSmrItem item in DisplayItems) {
                        // Every item gets an action, so unchecked items are set to NONE rather
                        // than keeping an earlier one.
                        item.SmrProgram.Action = item.IsSelected ? SmrAction.RESTORE : SmrAction.NONE;
                    }
                    try {
                        // Cleared so that ShowRestoreErrors reports only this restore's errors.
                        ThreatScan.Current.OperationErrors.Clear();
                        ThreatScan.Current.Smr.RestorePrograms(_Programs);
                        ShowRestoreErrors();
                        // Reached only when RestorePrograms returns; after an exception the prompt
                        // is shown and the window stays open.
                        CloseWindow();
                    } catch (Exception e) {
                        ShowExceptionPrompt("ThreatRestoreCannotRestore_LT", e);
                    }
                } finally {
                    // EndSmrWpp runs even when the restore or a prompt throws.
                    ThreatScan.EndSmrWpp();
                }
            }
        }

        private void LoadItems(string path) {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DeserializeItems);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(LoadDeserializedItems);
            // The path reaches DeserializeItems as e.Argument; RunWorkerCompleted is raised
            // through the starting thread's synchronization context, so LoadDeserializedItems can
            // update bound properties.
            worker.RunWorkerAsync(path);
        }

        public bool IsLoaded { get { return _IsLoaded; } set { _IsLoaded = value;  OnPropertyChanged("IsLoaded"); } }
        private bool _IsLoaded = false;

        private void LoadDeserializedItems(object sender, RunWorkerCompletedEventArgs e) {
            // Set before the result is checked, so loading also ends on failure.
            IsLoaded = true;
            // DeserializeItems stores either the program list or the caught exception in Result,
            // and this type test picks the path.
            if (e.Result is SmrProgramList) {
                _Programs = e.Result as SmrProgramList;
                ObservableCollection<CombinedSmrItem> items = new ObservableCollection<CombinedSmrItem>();
                foreach (SmrProgram p in _Programs) {
                    items.Add(new CombinedSmrItem(p));
                }
                // Replacing the whole collection raises one DisplayItems change instead of one per
                // item.
                DisplayItems = items;
                UpdateIsoText();
                ShowDeserializeErrors();
            } else {
                // The as-cast gives null for any other result, and ShowExceptionPrompt then shows
                // ltid alone.
                ShowExceptionPrompt("ThreatRestoreCannotLoadUndoInfo_LT", e.Result as Exception); 
                CloseWindow();
            }
        }

        private void ShowExceptionPrompt(string ltid, Exception ex) {
            string message = ltid;
            if (ex != null) {
                // Puts ltid and the exception text on separate lines.
                message = LtString.Format("{1}" + Environment.NewLine + "{2}", ltid, ex.Message);
            }
            LtMessageBox.Show(message);
        }

        private void ShowDeserializeErrors() {
            ShowErrors("ThreatRestoreCantLoadUndoItems_LT");
        }

        bool ShowErrors(string ltid) {
            List<KeyValuePair<string, string>> errors = ThreatScan.Current.OperationErrors;
            // Returns true only when the errors were shown in a list dialog with a single Ok
            // button, which lets ShowRestoreErrors choose between that list and the success
            // message.
            if (errors.Count > 0) {
                FileListDialogVM svm = new FileListDialogVM(errors) { TopStr = ltid };
                svm.SetButtons("Ok_LT");
                svm.ShowDialog();
                return true;
            }
            return false;
        }

        private void ShowRestoreErrors() {
            if (!ShowErrors("ThreatRestoreCannotRestoreItems_LT")) {
                LtMessageBox.Show("ThreatRestoreItemsRestoredSuccessfully_LT");
            }
        }

        private void DeserializeItems(object sender, DoWorkEventArgs e) {
            ThreatScan.BeginSmrWpp("DeserializePrograms");
            try {
                try {
                    var scan = ThreatScan.Current;
                    // The restore Smr is created before scan.Smr is used, and deserializing errors
                    // gather in OperationErrors for ShowDeserializeErrors.
                    scan.CreateRestoreSmr();
                    scan.OperationErrors.Clear();
                    e.Result = scan.Smr.DeserializePrograms(e.Argument.ToString());
                } catch (Exception ex) {
                    // The exception is returned as the result instead of thrown, so the completed
                    // handler can report it.
                    e.Result = ex;
                }
            } finally {
                ThreatScan.EndSmrWpp();
            }
        }

        public bool? IsSelectAllChecked {
            get { return _IsSelectAllChecked; }
            set {
                _IsSelectAllChecked = value;
                OnPropertyChanged("IsSelectAllChecked");
                // Setting the flag pushes it to every item; null counts as false and clears them
                // all.
                foreach (var item in _DisplayItems) {
                    item.IsSelected = value ?? false;
                }
            }
        }
        private bool? _IsSelectAllChecked;

        internal void UpdateSelectAll(bool item_checked) {
            // The changed box's own state seeds the scan below.
            UpdateSelectAll(item_checked, !item_checked);
        }

        /// <summary>
        /// Scans until both a selected and a deselected item are seen. For example, after an
        /// uncheck (false, true), any selected item gives null (mixed), otherwise false; after a
        /// check (true, false), any unselected item gives null, otherwise true.
        /// </summary>
        private void UpdateSelectAll(bool has_selected_item = false, bool has_deselected_item = false) {
            foreach (var item in _DisplayItems) {
                if (item.IsSelected) {
                    has_selected_item = true;
                    if (has_deselected_item) {
                        break;
                    }
                } else {
                    has_deselected_item = true;
                    if (has_selected_item) {
                        break;
                    }
                }
            }
            if (has_selected_item && has_deselected_item) {
                // Writes the field rather than the property, so the items' selection is left
                // unchanged.
                _IsSelectAllChecked = null;
            } else {
                _IsSelectAllChecked = !has_deselected_item;
            }
            OnPropertyChanged("IsSelectAllChecked");
        }
    }
}
