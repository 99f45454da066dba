/*
 * Runs a scan behind the Scanning2 control. Once the control is created, it disables the menu
 * buttons, optionally runs a threat scan and then starts the script engine, whose Done event leads
 * to ScriptEngineDone, which restores the buttons and tells the host's view model the scan
 * stopped. The Canceled, CancelRequested, DialogOpen and DelayedClose flags are shared across the
 * methods, and CancelScan, DiskSpaceErrorOccured and ScriptEngineDone take lock(this), so an end
 * of scan that arrives while the cancel prompt is open is deferred until the prompt is answered.
 */
using System;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Alvovio.Diag.Smr;
using Progress = Alvovio.Diag.Framework.Progress;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class Scanning2ViewModel : UserControlViewModel<Scanning2>
    {
        public enum DisplayTheItem
        {
            ScanRunning = 0,
            ScanDone = 1
        }
        /// <summary>
        /// True while CancelScan holds the lock, including while its Yes/No box is open;
        /// ScriptEngineDone then sets DelayedClose instead of closing.
        /// </summary>
        private bool DialogOpen;
        /// <summary>
        /// Set when the scan ended while DialogOpen was true; CancelScan then marks the view
        /// finished after the prompt, and CloseWindow clears it.
        /// </summary>
        private bool DelayedClose;        
        /// <summary>
        /// Set once a cancel is confirmed or the scan has ended, so later CancelScan calls neither
        /// prompt nor cancel again.
        /// </summary>
        private bool Canceled;
        /// <summary>
        /// Set by a confirmed cancel, a deferred close or a failed reboot setup; ThreatScanComplete
        /// then skips the scripts, and CloseWindow passes its inverse to OnScanStop.
        /// </summary>
        private bool CancelRequested;
        private DisplayTheItem _DisplayItem;

        public Alvovio.Diag.Framework.LtString TitleStr { get; set; }
        public Alvovio.Diag.Framework.LtString CancelStr { get; set; }
        public Alvovio.Diag.Framework.LtString InitialzingStr { get; set; }
        public Alvovio.Diag.Framework.LtString CancelScanStr { get; set; }
        public Alvovio.Diag.Framework.LtString RebootingStr { get; set; }
        /// <summary>
        /// Decides whether the Created handler runs a threat scan before the scripts or goes
        /// straight to the scripts.
        /// </summary>
        public bool RunThreatScan { get; set; }

        /// <summary>
        /// With ask false the cancel happens at once; with ask true only a Yes answer cancels.
        /// Cancelling stops the threat scan if one runs, the current script engine if there is one,
        /// and disposes the native API server.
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
                        if (RunThreatScan)
                        {
                            ThreatScan.Current.CancelScan();
                        }

                        if (ScriptEngine.Current != null)
                        {
                            ScriptEngine.Current.Cancel();
                        }

                        Alvovio.Diag.Framework.NativeApi.NativeApiServer.Dispose();
                        
                        CancelRequested = true;
                        Canceled = true;
                    }
                }

                // The scan ended while the prompt was open, so whatever the answer the scan counts
                // as cancelled and the view as finished; a Window_Closing that called this then
                // lets the close go through.
                if (DelayedClose)
                {
                    CancelRequested = true;
                    Canceled = true;
                    View.ScanFinished = true;
                }

                DialogOpen = false;
            }
        }

        /// <summary>
        /// Overall and SubItems both return the application's progress objects from App.Current
        /// rather than ones owned by this view model.
        /// </summary>
        public Progress Overall
        {
            get
            {
                return App.Current.ProgressOverall;
            }
        }

        public Progress SubItems
        {
            get
            {
                return App.Current.ProgressSubItem;
            }
        }

        /// <summary>
        /// Must be set before the control is created: only then does the Created handler forward
        /// sub-item progress updates as RebootProgressMessage changes.
        /// </summary>
        public bool IsRebooting
        { get; set; }

        //
        // This replaces the sub items progress when it is actually rebooting.
        //
        public LtString RebootProgressMessage
        {
            get
            {
                return SubItems.Message;
            }
        }

        /// <summary>
        /// The setter raises a change notification on every set, even when the value is unchanged.
        /// </summary>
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
        /// The sub-item progress is reset to an indeterminate bar with the initializing text before
        /// the control exists; the scan itself waits for the Created event.
        /// </summary>
        public Scanning2ViewModel()
        {
            TitleStr = "Scanning_LT";
            CancelStr = "Cancel_LT";
            InitialzingStr = "Initializing_LT";
            CancelScanStr = "CancelScan_LT";
            RebootingStr = "RebootingDots_LT";

            App.Current.ProgressSubItem.Reset(ProgressModeType.Indeterminate, InitialzingStr.Text, null);

            this.Created += ScanningViewModel_Created;
        }        

        //
        // Because the control isn't created and not available right away (the ProgressDisplay as an example)
        // use the Created event.
        //
        private void ScanningViewModel_Created(object sender, object eventArgs)
        {
            if (BrileRoUi3.Current.MenuButtons != null)
            {
                BrileRoUi3.Current.MenuButtons.DisableAll();
            }
            App.Current.Sdb.IsDirty = true;

            if (IsRebooting)
            {
                SubItems.ProgressUpdated += SubItems_ProgressUpdated;
            }

            if (RunThreatScan)
            {
                // A planned reboot starts the session as PrepRootkitScan, otherwise as Scan;
                // ThreatScanComplete ends it with EndSmrWpp.
                ThreatScan.BeginSmrWpp(ThreatScanSettings.Current.WillReboot ? "PrepRootkitScan" : "Scan");
                
                // The completion handler is attached before StartScan, so a completion raised
                // during StartScan still reaches it.
                ThreatScan.Current.ScanComplete += ThreatScanComplete;
                ThreatScan.Current.StartScan();
            }
            else
            {
                // Most likely it is Easy Scan here, fake Threat Scan successfully complete.
                ThreatScanComplete(FinalResultType.NoThreatScans, null);
            }
        }

        private void SubItems_ProgressUpdated(Progress sender, Progress.UpdateType type)
        {
            OnPropertyChanged("RebootProgressMessage");
        }

        //
        // Threat Scan completed.  If threats were found they have been sent to BrileRo for actions to be taken.
        //
        private void ThreatScanComplete(FinalResultType type, Exception ex)
        {
            ThreatScan.EndSmrWpp();

            // Detaching keeps a later threat scan from calling this instance again. A confirmed
            // cancel or a user-cancelled result skips the scripts, but ScriptEngineDone still
            // runs, so the buttons come back and the host gets OnScanStop(false).
            if (RunThreatScan)
            {
                ThreatScan.Current.ScanComplete -= ThreatScanComplete;

                if (CancelRequested || type == FinalResultType.UserCanceled)
                {
                    ScriptEngineDone();
                    return;
                }
            }

            // Only an exception delivered with an error result is handled: scan exceptions are
            // shown to the user and reported, others are only reported. The switch still runs, so
            // an errored threat scan goes on to the scripts through the default case.
            if (type == FinalResultType.CompletedWithError && ex != null)
            {
                if (ex is SmrScanException)
                {
                    LtMessageBox.Show(ex.Message, null, System.Windows.Forms.MessageBoxButtons.OK);
                    ex.ReportToAlvovio();
                }
                else
                {
                    ex.ReportToAlvovio("", "ThreatScan", ExceptionReportType.BrileRo, true);
                }
            }

            switch (type)
            {
                case FinalResultType.NeedsReboot:
                    // The app shuts down only if the reboot was set up, with the threat scan to
                    // resume afterwards; if not, no scripts run and the scan ends as cancelled.
                    if (AppUi.Current.EnableReboot(AppUi.RebootType.ThreatScan, true))
                    {
                        AppUi.Current.Shutdown();
                    }
                    else
                    {
                        CancelRequested = true;
                        ScriptEngineDone();
                    }
                    break;
                case FinalResultType.UserCanceled:
                    // Already handled - Never should get down here.
                    break;

                default:
                    if (type == FinalResultType.OptOutIndicated)
                    {
                        //
                        // Add buttons showing trending has happened so the user is aware.
                        //
                        BrileRoUi3.Current.AddButton(AppUi.Button.OptOutTrendDetails);
                        BrileRoUi3.Current.AddButton(AppUi.Button.ToReport);
                    }
                    // The scan continues in the script engine from here; its Done event returns
                    // control to ScriptEngineDone, which detaches the handler again.
                    ScriptEngine.Current.Done += new ScriptEngine.DoneEventHandler(ScriptEngineDone);
                    ScriptEngine.Current.Start();
                    ScriptEngine.Current.DiskError += DiskSpaceErrorOccured;
                    break;
            }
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

                // WarnAt200MB limits the 200 MB prompt to once per scan: it becomes true after the
                // prompt and ScriptEngineDone resets it. Example: two NotEnough_200MB reports in
                // one scan give one prompt; the second matches neither branch and does nothing.
                bool ShownWarning200MB = App.Current.VarList.Get<bool>("WarnAt200MB", false);
                string warning = "Warning_LT";

                string msg;

                if (ds == DiskSpace.NotEnough_200MB && ShownWarning200MB == false)
                {               
                    msg = LtString.Format("Warn200MB_LT", "Alvovio Help");

                    var mboxresult = MessageBox.Show(msg, LtStringEx.Translate(warning), MessageBoxButton.YesNo, MessageBoxImage.Question);

                    // Only No stops the scripts, and the reason is saved as ScanCancelationReason;
                    // Yes lets the scan go on.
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
        /// Reached through the script engine's Done event, or called directly by ThreatScanComplete
        /// when the scripts are skipped.
        /// </summary>
        private void ScriptEngineDone()
        {
            // Re-arms the one-time 200 MB warning for the next scan.
            App.Current.VarList.Add("WarnAt200MB", false);
            ScriptEngine.Current.Done -= ScriptEngineDone;

            using (Db db = App.Current.Sdb.OpenDb())
            {
                FlowDoc3.UpdateEmptyDocs(db);
            }

            // In silent mode the buttons are left alone, but the flags and the close below still
            // run.
            if (!App.Current.IsSilentMode)
            {
                // Add the Buttons corresponding to the current View.
                BrileRoUi3.Current.AddReadOnlyButtonsToUi();

                BrileRoUi3.Current.AddButton(AppUi.Button.ToReport);
                BrileRoUi3.Current.MenuButtons.EnableAll();
                BrileRoUi3.Current.OnMenuButtonRefresh();
            }

            // If CancelScan's prompt is open, only DelayedClose is set and CancelScan marks the
            // view finished after the answer; otherwise CloseWindow runs at once.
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

        /// <summary>
        /// ViewTabReport and ViewHome both just close, setting ScanFinished and reporting the stop
        /// to the host.
        /// </summary>
        public void ViewTabReport()
        {
            CloseWindow();
        }

        public void ViewHome()
        {
            CloseWindow();
        }

        /// <summary>
        /// ScanFinished is set before OnScanStop so a later Window_Closing on the view no longer
        /// prompts. The argument is true only when no cancel was requested; a confirmed CancelScan,
        /// for example, gives OnScanStop(false).
        /// </summary>
        private void CloseWindow()
        {
            DelayedClose = false;
            View.ScanFinished = true;
            View.Host.ViewModel.OnScanStop(!CancelRequested);
        }    
    }
}
