/*
 * Drives a scan from the Scanning window. Once the window is created it disables the menu buttons
 * and starts the script engine, whose Done event leads to ScriptEngineDone, which restores the
 * buttons and closes the window. CancelScan, DiskSpaceErrorOccured and ScriptEngineDone share the
 * DialogOpen, DelayedClose and Canceled flags under lock(this), so an end of scan arriving while
 * the cancel prompt is open is deferred until the prompt is answered.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Progress = Alvovio.Diag.Framework.Progress;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class ScanningViewModel : WindowViewModel<Scanning>
    {
        private BackgroundWorker bw = new BackgroundWorker();
        public enum DisplayTheItem
        {
            ScanRunning = 0,
            ScanDone = 1
        }
        /// <summary>
        /// True while CancelScan holds the lock; ScriptEngineDone then defers the close through
        /// DelayedClose.
        /// </summary>
        private bool DialogOpen;
        private bool DelayedClose;
        /// <summary>
        /// Set by a confirmed cancel or by the end of the scan; once set, CancelScan no longer
        /// prompts or cancels.
        /// </summary>
        private bool Canceled;
        private DisplayTheItem _DisplayItem;

        public LtString TitleStr { get; set; }
        public LtString CancelStr { get; set; }
        public LtString InitialzingStr { get; set; }
        public LtString CancelScanStr { get; set; }

        /// <summary>
        /// With ask false the script engine is cancelled at once; with ask true only a Yes answer
        /// cancels it.
        /// </summary>
        public void CancelScan(bool ask = false)
        {
            lock (this)
            {
                DialogOpen = true;

                if (!Canceled)
                {
                    if (!ask || MessageBox.Show(CancelScanStr.Text, "Alvovio Help", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        if (ScriptEngine.Current != null)
                        {
                            ScriptEngine.Current.Cancel();
                        }

                        Canceled = true;
                    }
                }

                // ScriptEngineDone ran while the prompt was open and left the close here; setting
                // ScanFinished lets the Window_Closing that asked allow the close.
                if (DelayedClose)
                {
                    Canceled = true;
                    View.ScanFinished = true;
                }

                DialogOpen = false;
            }
        }

        /// <summary>
        /// Overall and SubItems return the application's progress objects, so the window shows
        /// whatever progress they carry.
        /// </summary>
        public Progress Overall
        {
            get { return App.Current.ProgressOverall; }
        }

        public Progress SubItems
        {
            get { return App.Current.ProgressSubItem; }
        }

        public DisplayTheItem DisplayItem
        {
            get
            {
                return _DisplayItem;
            }
            set
            {
                _DisplayItem = value;
                OnPropertyChanged("DisplayItem");
            }
        }

        /// <summary>
        /// The sub-item progress is set to indeterminate with the initializing text before the
        /// window exists; scanning starts from the Created event.
        /// </summary>
        public ScanningViewModel()
        {
            TitleStr = "Scanning_LT";
            CancelStr = "Cancel_LT";
            InitialzingStr = "Initializing_LT";
            CancelScanStr = "CancelScan_LT";
            bw .WorkerReportsProgress = false;
            bw.WorkerSupportsCancellation = false;
            bw.DoWork += StartScan;
            bw.RunWorkerCompleted += ScanDone;

            App.Current.ProgressSubItem.Reset(ProgressModeType.Indeterminate, InitialzingStr.Text, null);

            this.Created += ScanningViewModel_Created;
        }        

        //
        // Because the control isn't created and not available right away (the ProgressDisplay as an example)
        // use the Created event.
        //
        private void ScanningViewModel_Created(object sender, object eventArgs)
        {
            BrileRoUi3.Current.MenuButtons.DisableAll();

            // Done is attached before Start so completion reaches ScriptEngineDone; DiskError is
            // attached after Start returns.
            ScriptEngine.Current.Done += new ScriptEngine.DoneEventHandler(ScriptEngineDone);
            ScriptEngine.Current.Start();
            ScriptEngine.Current.DiskError += DiskSpaceErrorOccured;
            App.Current.Sdb.IsDirty = true;
        }

        /// <summary>
        /// Diskspace error occured, tell the user something needs to be done before
        /// continuing on.
        /// </summary>
        /// <param name="ds"></param>
        private void DiskSpaceErrorOccured(DiskSpace ds)
        {
            lock (this)
            {
                //
                // If Silent don't let a message popup, it can appear after Scan Options dialog was
                // closed for --silent, --scansave because of the eventual caching problems.
                //
                if (BrileRo.Current.IsSilentMode)
                {
                    return;
                }

                // The 200 MB prompt shows once per scan: WarnAt200MB becomes true after it and
                // ScriptEngineDone resets it, so a repeated NotEnough_200MB report does nothing.
                bool ShownWarning200MB = App.Current.VarList.Get<bool>("WarnAt200MB", false);
                string warning = "Warning_LT";

                string msg;

                if (ds == DiskSpace.NotEnough_200MB && ShownWarning200MB == false)
                {               
                    msg = LtString.Format("Warn200MB_LT", "Alvovio Help");

                    var mboxresult = MessageBox.Show(msg, LtStringEx.Translate(warning), MessageBoxButton.YesNo, MessageBoxImage.Question);

                    // Only No cancels the scripts and records ScanCancelationReason; Yes lets the
                    // scan continue.
                    if(mboxresult == MessageBoxResult.No)
                    {
                        ScriptEngine.Current.Cancel();

                        using (var db = App.Current.Sdb.OpenDb())
                        {
                            DbVar.Set(db, "ScanCancelationReason", "Disk Space is less than 200 MB");
                        }
                    }

                    App.Current.VarList.Add("WarnAt200MB", true);
                }
                else if (ds == DiskSpace.NotEnough_100MB)
                {
                    string error = "Error_LT";
                    msg = LtString.Format("Error100MB_LT", "Alvovio Help");
                    MessageBox.Show(msg, LtStringEx.Translate(error), MessageBoxButton.OK);
                    ScriptEngine.Current.Cancel();

                    using (var db = App.Current.Sdb.OpenDb())
                    {
                        DbVar.Set(db, "ScanCancelationReason", "Disk Space is less than 100 MB");
                    }
                }
            }
        }

        /// <summary>
        /// Resets the 200 MB flag, detaches itself from Done, refreshes empty documents and
        /// restores the menu buttons before deciding how to close.
        /// </summary>
        private void ScriptEngineDone()
        {
            App.Current.VarList.Add("WarnAt200MB", false);
            ScriptEngine.Current.Done -= ScriptEngineDone;

            using (Db db = App.Current.Sdb.OpenDb())
            {
                FlowDoc3.UpdateEmptyDocs(db);
            }
            
            // Add the Buttons corresponding to the current View.
            BrileRoUi3.Current.AddReadOnlyButtonsToUi();

            BrileRoUi3.Current.AddButton(AppUi.Button.ToReport);
            BrileRoUi3.Current.MenuButtons.EnableAll();
            BrileRoUi3.Current.OnMenuButtonRefresh();
            // If CancelScan's prompt is open, only DelayedClose is set and CancelScan finishes
            // after the answer; otherwise the window closes now.
            lock (this)
            {
                Canceled = true;
                if (DialogOpen)
                {
                    DelayedClose = true;
                }
                else
                {
                    CloseWindow();
                }
            }
        }
        public void ViewTabReport()
        {
            CloseWindow();
        }

        public void ViewHome()
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            // ScanFinished is set before Close, so Window_Closing neither prompts nor vetoes this
            // close.
            DelayedClose = false;
            View.ScanFinished = true;
            View.Close();
        }

        private void StartScan(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// Runs when the background worker completes and re-enables the menu buttons.
        /// </summary>
        private void ScanDone(object sender, RunWorkerCompletedEventArgs e)
        {
            BrileRoUi3.Current.MenuButtons.EnableAll();
        }
    }
}
