/*
 * Builds, from per-product debug settings, the list of debug actions that need a service restart,
 * and runs them on a BackgroundWorker while driving the app-wide overall and sub-item progress
 * objects. Init fills RestartDebugActions and DebugItemList through UpdateProductList.
 * ExecuteDebugActions must be called afterwards to start the worker. workerThread_DoWork runs each
 * action, and workerThread_RunWorkerCompleted turns the outcome into State, lists failures when
 * disabling, and calls Done on the page. CancelDebugActions only requests a stop, which the worker
 * checks between actions.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using Alvovio.Help;
using Alvovio.Diag.Ui;
using System.Collections;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Language;
using Progress = Alvovio.Diag.Framework.Progress;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    internal class DebugActionsWizViewModel : WindowViewModel<DebugActionsWizPage>
    {
        /// <summary>
        /// Outcome reported through State once the worker finishes; NotRun remains until a run
        /// completes or is cancelled after producing a result.
        /// </summary>
        internal enum DebugActionState
        {
            NotRun,     //0
            Completed,  //1
            Failed,     //2
            Cancelled   //3
        }
        //Data for resource strings
        public LtString HeadingText { get; set; }
        public LtString DebugEnabledText { get; set; }
        public LtString RestartMessageText { get; set; }
        public LtString OkLabel { get; set; }
        public LtString CancelLabel { get; set; }
        public LtString BottomText{ get; set; }

        // Internal product variables
        internal Dictionary<string, DebugModel> _WorkingDebugSettings = new Dictionary<string,DebugModel>();
        /// <summary>
        /// Created anew by each ExecuteDebugActions call and null before the first one, which
        /// CancelDebugActions checks.
        /// </summary>
        private BackgroundWorker WorkerThread;
        /// <summary>
        /// Holds the result reached when the worker stopped on cancellation. NotRun here means no
        /// action had run yet, and the completion handler then leaves State unchanged.
        /// </summary>
        private DebugActionState CancelledResult;
        internal bool IsEnablingDebug { get; set; }

        //System global variables to be bound for progress displaying
        public Progress Overall { get { return Diag.Framework.App.Current.ProgressOverall; } }
        public Progress SubItems { get { return Diag.Framework.App.Current.ProgressSubItem; } }

        [Localize]
        public List<LtString> DebugItemList { get; set; }
        /// <summary>
        /// Maps each product key to its action collection, which may be null. Keys come from the
        /// settings dictionary, so they are unique for a single build.
        /// </summary>
        private Dictionary<string, ICollection<IDebugActionItem>> RestartDebugActions;
        public DebugActionState State { get; set; }
        public Boolean AnyDebugActionExecuted { get; set; }

        internal DebugActionsWizViewModel(Dictionary<string, DebugModel> Settings, bool isEnabling)
        {
            Init(Settings,isEnabling);
        }

        // ---------------------------------------------
        // |                  Methods                  |
        // ---------------------------------------------

        //VM component methods 
        private void Init(Dictionary<string, DebugModel> Settings, bool isEnabling)
        {
            // Keeps the caller's dictionary reference rather than a copy, so the caller's later
            // changes are visible here.
            _WorkingDebugSettings = Settings;

            HeadingText = "Warning_LT";
            // The enabling flag picks the resource keys for the heading text and restart message.
            if (isEnabling )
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
            IsEnablingDebug = isEnabling;
            AnyDebugActionExecuted = false;
            State = DebugActionState.NotRun;
            // Must run after IsEnablingDebug is set, because it chooses the On or Off action lists
            // from that flag.
            UpdateProductList();
            OnPropertyChanged("DebugItemList");
            UpdateIsoText();
        }
        private void DebugActionsWizViewModel_Loaded(object sender, object eventArgs)
        {
            OnPropertyChanged("DebugItemList");
            UpdateIsoText();
        }
        //Go through the list of debug settings and created the debug items to be applied, and a list of debug actions
        private void UpdateProductList()
        {
            try
            {
                DebugItemList.Clear();

                // When the app is returning from a service reboot, nothing is collected, so a
                // later run has zero products and ends Completed.
                if (AppUi.Current.RebootState != AppUi.RebootType.Service)
                {
                    DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "No reboot state");
                    foreach (KeyValuePair<string, DebugModel> Setting in _WorkingDebugSettings)
                    {
                        DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "found working settings for " + Setting.Key);
                        // Settings that need no service restart add nothing to either list.
                        if (Setting.Value.RequiresServiceRestart() == true)
                        {
                            DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "RequiresServiceRestart");
                            if (IsEnablingDebug)
                            {
                                DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "RequiresServiceRestart");
                                // A null collection is still added, so that product still counts
                                // toward overall progress; the worker skips its actions. For
                                // example, two restart products with one null give an overall
                                // count of 2.
                                RestartDebugActions.Add(Setting.Key, Setting.Value.DebugActionsOn);
                                if (Setting.Value.DebugActionsOn != null)
                                foreach (var DebugActionItem in Setting.Value.DebugActionsOn)
                                {
                                    DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, DebugActionItem.Name);
                                    DebugItemList.Add(new LtString(DebugActionItem.Name));
                                }
                            }
                            else
                            {
                                RestartDebugActions.Add(Setting.Key, Setting.Value.DebugActionsOff);
                                if (Setting.Value.DebugActionsOff != null)
                                foreach (var DebugActionItem in Setting.Value.DebugActionsOff)
                                {
                                    DebugItemList.Add(new LtString(DebugActionItem.Name));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and any items added before the exception stay in both
                // lists.
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Error, ex.Message);
            }
        }
        public void ExecuteDebugActions()
        {
            // The overall step count is the number of products. The sub-item count starts at 1 and
            // is reset per product inside DoWork.
            App.Current.ProgressOverall.Reset(ProgressModeType.Step, string.Empty, RestartDebugActions.Count, 1);
            App.Current.ProgressOverall.ItemCountStr = "ProgressProdItem_LT";

            App.Current.ProgressSubItem.Reset(ProgressModeType.Step, string.Empty, 1, 1);
            App.Current.ProgressSubItem.ItemCountStr = "ProgressActionItem_LT";

            OnPropertyChanged("Overall");
            OnPropertyChanged("SubItems");

            WorkerThread = new BackgroundWorker();
            WorkerThread.DoWork += new DoWorkEventHandler(workerThread_DoWork);
            WorkerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerThread_RunWorkerCompleted);
            // Needed because CancelAsync throws InvalidOperationException on a worker that does
            // not support cancellation.
            WorkerThread.WorkerSupportsCancellation = true;
            // Call the background thread
            WorkerThread.RunWorkerAsync();
        }
        public void CancelDebugActions()
        {
            DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "Cancelling debug actions");
            // Cancellation is cooperative: it is ignored before any run, and during a run it takes
            // effect only after the current action returns.
            if (WorkerThread != null)
            {
                WorkerThread.CancelAsync();
            }
        }
        private void workerThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Checked first because reading e.Result on a cancelled run throws
            // InvalidOperationException.
            if (e.Cancelled)
            {
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "thread cancelled");
                DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "State = " + Enum.GetName(typeof(DebugActionState), State));
                // A stop requested before any action ran leaves State at its previous value
                // instead of Cancelled.
                if (CancelledResult != DebugActionState.NotRun)
                {
                    State = DebugActionState.Cancelled;
                }
            }
            else if ((DebugActionState)e.Result == DebugActionState.Completed)
            {
                State = DebugActionState.Completed;
            }
            else
            {
                // The list of failed actions is shown only when disabling debug.
                if (!IsEnablingDebug)
                {
                    DisplayFailedActions();
                }
                State = DebugActionState.Failed;
            }

            (Control as DebugActionsWizPage).Done();
        }
        private void workerThread_DoWork(object sender, DoWorkEventArgs e)
        {
            //For each product for the size of all the product settings
            try
            {
                // Starts at NotRun so that a cancellation seen before any action has run records
                // NotRun.
                e.Result = DebugActionState.NotRun;
                foreach (var Setting in RestartDebugActions)
                {
                    // The product key plus "_LT" is used as the resource key for its name.
                    Diag.Framework.App.Current.ProgressOverall.UpdateOperation(LtString.Format("ProgressProdOP_LT", Setting.Key + "_LT"));
                    if (Setting.Value != null)
                    {
                        Diag.Framework.App.Current.ProgressSubItem.Reset(ProgressModeType.Step, LtString.Format("ProgressActionItemOp_LT"), Setting.Value.Count, 1);
                        foreach (var InstallActionItem in Setting.Value)
                        {
                            App.Current.ProgressSubItem.UpdateOperation(LtString.Format(InstallActionItem.Name));
                            // The worker is passed in so the action can see it. Any status other
                            // than Completed marks the run Failed.
                            if (InstallActionItem.Run(null, WorkerThread) != SdCmdTbl.Status.Completed)
                            {
                                e.Result = DebugActionState.Failed;
                            }
                            // Failed is sticky. For example, actions returning Completed, Failed,
                            // Completed give results Completed, Failed, Failed.
                            if ((DebugActionState)e.Result != DebugActionState.Failed)
                            {
                                e.Result = DebugActionState.Completed;
                            }

                            Diag.Framework.App.Current.ProgressSubItem.Increment();
                            // Checked after the progress increment, so the bar already counts the
                            // action that just finished.
                            if (WorkerThread.CancellationPending)
                            {
                                DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "returning due to cancel");
                                CancelledResult = (DebugActionState)e.Result;
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                    // Overall progress advances once per product, including products whose
                    // collection is null.
                    Diag.Framework.App.Current.ProgressOverall.Increment();
                    if (WorkerThread.CancellationPending)
                    {
                            DebugLog.Current.WriteAlways(DebugLog.EntryType.Diag, "returning due to cancel");
                            CancelledResult = (DebugActionState)e.Result;
                            e.Cancel = true;
                            return;
                    }
                }
                // With no products or no actions, the result moves from NotRun to Completed here.
                if ((DebugActionState)e.Result != DebugActionState.Failed)
                {
                    e.Result = DebugActionState.Completed;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop early with Failed, which the completion handler
                // treats like any failed action.
                new CmdLogEntry(new ObjectName("DebugActionViewModel"), SdCmdLogTbl.EntryType.Failed, ex.Message);
                e.Result = DebugActionState.Failed;
            }
        }
        /// <summary>
        /// Scans every action's RunStatus after the run and names each one not Completed. The
        /// dialog appears only if at least one is found.
        /// </summary>
        private void DisplayFailedActions()
        {
            List<LtString> failedActions = new List<LtString>();
            foreach (var Setting in RestartDebugActions)
            {
                if (Setting.Value != null)
                {
                    foreach (var InstallActionItem in Setting.Value)
                    {
                        if (InstallActionItem.RunStatus != SdCmdTbl.Status.Completed)
                        {
                            failedActions.Add(new LtString(InstallActionItem.Name));
                        }
                    }
                }
            }
            if (failedActions.Count > 0)
            {
                DebugActionFailed notice = new DebugActionFailed(failedActions);
                // Modal, so the page's Done call waits until the user closes this dialog.
                notice.ShowDialog();
            }
        }
    }
}
