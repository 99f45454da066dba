/*
 * Drives one page of the reproduce step that runs a queue of debug actions, either switching
 * product debug logging on or putting the earlier settings back. ConfirmNavigateTo builds the
 * action list and asks the user when needed. OnLoaded copies that list into DebugActions and
 * starts PerformDebugActions, which runs one action per background worker and starts the next one
 * from each completion callback. The flags _failed and _reboot, set by PerformDebugAction, decide
 * whether the run ends by shutting the app down, staying idle for a retry, cancelling through
 * DoCancel or moving to the next page. The class also implements the enable, disable and reboot
 * callbacks that the actions call, and stores previous and applied settings in the database.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>
    /// Implements both action callback interfaces so the configure action can call EnableDebug or
    /// DisableDebug and the reboot action can call BeginReboot on this page.
    /// </summary>
    [Localize]
    public class DebugActionsVM : ScanStepPageVM<DebugActions>,
        ConfigureSystemDebugAction.IControlDebug, RebootDebugAction.IDebugReboot
    {
        /// <summary>
        /// True on the page that turns debugging on and false on the one that restores it; it
        /// selects the enumeration, the confirmation behaviour and the cancel handling.
        /// </summary>
        bool _IsEnabling;
        ReproduceStep _Step;
        ButtonItem[] _Buttons;
        List<DebugActionList.DebugActionListItem> _DebugActions;
        /// <summary>
        /// Starts empty so UpdateDebugActions has a list to copy even if ConfirmNavigateTo has not
        /// filled it; an empty list makes PerformDebugActions move straight to the next page.
        /// </summary>
        List<DebugActionList.DebugActionListItem> _EnumeratedDebugActions = new List<DebugActionList.DebugActionListItem>();
        bool _IsRunning;
        int _Progress;
        string _ProgressText;
        /// <summary>
        /// Replaced each time the chain advances, so StopWaitingCmd targets the most recently
        /// started worker.
        /// </summary>
        BackgroundWorker _worker;
        /// <summary>
        /// _failed and _reboot are reset at the start of each run and read by the completion
        /// callback to choose how the run ends.
        /// </summary>
        bool _failed;
        bool _reboot;
        bool _RebootFailed;

        #region ScanStepPageVM overrides

        public DebugActionsVM(ReproduceStep step, bool is_enabling)
            : base(step)
        {
            _Step = step;
            _Buttons = new ButtonItem[]
            {
                new ButtonItem
                    {
                        Label = "Retry_LT",
                        Command = new RelayCommand(o => Retry())
                    },
            };

            (ScanDialog as NotifyPropertyChanged).PropertyChanged += ScanDialog_PropertyChanged;
            _IsEnabling = is_enabling;
            // Starts in the running state so Next, Cancel and the Retry button stay hidden until
            // the first run finishes.
            this.IsRunning = true;
        }

        [DependsOn("IsRunning")]
        public override IEnumerable<ButtonItem> AddButtons
        {
            get
            {
                // The Retry button is offered only after a run has ended.
                return IsRunning ? null : _Buttons;
            }
        }

        protected override void OnLoaded()
        {
            // Order matters: the list built in ConfirmNavigateTo must be copied into DebugActions
            // before PerformDebugActions queues it.
            UpdateDebugActions();
            PerformDebugActions();
        }

        protected override void OnClosed()
        {
            (ScanDialog as NotifyPropertyChanged).PropertyChanged -= ScanDialog_PropertyChanged;
        }

        void Retry()
        {
            this.IsRunning = true;
            PerformDebugActions();
        }

        /// <summary>
        /// IsVisible is read from the dialog's IsDebugConfigured flag, so a change to that flag is
        /// passed on as a change to IsVisible.
        /// </summary>
        void ScanDialog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDebugConfigured")
            {
                OnPropertyChanged("IsVisible");
            }
        }

        public override bool IsVisible
        {
            get
            {
                return ScanDialog.IsDebugConfigured;
            }
        }

        public override bool IsBackAllowed
        {
            get
            {
                return false;
            }
        }

        public override string NextButtonLabel
        {
            get
            {
                return "ContinueAnyway_LT";
            }
        }

        /// <summary>
        /// Next appears only once a run has ended, and it then continues past any failed actions.
        /// </summary>
        [DependsOn("IsRunning")]
        public override bool IsNextAllowed
        {
            get
            {
                return !IsRunning;
            }
        }

        [DependsOn("IsRunning")]
        public override bool IsCancelShown
        {
            get
            {
                return !IsRunning;
            }
        }

        public override bool ConfirmExit()
        {
            return ConfirmCancel(true);
        }

        public override bool ConfirmCancel()
        {
            return ConfirmCancel(false);
        }

        /// <summary>
        /// On the disabling page cancel is allowed at once. On the enabling page it is always
        /// refused by returning false. If no run is in progress, the step is marked as canceling
        /// and the dialog moves on, so the disabling page restores the settings and then closes
        /// through DoCancel.
        /// </summary>
        bool ConfirmCancel(bool exit_requested)
        {
            if (_IsEnabling == false)
            {
                return true;
            }
            if (!IsRunning)
            {
                _Step.IsCanceling = true;
                _Step.IsExiting = exit_requested;
                ScanDialog.MoveNext();
            }
            return false;
        }

        /// <summary>
        /// Called from the worker completion when a run ends on a canceling step; exit also quits
        /// the application.
        /// </summary>
        void DoCancel(bool exit)
        {
            ScanDialog.Close(this);

            if (exit)
            {
                ExitApp();
            }
        }

        /// <summary>
        /// Builds and stores this page's actions for OnLoaded. On the enabling page, actions that
        /// need confirmation show a dialog, and any result but true blocks navigation. On the
        /// disabling page with no confirmation needed, the user is asked to confirm unless the step
        /// is canceling, and any answer but Yes blocks navigation.
        /// </summary>
        public override bool ConfirmNavigateTo()
        {
            bool needs_confirmation;

            _EnumeratedDebugActions = EnumerateDebugActions(out needs_confirmation);
            if (needs_confirmation)
            {
                // The confirmation dialog receives the underlying action objects, not the list
                // items.
                var dal = _EnumeratedDebugActions.ConvertAll(action => action.Item);
                if (_IsEnabling)
                {
                    var result = new DebugActionDlgVM(dal, _IsEnabling).ShowDialog();
                    if (result != true)
                    {
                        return false;
                    }
                }
            }
            else if (!_IsEnabling && !_Step.IsCanceling)
            {
                var result = LtMessageBox.Show("DebugContinueConfirm_LT",
                                UiNames.ThisApp,
                                "Yes_LT",
                                "No_LT");
                if (result != "Yes_LT")
                {
                    return false;
                }
            }
                
            return true;
        }

        /// <summary>
        /// Clears the flags set by ConfirmCancel when the move is refused, so a later normal
        /// navigation is not treated as a cancel.
        /// </summary>
        public override void OnNavigationCanceled()
        {
            _Step.IsCanceling = false;
            _Step.IsExiting = false;
        }

        #endregion

        #region Properties

        public string ActionLabel
        {
            get
            {
                return LtString.Format("{1}...",
                    _IsEnabling ? "EnablingProductDebugLogging_LT"
                                : "DisablingProductDebugLogging_LT");
            }
        }

        public List<DebugActionList.DebugActionListItem> DebugActions
        {
            get
            {
                return _DebugActions;
            }
            set
            {
                _DebugActions = value;
                OnPropertyChanged("DebugActions");
            }
        }

        /// <summary>
        /// The setter also asks the dialog to refresh its UI, so the navigation controls that
        /// depend on this flag are re-evaluated.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _IsRunning;
            }
            set
            {
                _IsRunning = value;
                OnPropertyChanged("IsRunning");
                ScanDialog.RefreshUi();
            }
        }

        [DependsOn("IsRunning", "ProgressText")]
        public Visibility ProgressVisibility
        {
            get
            {
                // Collapsed when idle. While running, Hidden keeps the layout space until the
                // first progress text arrives, and then it becomes Visible.
                return !IsRunning ? Visibility.Collapsed
                    : (string.IsNullOrEmpty(ProgressText)
                        ? Visibility.Hidden
                        : Visibility.Visible);
            }
        }

        public int Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public string ProgressText
        {
            get
            {
                return _ProgressText;
            }
            set
            {
                _ProgressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        /// <summary>
        /// Does the same as Retry: it requeues the whole list, and PerformDebugAction skips the
        /// actions that already succeeded.
        /// </summary>
        public ICommand RetryCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    this.IsRunning = true;
                    PerformDebugActions();
                });
            }
        }

        /// <summary>
        /// Asks only when a worker has been started. CancelAsync only requests cancellation, which
        /// takes effect if the running action checks the worker it was given.
        /// </summary>
        public ICommand StopWaitingCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // Copied to a local so that a chain step replacing _worker between the null
                    // check and the call cannot change which worker is cancelled.
                    var worker = _worker;
                    if (worker != null)
                    {
                        var result = LtMessageBox.Show("ConfirmStopWaiting_LT",
                                UiNames.ThisApp,
                                "Yes_LT",
                                "No_LT");
                        if (result == "Yes_LT")
                        {
                            worker.CancelAsync();
                        }
                    }
                });
            }
        }
        #endregion

        #region Private methods

        void UpdateDebugActions()
        {
            // Copies the list so that later changes to the enumerated list do not alter the bound
            // one.
            this.DebugActions = new List<DebugActionList.DebugActionListItem>(_EnumeratedDebugActions);
        }

        /// <summary>
        /// Runs the head of the queue on one worker and, from the completion callback, starts a new
        /// worker for the next item while items remain and the last action returned true. For
        /// example, with a queue of A, B and C where B fails and is stop-on-failure, A runs, B
        /// returns false, C never starts and the page goes idle with _failed set.
        /// </summary>
        BackgroundWorker StartSingleActionThread(Queue<DebugActionList.DebugActionListItem> action_queue)
        {
            // Read once before the worker starts; the skip rule below uses this snapshot.
            bool is_rebooted = ScanDialog.IsRebootedForDebug;

            return SdBackgroundWorker.Do<bool>(bw =>
            {
                if (action_queue.Count > 0)
                {
                    var action = action_queue.Dequeue();
                    // After the debug reboot the enabling list keeps its pre-reboot entries, and
                    // only the items marked NeedsRunPostReboot are run again.
                    if (is_rebooted && _IsEnabling && !action.NeedsRunPostReboot)
                    {
                        // No need to run this during the post-enable reboot cycle.
                        return true;
                    }
                    return PerformDebugAction(action, bw);
                }
                return true;
            }, e =>
            {
                // A false result stops the chain even with items left, and an empty queue ends it
                // whatever the result.
                if (action_queue.Count > 0 && (bool)e.Result)
                {
                    _worker = StartSingleActionThread(action_queue);
                    return;
                }

                // End of the chain: leaving the running state brings the buttons back, then
                // exactly one follow-up runs, namely shutdown after a successful reboot action,
                // idle after a failure, close for a canceling step, or otherwise the next page.
                IsRunning = false;

                if (_reboot)
                {
                    AppUi.Current.Shutdown();
                }
                else if (_failed)
                {
                    IsRunning = false;
                }
                else if (_Step.IsCanceling)
                {
                    DoCancel(_Step.IsExiting);
                }
                else
                {
                    ScanDialog.MoveNext();
                }
            }, e =>
            {
                // The progress text keeps the last report that carried one; reports without state
                // only update the percentage.
                if (e.UserState != null)
                {
                    ProgressText = e.UserState.ToString();
                }
                Progress = e.ProgressPercentage;
            });
        }

        /// <summary>
        /// Returns whether the chain should go on. Actions that already succeeded and have run are
        /// skipped, so a retry redoes only the rest. Info counts as success. A successful reboot
        /// action sets _reboot and stops the chain so the completion shuts the app down. Any other
        /// status sets _failed but continues unless the action is stop-on-failure.
        /// </summary>
        bool PerformDebugAction(DebugActionList.DebugActionListItem action, BackgroundWorker bw)
        {
            if (action.Status == SdRptTbl.StatusType.Success && !action.HasNotRun)
            {
                return true;
            }
            action.Run(bw);
            switch (action.Status)
            {
                case SdRptTbl.StatusType.Info:
                case SdRptTbl.StatusType.Success:
                    if (action.IsReboot)
                    {
                        _reboot = true;
                        return false;
                    }
                    break;

                default:
                    _failed = true;
                    if (action.IsStopOnFailure)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Queues a copy of DebugActions so the bound list is not used up; with nothing to run the
        /// page moves on at once.
        /// </summary>
        void PerformDebugActions()
        {
            _failed = false;
            _reboot = false;

            var debug_actions = new Queue<DebugActionList.DebugActionListItem>(DebugActions);

            if (debug_actions.Count == 0)
            {
                ScanDialog.MoveNext();
                return;
            }

            _worker = StartSingleActionThread(debug_actions);
        }

        List<DebugActionList.DebugActionListItem> EnumerateDebugActions(out bool needs_confirmation)
        {
            if (_IsEnabling)
            {
                return EnumerateEnableDebugActions(out needs_confirmation);
            }
            else
            {
                return EnumerateDisableDebugActions(out needs_confirmation);
            }
        }

        /// <summary>
        /// Always starts with the system configure action. Example: one model with a1 (pre-reboot)
        /// and a2 (post-reboot) that requires a reboot gives actions [a1, a2, setup], pre [a1] and
        /// post [a2, setup]. With a reboot pending or done the result is [configure, a1, reboot,
        /// a2, setup], otherwise [configure, a1, a2, setup]. An action that is both pre- and
        /// post-reboot appears twice.
        /// </summary>
        List<DebugActionList.DebugActionListItem> EnumerateEnableDebugActions(out bool needs_confirmation)
        {
            needs_confirmation = false;
            var actions = new List<IDebugActionItem>();
            var pre_reboot_actions = new List<IDebugActionItem>();
            var post_reboot_actions = new List<IDebugActionItem>();
            var debug_actions = new List<IDebugActionItem>
            {
                new ConfigureSystemDebugAction(this, enable: true),
            };

            foreach (var model in SelectedDebugModels)
            {
                var debug_actions_on = model.DebugActionsOn;
                if (debug_actions_on != null)
                {
                    foreach (var action in debug_actions_on)
                    {
                        actions.Add(action);
                        if (action.IsPreReboot())
                        {
                            pre_reboot_actions.Add(action);
                        }
                        if (action.IsPostReboot())
                        {
                            post_reboot_actions.Add(action);
                        }
                        needs_confirmation |= action.ConfirmationRequired;

                    }
                }
            }

            // A model that needs a reboot adds a setup step that configures and saves the scan
            // settings, placed with the post-reboot actions.
            if (SelectedDebugModels.TrueForAny(m => m.RequiresReboot))
            {
                var reboot_setup = new DebugRebootSetupAction(ConfigureAndSaveScanSettings);
                actions.Add(reboot_setup);
                post_reboot_actions.Add(reboot_setup);
            }
            // The reboot layout is used again after the reboot so the list keeps its shape, and
            // StartSingleActionThread skips what need not run again.
            if (DebugRequiresReboot || ScanDialog.IsRebootedForDebug)
            {
                debug_actions.AddRange(pre_reboot_actions);
                debug_actions.Add(new RebootDebugAction(this));
                debug_actions.AddRange(post_reboot_actions);
            }
            else
            {
                debug_actions.AddRange(actions);
            }
            // A pending reboot always asks for confirmation, on top of any action that does.
            needs_confirmation |= DebugRequiresReboot;
            
            return debug_actions.ConvertAll(action => new DebugActionList.DebugActionListItem(action));
        }

        /// <summary>
        /// Restore order is the system action with enable false, then each selected model's off
        /// actions in model order, then a reboot cancel step if any model requires a reboot; there
        /// is no pre/post split.
        /// </summary>
        List<DebugActionList.DebugActionListItem> EnumerateDisableDebugActions(out bool needs_confirmation)
        {
            needs_confirmation = false;
            var actions = new List<IDebugActionItem>
            {
                new ConfigureSystemDebugAction(this, enable: false),
            };

            foreach (var model in SelectedDebugModels)
            {
                var debug_actions_off = model.DebugActionsOff;
                if (debug_actions_off != null)
                {
                    foreach (var action in debug_actions_off)
                    {
                        actions.Add(action);
                        needs_confirmation |= action.ConfirmationRequired;

                    }
                }
            }

            if (SelectedDebugModels.TrueForAny(m => m.RequiresReboot))
            {
                IDebugActionItem reboot_cancel = new DebugRebootCancelAction();
                actions.Add(reboot_cancel);
            }
            needs_confirmation |= DebugRequiresReboot;

            return actions.ConvertAll(action => new DebugActionList.DebugActionListItem(action));
        }

        /// <summary>
        /// Takes each plugin's live settings as the ones to restore later, then stores the previous
        /// and enabled settings; a product without a plugin keeps its earlier previous settings.
        /// </summary>
        void SaveCurrentDebugSettingsAsPrevious(IEnumerable<ProductItem> products)
        {
            foreach (var product in products)
            {
                if (product.Plugin != null)
                {
                    product.PreviousDebugSettings = product.Plugin.CurrentDebugSettings;
                }
            }
            SaveDebugSettingsToDb(products);
        }
        #endregion

        #region IControlDebug

        /// <summary>
        /// Saves the current settings before committing the enabled ones, so DisableDebug can put
        /// them back; any exception becomes false.
        /// </summary>
        public bool EnableDebug()
        {
            try
            {
                var products = SelectedDebugProducts;
                SaveCurrentDebugSettingsAsPrevious(products);
                foreach (var product in products)
                {
                    var new_config = product.EnabledDebugSettings;
                    if (new_config != null)
                    {
                        // Committed with restoring false here; restore below commits with restoring
                        // true.
                        new_config.Commit(restoring: false);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Products with no stored previous settings are left unchanged; any exception becomes
        /// false.
        /// </summary>
        public bool DisableDebug()
        {
            try
            {
                foreach (var product in SelectedDebugProducts)
                {
                    var old_config = product.PreviousDebugSettings;
                    if (old_config != null)
                    {
                        old_config.Commit(restoring: true);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region IDebugReboot
        
        public bool IsRebootedForDebug
        {
            get
            {
                return ScanDialog.IsRebootedForDebug;
            }
        }


        /// <summary>
        /// The scan and debug settings are saved and the ping is sent before the blocking reboot
        /// request, whose result is returned to the reboot action.
        /// </summary>
        public bool BeginReboot()
        {
            ConfigureAndSaveScanSettings();
            SendDebugRebootPing();

            return AppUi.Current.EnableReboot(AppUi.RebootType.DebugMode, blocking: true);
        }
        #endregion

        void ConfigureAndSaveScanSettings()
        {
            // Pretend the reproduce button was pressed.
            ScanDialog.ConfigureScan(null);

            SaveDebugSettingsToDb(SelectedDebugProducts);
        }

        /// <summary>
        /// Sends a JSON ping that records the debug-mode toggle and the names of the products
        /// involved.
        /// </summary>
        void SendDebugRebootPing()
        {
            JsonPing.Send(new UiActionProducts()
            {
                Activity = UiActivityType.ToggleDebugMode,
                Mode = UiModeType.Reproduce,
                Products = new List<ProductShortName>(GetDebugProducts()),
            });
        }

        /// <summary>
        /// A reboot is needed only while none has been done yet for debugging, the _RebootFailed
        /// flag is clear, and some selected model requires one.
        /// </summary>
        bool DebugRequiresReboot
        {
            get
            {
                return !_RebootFailed && !IsRebootedForDebug &&
                    SelectedDebugModels.Any(m => m.RequiresReboot);
            }
        }

        /// <summary>
        /// Writes only checked products that have both previous and enabled settings, keyed by
        /// ShortName, so a repeated name keeps the last one. No database is opened when none
        /// qualify. Previous settings are saved first, so a failure on the applied ones leaves them
        /// written; each exception in its inner chain is shown before the exception is rethrown.
        /// </summary>
        void SaveDebugSettingsToDb(IEnumerable<ProductItem> products)
        {
            var old_cfg = new Dictionary<string, DebugModel>();
            var new_cfg = new Dictionary<string, DebugModel>();
            foreach (var product in products)
            {
                if (product.IsChecked == true)
                {
                    var old_product_cfg = product.PreviousDebugSettings;
                    var new_product_cfg = product.EnabledDebugSettings;
                    if (old_product_cfg != null && new_product_cfg != null)
                    {
                        old_cfg[product.ShortName] = old_product_cfg;
                        new_cfg[product.ShortName] = new_product_cfg;
                    }
                }
            }
            if (old_cfg.Count > 0)
            {
                var old_debug_values = new DebugValueCollection(old_cfg);
                var new_debug_values = new DebugValueCollection(new_cfg);
                using (var db = App.Current.Sdb.OpenDb())
                {
                    old_debug_values.SaveToDb(db, "ProdDebug.PreviousSettings");
                    try
                    {
                        new_debug_values.SaveToDb(db, "ProdDebug.AppliedSettings");
                    }
                    catch (Exception e)
                    {
                        for (; e != null; e = e.InnerException)
                        {
                            SdMessageBox.Show(e.ToString());
                        }
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Products whose ShortName is in both loaded sets are checked in scan_products and added
        /// to debug_products as new items carrying both settings; a missing set gives an empty
        /// dictionary and adds nothing.
        /// </summary>
        internal static void ReloadDebugSettingsFromDb(
            IEnumerable<ProductItem> scan_products,
            ICollection<ProductItem> debug_products)
        {
            // Debug settings are retrieved from the database in order to get
            // the previously enabled and restored debug settings. We check if
            // the products are still in debug mode by reading them from the
            // plugins, but always compare their debug settings with what is
            // stored in the database. This is mainly to avoid disabling debug
            // in products that are already in debug mode.
            var active_debug_settings = ReadActiveDebugConfigForProducts(scan_products);

            DebugValueCollection old_cfg;
            DebugValueCollection new_cfg;
            using (var db = App.Current.Sdb.OpenDb())
            {
                old_cfg = DebugValueCollection.LoadFromDb(db, "ProdDebug.PreviousSettings");
                new_cfg = DebugValueCollection.LoadFromDb(db, "ProdDebug.AppliedSettings");
            }

            // The previous set is loaded against the live plugin settings and the applied set
            // against that result, so these two loads must run in this order.
            var debug_cfg_old = old_cfg == null ? null : old_cfg.Load(active_debug_settings);
            var debug_cfg_new = new_cfg == null ? null : new_cfg.Load(debug_cfg_old);
            debug_cfg_old = debug_cfg_old ?? new Dictionary<string, DebugModel>();
            debug_cfg_new = debug_cfg_new ?? new Dictionary<string, DebugModel>();

            foreach (var product in scan_products)
            {
                DebugModel cfg_old, cfg_new;
                if (debug_cfg_new.TryGetValue(product.ShortName, out cfg_new) &&
                    debug_cfg_old.TryGetValue(product.ShortName, out cfg_old))
                {
                    product.IsChecked = true;
                    debug_products.Add(new ProductItem(product.Plugin)
                    {
                        PreviousDebugSettings = cfg_old,
                        EnabledDebugSettings = cfg_new,
                        IsChecked = true,
                    });
                }
            }
        }

        /// <summary>
        /// Includes only plugins that report debug logging and return non-null current settings,
        /// keyed by ShortName.
        /// </summary>
        static Dictionary<string, DebugModel> ReadActiveDebugConfigForProducts(
            IEnumerable<ProductItem> scan_products)
        {
            var active_debug_configs = new Dictionary<string, DebugModel>();

            foreach (var product in scan_products)
            {
                if (product.Plugin != null && product.Plugin.HasDebugLogging)
                {
                    var debug_cfg = product.Plugin.CurrentDebugSettings;
                    if (debug_cfg != null)
                    {
                        active_debug_configs[product.ShortName] = debug_cfg;
                    }
                }
            }

            return active_debug_configs;
        }
    }
}
