/*
 * Removes the threat-scan items a user selected through the SMR layer, with confirmation dialogs,
 * an undo file and result dialogs. The constructor sorts the selected items into removable and
 * unrepairable lists. Run brackets DoRun with begin and end trace calls. DoRun builds the program
 * list, asks for confirmation, saves undo info, removes the programs and sends a ping with the
 * count. The shared Programs list and TemporaryProgramMap are filled only by BuildProgramList, so
 * SetProgramActions marks nothing before it has run. StatusCounts is a separate holder for summed
 * status tallies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.UI;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3
{
    class ThreatListRemoveHandler
    {
        /// <summary>
        /// Above this count (21 or more items), the confirmation dialog gets an extra warning
        /// bullet.
        /// </summary>
        private const int LargeNumberOfItemsThreshold = 20;

        /// <summary>
        /// Selected items that already carry an SmrProgram whose disposition is neither CantRemove
        /// nor NonRemovable.
        /// </summary>
        private List<CombinedSmrItem> SmrItems = new List<CombinedSmrItem>();
        /// <summary>
        /// Clones of selected items with no SmrProgram; BuildProgramList may attach a program to
        /// them by file path.
        /// </summary>
        private List<CombinedSmrItem> NonSmrItems = new List<CombinedSmrItem>();
        /// <summary>
        /// Selected items whose existing SmrProgram is CantRemove or NonRemovable; they are listed
        /// in the second confirmation and are never marked for removal.
        /// </summary>
        private List<CombinedSmrItem> UnrepairableSmrItems = new List<CombinedSmrItem>();
        /// <summary>
        /// Filled by BuildProgramList with the NonSmrItems whose file path matched no program
        /// target, so it is a subset of NonSmrItems.
        /// </summary>
        private List<CombinedSmrItem> UnrepairableNonSmrItems = new List<CombinedSmrItem>();
        /// <summary>
        /// Counts every selected item once; UnrepairableNonSmrItems is not added because its
        /// entries are already in NonSmrItems.
        /// </summary>
        private int TotalCount = 0;
        /// <summary>
        /// Number of programs marked for undo; it becomes the r-number in the history file name.
        /// </summary>
        private int SaveCount = 0;
        /// <summary>
        /// Selected items with status Good, counted whichever list they fall into.
        /// </summary>
        private int CountGood = 0;

        private SmrProgramList Programs;
        /// <summary>
        /// Maps a program Target to its program; SetProgramActions sets actions through this map,
        /// so the map must point at the programs held in Programs.
        /// </summary>
        private Dictionary<string, SmrProgram> TemporaryProgramMap = new Dictionary<string, SmrProgram>();

        public ThreatListRemoveHandler(IEnumerable<CombinedSmrItem> items)
        {
            PopulateItemLists(items);
        }

        public void Run(out bool reboot)
        {
            ThreatScan.BeginSmrWpp("RemovePrograms");
            DoRun(out reboot);
            ThreatScan.EndSmrWpp();
        }

        private void DoRun(out bool reboot)
        {
            // Stays false when the user cancels or declines to continue after an undo failure.
            reboot = false;
            
            BuildProgramList();

            if (!ConfirmRemoveRequest())
                return;

            if (!SaveUndoInfo())
                return;

            int cntRemoved;

            reboot = RemovePrograms(out cntRemoved);

            // cntRemoved is the number of programs marked for uninstall, not the number confirmed
            // removed.
            JsonPing.Send(UiActionRemove.Create(UiActionRemove.Type.ThreatScan, cntRemoved));
        }

        private void PopulateItemLists(IEnumerable<CombinedSmrItem> items)
        {
            foreach (CombinedSmrItem item in items)
            {
                // Unselected items are skipped entirely, including from CountGood.
                if (!item.IsSelected)
                    continue;

                if (item.Status == SmrLpFileTbl.StatusType.Good)
                    ++CountGood;

                if (item.SmrProgram != null)
                {
                    switch (item.SmrProgram.Disposition)
                    {
                        case ProgramDisposition.CantRemove:
                        case ProgramDisposition.NonRemovable:
                            UnrepairableSmrItems.Add(item);
                            break;

                        default:
                            SmrItems.Add(item);
                            break;
                    }
                }
                else
                    NonSmrItems.Add(item.Clone());
            }

            // For example, 3 unrepairable, 5 removable and 2 non-SMR items give a TotalCount of
            // 10.
            TotalCount = UnrepairableSmrItems.Count + SmrItems.Count + NonSmrItems.Count;
        }

        private void BuildProgramList()
        {
            try
            {
                // A fresh list is built from file paths only when non-SMR items exist; otherwise
                // the scan's own list is used as is.
                if (NonSmrItems.Count > 0)
                {
                    Programs = ThreatScan.Current.Smr.BuildProgramList(NonSmrItems.ConvertAll(item => item.FilePath));

                    // This first fill holds only the fresh programs, so each non-SMR item is
                    // matched by its FilePath against a new target.
                    foreach (SmrProgram program in Programs)
                        TemporaryProgramMap[program.Target] = program;

                    SmrProgram temporaryProgram;
                    foreach (CombinedSmrItem item in NonSmrItems)
                    {
                        if (item.SmrProgram == null)
                        {
                            if (TemporaryProgramMap.TryGetValue(item.FilePath, out temporaryProgram))
                                item.SmrProgram = temporaryProgram;
                            else
                                UnrepairableNonSmrItems.Add(item);
                        }
                    }

                    // The scan's list is merged in so that Programs also covers the programs of
                    // SmrItems.
                    Programs.Merge(ThreatScan.Current.SmrProgramList);
                }
                else
                    Programs = ThreatScan.Current.SmrProgramList;

                // The map is refilled from the final list; when two programs share a target, the
                // later one overwrites the earlier.
                foreach (SmrProgram program in Programs)
                    TemporaryProgramMap[program.Target] = program;
            }
            catch (Exception ex)
            {
                // The exception is reported and swallowed, and DoRun goes on to the confirmation
                // with whatever state was built.
                ex.ReportToUser();
            }
        }

        private bool ConfirmRemoveRequest()
        {
            // Singular or plural text is chosen from TotalCount, e.g. 1 gives the singular key.
            string str = TotalCount == 1 ? "RemoveConfirmationSingular_LT" : "RemoveConfirmationPlural_LT";
            string msg = LtString.Format(str, TotalCount);

            string optStr = TotalCount == 1 ? "RemoveConfirmation2Singular_LT" : "RemoveConfirmation2Plural_LT";
            // The reboot bullet is always shown; the other bullets depend on the counts.
            List<string> optStrs = new List<string> { "RemoveConfirmationReboot_LT" };

            if (TotalCount > LargeNumberOfItemsThreshold)
                optStrs.Add("RemoveConfirmationLargeNumber_LT");

            // A CountGood of 1 selects the singular text and 2 or more the plural; 0 adds nothing.
            if (CountGood > 1)
                optStrs.Add(LtString.Format("RemoveConfirmationGoodItems_LT", CountGood));
            else if (CountGood > 0)
                optStrs.Add(LtString.Format("RemoveConfirmationGoodItem_LT", CountGood));

            var bulletMsgBox = new BulletMessageBoxVM(msg, optStrs, optStr, new string[] { "Yes_LT", "No_LT" });
            bulletMsgBox.ShowDialog();

            // Result 1 counts as acceptance, and only then does the unrepairable-items dialog
            // appear, because of the short-circuit.
            if (bulletMsgBox.Result==1 && ConfirmRemoveUnrepairable())
                return true;

            return false;
        }

        private bool ConfirmRemoveUnrepairable()
        {
            // With no unrepairable items there is nothing to warn about, so no dialog is shown.
            if ((UnrepairableNonSmrItems.Count + UnrepairableSmrItems.Count) == 0)
                return true;

            List<KeyValuePair<string, string>> modelItems = new List<KeyValuePair<string, string>>();
            
            string inaccessibleText;
            string osProtectedText;
            string unrepairableText;
            // The three labels are translated once, inside a using block that disposes the
            // language database afterwards.
            using (var dbLang = App.Current.OpenDbLang(TranslationContext.Default))
            {
                inaccessibleText = LtStringEx.Translate("FileInaccessibleOrNotFound_LT", dbLang);
                osProtectedText = LtStringEx.Translate("FileIsOsProtected_LT", dbLang);
                unrepairableText = LtStringEx.Translate("FileIsSmrUnrepairable_LT", dbLang);
            }

            string target;
            foreach (CombinedSmrItem item in UnrepairableNonSmrItems)
            {
                target = item.FilePath;
                // An item without a file path is listed by its Name.
                if (string.IsNullOrEmpty(target))
                    target = item.Name;

                modelItems.Add(new KeyValuePair<string, string>(target, inaccessibleText));
            }

            bool osWarning = false;
            string str;
            foreach (CombinedSmrItem item in UnrepairableSmrItems)
            {
                target = item.FilePath;
                if (string.IsNullOrEmpty(target))
                    target = item.Name;

                str = item.IsProtected ? osProtectedText : unrepairableText;
                modelItems.Add(new KeyValuePair<string, string>(target, str));

                // One OS-protected item is enough to add the OS warning to the bottom text.
                osWarning |= item.IsProtected;
            }

            // When every selected item is unrepairable, nothing would remain to remove, so the "no
            // remaining items" text is used.
            string bottomStr = (modelItems.Count >= TotalCount) ? "ThreatRemoveNoRemainingItems_LT" : "ThreatRemoveRemainingItems_LT";

            if (osWarning)
                bottomStr = LtString.Format("{1}{2}{3}", "ThreatRemoveOsProtected_LT", Environment.NewLine, bottomStr);

            string[] buttons = { "Yes_LT", "No_LT" };
            int resultSuccessValue = 1;

            // In that case only Close is offered and success needs Result to equal int.MinValue,
            // so the method returns true only for that result.
            if (modelItems.Count >= TotalCount)
            {
                buttons = new string[] { "Close_LT" };
                resultSuccessValue = int.MinValue;
            }
        
            FileListDialogVM fileList = new FileListDialogVM(modelItems);
            fileList.TopStr = "FollowingFilesAreNotRepairable_LT";
            fileList.BottomStr = bottomStr;
            fileList.SetButtons(buttons);
            fileList.ShowDialog();

            return fileList.Result == resultSuccessValue;
        }

        private bool SaveUndoInfo()
        {
            // Marks the removable programs with the Undo action; the returned count goes into the
            // file name.
            SaveCount = SetProgramActions(SmrAction.Undo);

            string undofile;
            // MakeHistoryFilename returns false to abort, or true with a null name when the user
            // continues without an undo file.
            if (MakeHistoryFilename(SaveCount, out undofile))
            {
                if (undofile == null)
                    return true; // Not set to do an undo

                List<KeyValuePair<string, string>> errors = new List<KeyValuePair<string, string>>();
                
                try
                {
                    // Cleared first so that only errors from this save are copied afterwards.
                    ThreatScan.Current.OperationErrors.Clear();

                    ThreatScan.Current.Smr.SaveUndoInfo(Programs, undofile);

                    errors = new List<KeyValuePair<string, string>>(ThreatScan.Current.OperationErrors);
                }
                catch 
                {
                    errors.Clear();
                    // On an exception the user decides; answering No deletes the history file.
                    return ShowSaveError(undofile);
                }

                return ShowSaveErrors(errors, undofile);
            }

            return false;
        }

        /// <summary>
        /// Sets the given action on each mapped program of the removable and non-SMR items and
        /// returns how many got it; unmapped items and items without a program are skipped.
        /// </summary>
        private int SetProgramActions(SmrAction action)
        {
            int cntActions = 0;

            SmrProgram tempProgram;

            // Union drops duplicates under the item type's default equality.
            foreach (CombinedSmrItem item in SmrItems.Union(NonSmrItems))
            {
                if ((item.SmrProgram != null) && TemporaryProgramMap.TryGetValue(item.SmrProgram.Target, out tempProgram))
                {
                    switch (tempProgram.Disposition)
                    {
                        // These dispositions are reset to None, so they are neither saved for undo
                        // nor removed, even if a merged program changed its disposition.
                        case ProgramDisposition.CantRemove:
                        case ProgramDisposition.NonRemovable:
                            tempProgram.Action = SmrAction.None;
                            break;

                        default:
                            tempProgram.Action = action;
                            ++cntActions;
                            break;
                    }
                }
            }

            return cntActions;
        }

        private bool MakeHistoryFilename(int count, out string filename)
        {
            string guiPath = GlobalSmr.GetSpeHistoryFolder();

            if (SdPath.CreateDirPath(guiPath))
            {
                DateTime now = DateTime.Now;
                // Produces a name such as remediate_<date>_<time>_r5.dat, with separators replaced
                // by ConvertTimeStr; the date and time layout follow the current culture.
                filename = System.IO.Path.Combine(guiPath, string.Format("remediate_{0}_{1}_r{2}.dat", ConvertTimeStr(now.ToShortDateString()), ConvertTimeStr(now.ToShortTimeString()), count));
            }
            else
            {
                string msg = LtString.Format("ThreatRemoveUnableToCreateDir_LT", guiPath, "ThreatRemoveCantUndo_LT");

                DialogResult answer = LtMessageBox.Show(msg, MessageBoxButtons.YesNo);

                // A null name with a true return tells SaveUndoInfo to skip saving and continue.
                filename = null;
                return (answer == DialogResult.Yes);
            }

            return true;
        }

        private void DeleteHistoryFile(string filename)
        {
            // Only files whose path contains "remediate_" are deleted, and delete failures are
            // ignored.
            if (filename.Contains("remediate_"))
                try { System.IO.File.Delete(filename); }
                catch { }
        }

        /// <summary>
        /// Replaces slashes, colons and spaces with underscores, e.g. "1:05 PM" becomes "1_05_PM";
        /// other characters a culture may use are kept.
        /// </summary>
        private string ConvertTimeStr(string str)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(str);
            sb.Replace('/', '_');
            sb.Replace(':', '_');
            sb.Replace(' ', '_');
            return sb.ToString();
        }

        /// <summary>
        /// Yes continues the removal without undo; No deletes the history file and aborts.
        /// </summary>
        private bool ShowSaveError(string undofile)
        {
            string msg = LtString.Format("ThreatRemoveCannotSaveUndoInfo_LT", "ThreatRemoveCantUndo_LT");

            DialogResult answer = LtMessageBox.Show(msg, MessageBoxButtons.YesNo);

            if (answer == DialogResult.Yes)
                return true;

            DeleteHistoryFile(undofile);
            return false;
        }

        /// <summary>
        /// Shows the exception text with a "no action taken" note and only an OK button.
        /// </summary>
        private void ShowRemoveError(string message, bool nothing_happened)
        {
            string optStr = "ThreatRemoveNoActionTaken_LT";
            string[] buttons = { "Ok_LT" };
            string msg = LtString.Format("ThreatRemoveErrorRemovingItems_LT", message);

            var bulletMsgBox = new BulletMessageBoxVM(msg, new string[0], optStr, buttons);
            bulletMsgBox.ShowDialog();
        }

        /// <summary>
        /// An empty list means a full save, so the user is not asked; otherwise No deletes the
        /// partial file and aborts.
        /// </summary>
        private bool ShowSaveErrors(List<KeyValuePair<string, string>> errors, string undofile)
        {
            if (errors.Count == 0)
                return true;

            FileListDialogVM fileList = new FileListDialogVM(errors);
            fileList.TopStr = "ThreatRemoveCantSaveUndoItems_LT";
            fileList.BottomStr = "ThreatRemoveCantUndoPartial_LT";
            fileList.SetButtons(new string[] { "Yes_LT", "No_LT" });
            fileList.ShowDialog();

            if (fileList.Result == 1)
                return true;

            DeleteHistoryFile(undofile);
            return false;
        }

        private bool ShowRemoveErrors(List<KeyValuePair<string, string>> errors, bool nothing_happened)
        {
            bool reboot = false;

            FileListDialogVM fileList = new FileListDialogVM(errors);
            fileList.TopStr = "ThreatRemoveErrorRemovingTheseItems_LT";
            fileList.BottomStr = "ThreatRemoveAskRestart_LT";

            // A required reboot replaces the restart question with a notice and a single OK
            // button.
            if (ThreatScan.Current.Smr.RebootRequired)
            {
                reboot = true;
                fileList.BottomStr = LtString.Format("ThreatRemoveWillRestart_LT", "Ok_LT", "Alvovio Diagnostic Tool");
                fileList.SetButtons(new string[] { "Ok_LT" });
            }
            else if (nothing_happened)
            {
                fileList.BottomStr = "ThreatRemoveNoActionTaken_LT";
                fileList.SetButtons(new string[] { "Ok_LT" });
            }
            else
            {
                fileList.SetButtons(new string[] { "Yes_LT", "No_LT" });
            }

            fileList.ShowDialog();

            // Returns false whenever nothing happened; otherwise true if a reboot is required or
            // the user answered with Result 1.
            return nothing_happened ? false : (reboot || fileList.Result == 1);
        }

        private bool ShowRemoveSuccess(bool nothing_happened)
        {
            // With nothing removed, the user only gets a notice and no reboot is requested.
            if (nothing_happened)
            {
                LtMessageBox.Show("ThreatRemoveNoActionTaken_LT");
                return false;
            }

            bool reboot = false;
            string optStr = "ThreatRemoveAskRestart_LT";
            string[] buttons = { "Yes_LT", "No_LT" };

            if (ThreatScan.Current.Smr.RebootRequired)
            {
                reboot = true;
                optStr = LtString.Format("ThreatRemoveWillRestart_LT", "Ok_LT", "Alvovio Diagnostic Tool");
                buttons = new string[] { "Ok_LT" };
            }

            var bulletMsgBox = new BulletMessageBoxVM("ThreatRemoveSuccessful_LT", new string[0], optStr, buttons);
            bulletMsgBox.ShowDialog();
            // A required reboot forces true; otherwise Result 1 means the user accepted the
            // restart.
            return reboot || bulletMsgBox.Result == 1;
        }

        private bool RemovePrograms(out int cntRemoved)
        {
            // Overwrites the Undo actions set earlier with Uninstall, on the same programs.
            cntRemoved = SetProgramActions(SmrAction.Uninstall);
            List<KeyValuePair<string, string>> removeErrors = new List<KeyValuePair<string, string>>();
            bool nothing_happened = false;

            try
            {
                ThreatScan.Current.OperationErrors.Clear();
                // The worker returns the negation of RemovePrograms, so a progress Result of true
                // means the call returned false, treated as nothing happened.
                var progress = new QuickProgressVM<bool>("RemovingItemsDots_LT", bw => !ThreatScan.Current.Smr.RemovePrograms(Programs));
                progress.IsIndeterminate = true;
                progress.ShowDialog();
                nothing_happened = progress.Result;
                // Errors are copied after the dialog closes so that ones raised during removal are
                // included.
                removeErrors = new List<KeyValuePair<string, string>>(ThreatScan.Current.OperationErrors);
            }
            catch( Exception ex )
            {
                removeErrors.Clear();
                ShowRemoveError(ex.Message, nothing_happened);
                // Any exception ends the removal with no reboot request.
                return false;
            }

            if (removeErrors.Count > 0)
                return ShowRemoveErrors(removeErrors, nothing_happened);

            return ShowRemoveSuccess(nothing_happened);
        }
    }

    /// <summary>
    /// Per-status tallies; Add sums another instance into this one field by field.
    /// </summary>
    public class StatusCounts
    {
        public int CountBad = 0;
        public int CountWarning = 0;
        public int CountGood = 0;

        public void Add(StatusCounts that)
        {
            CountBad += that.CountBad;
            CountWarning += that.CountWarning;
            CountGood += that.CountGood;
        }
    }
}
