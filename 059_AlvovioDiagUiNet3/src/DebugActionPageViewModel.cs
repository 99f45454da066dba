/*
 * Wizard page that lists and runs the per-product debug actions needing a service restart, either
 * to turn debug logging on or back off. OnShow rebuilds RestartDebugActions and DebugItemList from
 * the host's _WorkingDebugSettings. ExecuteDebugActions runs those same actions on a
 * BackgroundWorker and updates the app-wide progress objects. When the worker ends, the completion
 * handler marks the scan canceled on cancellation or failure, then advances or cancels the host.
 * The DebugActionExecuted flag set by an enable run is what later makes the disable page appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Progress = Alvovio.Diag.Framework.Progress;

namespace Alvovio.Diag.Ui.Net3
{
    [Language.Localize]
    public class DebugActionPageViewModel : UserControlViewModel<DebugActionPage>, IScanOptionsPage
    {
        #region Ivar

        /// <summary>
        /// Created anew by each ExecuteDebugActions call; it stays null until the first run, which
        /// CancelDebugActions checks for.
        /// </summary>
        BackgroundWorker WorkerThread;
        /// <summary>
        /// Maps a product key to the action collection for the current direction, DebugActionsOn or
        /// DebugActionsOff. Values may be null, and both the worker and DisplayFailedActions skip
        /// those.
        /// </summary>
        Dictionary<string, ICollection<IDebugActionItem>> RestartDebugActions;

        #endregion

        #region Properties

        public DebugActionPageViewModel(bool bEnablingDebug)
        {
            Init(bEnablingDebug);
        }

        public DebugActionPageViewModel(DebugActionPage page, bool bEnablingDebug) : base(page)
        {
            Init(bEnablingDebug);
        }
        
        /// <summary>
        /// Set by Init from the constructor argument; it selects the On or Off action set and the
        /// completion path.
        /// </summary>
        public bool IsEnablingDebug { get; set; }
                
        /// <summary>
        /// When enabling, the page is shown only if some product needs a restart and the run is not
        /// after a debug reboot. When disabling, it is shown only if an earlier enable run set
        /// DebugActionExecuted.
        /// </summary>
        public bool NeedsShown
        {
            get
            {
                // show this page if we are enabling debug.
                // IF we are disabling debug, only show if actions were executed to enable debug originally
                if (IsEnablingDebug)
                {
                    return DebugActionsToExecute();
                }
                else if (View.Host.ViewModel.DebugActionExecuted)
                    return true;

                return false;
            }
        }
        
        public System.Windows.Controls.UserControl Page
        {
            get
            {
                return Control as System.Windows.Controls.UserControl;
            }
        }

        /// <summary>
        /// Canceling the page turns debug back off on the host; hiding is never blocked.
        /// </summary>
        public bool OnHide(bool canceling)
        {
            if (canceling)
                View.Host.ViewModel.DisableDebug();
            return true;
        }
        public void OnShow()
        {
            // The list is rebuilt on every show so it follows the current settings;
            // RestartProductList is then announced so bindings refresh.
            UpdateProductList();
            
            OnPropertyChanged("RestartProductList");

            UpdateIsoText();
        }
        public void FinalizeForScan() { }
        public void AfterShow() { }


        public LtString HeadingText { get; set; }
        public LtString DebugEnabledText { get; set; }
        public LtString RestartMessageText { get; set; }
        public LtString OkLabel { get; set; }
        public LtString CancelLabel { get; set; }
        public LtString BottomText { get; set; }
        /// <summary>
        /// Both return the shared App progress objects, so the worker's updates show up through
        /// these bindings.
        /// </summary>
        public Progress Overall { get { return App.Current.ProgressOverall; } }
        public Progress SubItems { get { return App.Current.ProgressSubItem; } }

        [Language.Localize]
        public List<LtString> DebugItemList { get; set; }

        /// <summary>
        /// Chooses the enable or disable texts; the _LT keys become LtString values through
        /// implicit conversion.
        /// </summary>
        private void Init(bool bEnablingDebug)
        {
            HeadingText= "Warning_LT";

            if (bEnablingDebug)
            {
                DebugEnabledText = "DebugLoggingEnabled_LT";
                RestartMessageText = "DbgSvcEnableRestart_LT";
            }
            else
            {
                DebugEnabledText = "DebugLoggingDisabled_LT";
                RestartMessageText = "DbgSvcDisableRestart_LT";
            }
            BottomText = "BottomID_LT";

            OkLabel = "StartChanges_LT";
            CancelLabel = "Cancel_LT";

            DebugItemList = new List<LtString>();

            RestartDebugActions = new Dictionary<string, ICollection<IDebugActionItem>>();

            IsEnablingDebug = bEnablingDebug;

            UpdateIsoText();
        }

        // are there any debug actions to execute
        internal bool DebugActionsToExecute()
        {
            bool addToList = false;

            // After a reboot for debug, no restart is reported; UpdateProductList then leaves both
            // lists empty to match.
            if (!View.Host.ViewModel.IsRebootedForDebug)
            {
                // loop through all products 
                foreach (KeyValuePair<string, DebugModel> mp in View.Host.ViewModel._WorkingDebugSettings)
                {
                    // The loop does not stop at the first hit: the result is true if any product
                    // needs a restart, and false for an empty collection.
                    if (mp.Value.RequiresServiceRestart())
                    {
                        addToList = true;
                    }
                }
            }
            return addToList;
        }

        // add all products that require a restart to the product list
        internal void UpdateProductList()
        {
            // Clearing first stops repeated OnShow calls from piling up entries.
            DebugItemList.Clear();
            RestartDebugActions.Clear();
            if (View.Host.ViewModel.IsRebootedForDebug)
            {
                // scan is rebooted, just restore setting, no restart needed
                return;
            }

            // loop through all products 
            foreach (KeyValuePair<string, DebugModel> mp in View.Host.ViewModel._WorkingDebugSettings)
            {
                // need to restart if at least one item will be performed                
                if (mp.Value.RequiresServiceRestart())
                {
                    if (IsEnablingDebug)
                    {
                        // The collection is stored even when it is null, so that product still
                        // counts toward the overall progress total but runs no sub-items.
                        RestartDebugActions.Add(mp.Key, mp.Value.DebugActionsOn);

                        if (mp.Value.DebugActionsOn != null)
                        foreach (IDebugActionItem item in mp.Value.DebugActionsOn)
                        {
                            DebugItemList.Add(new LtString(item.Name));
                        }
                    }
                    else
                    {
                        RestartDebugActions.Add(mp.Key, mp.Value.DebugActionsOff);

                        if (mp.Value.DebugActionsOff != null)
                        foreach (IDebugActionItem item in mp.Value.DebugActionsOff)
                        {
                            DebugItemList.Add(new LtString(item.Name));
                        }
                    }
                }
            }
        }

        public void ExecuteDebugActions()
        {
            // Start Process
            App.Current.ProgressOverall.Reset(ProgressModeType.Incremental, string.Empty, RestartDebugActions.Count, 1);
            App.Current.ProgressOverall.ItemCountStr = "ProgressProdItem_LT";
            // The sub-item bar gets a placeholder count here, and DoWork resets it per product.
            // Example: two products with 3 and 2 actions give an overall total of 2, with sub-item
            // totals of 3 and then 2.
            App.Current.ProgressSubItem.Reset(ProgressModeType.Incremental, string.Empty, 1, 1);
            App.Current.ProgressSubItem.ItemCountStr = "ProgressActionItem_LT";
            OnPropertyChanged("Overall");
            OnPropertyChanged("SubItems");

            WorkerThread = new BackgroundWorker();
            WorkerThread.DoWork += new DoWorkEventHandler(workerThread_DoWork);
            WorkerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerThread_RunWorkerCompleted);
            // CancelAsync throws InvalidOperationException unless this is enabled, so
            // CancelDebugActions depends on it.
            WorkerThread.WorkerSupportsCancellation = true;
            WorkerThread.RunWorkerAsync();
        }

        public void CancelDebugActions()
        {
            // Signal to the worker thread to stop
            if (WorkerThread != null)
            {
                // This only requests a stop; DoWork sees the request after the current action or
                // product has finished.
                WorkerThread.CancelAsync();
            }
        }

        void workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The host or its view model may be gone by the time the worker ends, and then nothing
            // is done.
            if (View.Host != null && View.Host.ViewModel != null)
            {
                if (IsEnablingDebug)
                {
                    // The flag is set even on cancel or failure, so the later disable page still
                    // shows. Cancelled is tested before Result because reading Result from a
                    // canceled run throws.
                    View.Host.ViewModel.DebugActionExecuted = true;
                    // if all plug in succeed, go to next page
                    if (e.Cancelled)
                    {
                        View.Host.ViewModel.IsScanCanceled = true;
                    }
                    else if (!(bool)e.Result)
                    {
                        DisplayFailedActions();
                        View.Host.ViewModel.IsScanCanceled = true;
                    }

                    // Every enable outcome goes to the next page; IsScanCanceled is what tells
                    // later steps to stop.
                    View.Host.ViewModel.NextPage();
                }
                else
                {
                    // cancel scan altogether if it was canceled
                    if (View.Host.ViewModel.IsScanCanceled)
                    {
                        // On the disable path, a scan already marked canceled ends through the
                        // host's cancel instead of moving on.
                        View.Host.OnCancel();
                    }
                    else
                    {
                        View.Host.ViewModel.NextPage();
                    }
                }
            }
        }

        void workerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The run starts as a success. Any action that does not return Passed turns Result
                // false, but the remaining actions still run.
                e.Result = true;
                foreach (KeyValuePair<string, ICollection<IDebugActionItem>> mp in RestartDebugActions)
                {
                    // Update progress message
                    App.Current.ProgressOverall.UpdateOperation(LtString.Format("ProgressProdOP_LT", mp.Key + "_LT"));
                    if (mp.Value != null)
                    {
                        App.Current.ProgressSubItem.Reset(ProgressModeType.Incremental, LtString.Format("ProgressActionItemOp_LT"), mp.Value.Count, 1);
                        foreach (IDebugActionItem item in mp.Value)
                        {
                            // Update progress message
                            App.Current.ProgressSubItem.UpdateOperation(LtString.Format(item.Name));
                            if (item.Run(null, WorkerThread) != SdCmdTbl.Status.Passed)
                            {
                                e.Result = false;
                            }
                            App.Current.ProgressSubItem.Increment();
                            // Check for cancel
                            if (WorkerThread.CancellationPending)
                            {
                                // Cancellation is checked after each action and again after each
                                // product, so the action in progress always completes.
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                    App.Current.ProgressOverall.Increment();

                    // Check for cancel
                    if (WorkerThread.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }

            }
            catch (Exception exp)
            {
                // Any exception ends the run as a plain failure rather than through
                // RunWorkerCompleted's Error, so the completion handler sees Result false and
                // lists failed actions by RunStatus.
                CmdLogEntry entry = new CmdLogEntry(new ObjectName("DebugActionViewModel"), SdCmdLogTbl.EntryType.Error, exp.Message);
                e.Result = false;
                return;
            }

        }

        /// <summary>
        /// Builds its list from each item's RunStatus after the run, so it depends on Run
        /// having updated RunStatus. Shows the dialog only when at least one action did not pass.
        /// </summary>
        void DisplayFailedActions()
        {
            List<LtString> failedActions = new List<LtString>();
            foreach (KeyValuePair<string, ICollection<IDebugActionItem>> mp in RestartDebugActions)
            {
                if (mp.Value != null)
                {
                    foreach (IDebugActionItem item in mp.Value)
                    {
                        if (item.RunStatus != SdCmdTbl.Status.Passed)
                        {
                            failedActions.Add(new LtString(item.Name));
                        }
                    }
                }
            }

            if (failedActions.Count > 0)
            {
                DebugActionFailed failedDlg = new DebugActionFailed(failedActions);
                // The dialog is modal, so the completion handler waits here before it marks the
                // scan canceled and moves to the next page.
                failedDlg.ShowDialog();
            }
        }

        #endregion
    }
}
