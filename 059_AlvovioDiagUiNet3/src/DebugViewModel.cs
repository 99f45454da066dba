/*
 * Wizard page that reports the debug state and handles a possible service reboot. On Loaded it
 * subscribes to AppUi.Closing and either restores the settings saved before a reboot or decides
 * reboot mode. In reboot mode it saves the current settings and relabels Next. Leaving the page,
 * whether by Next, Back or app close, runs AppUi_Closing, which unsubscribes itself and turns
 * debug off unless the app is closing for a reboot. Next also runs the disable actions in a
 * DebugActionsWizViewModel dialog when there are any.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Alvovio.Help;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    internal class DebugViewModel : WizPageViewModel<Debug>
    {
        /// <summary>
        /// Set once the user accepts the reboot, so AppUi_Closing keeps the debug settings for
        /// after the restart.
        /// </summary>
        private bool _IsRebootClosingApp = false;
        private string _StatusText;
        //Graphical interface components
        public LtString DbgVarRecreateText { get; set; }
        public LtString DbgVarDbgOff { get; set; }
        public LtString DbgVarNeedReboot { get; set; }
        public LtString DbgVarRebootButton { get; set; }
        public LtString DbgVarRunAfterReboot { get; set; }

        /// <summary>
        /// Set on Loaded from Wiz.IsRebootRequired; it stays false on the return-from-reboot path.
        /// </summary>
        public bool IsRebootMode { get; private set; }

        public override string DisplayName
        {
            get
            {
                return "DebugViewModel_DisplayName_LT";
            }
        }

        public override WizPageViewModel.SdScrollBarVisibility HorizontalScrollBar
        {
            get
            {
                return WizPageViewModel.SdScrollBarVisibility.Hidden;
            }
        }

        public override string Title
        {
            get
            {
                return "DebugViewModel_Title_LT";
            }
        }

        public override bool IsBackEnabled
        {
            get
            {
                return false;
            }
        }

        public override bool IsNextPageExit
        {
            get
            {
                // In reboot mode, Next leaves the wizard instead of moving to another page.
                return IsRebootMode;
            }
        }

        public string StatusText
        {
            get
            {
                return _StatusText;
            }
            set
            {
                _StatusText = value;
                // Raises the change so the bound status text updates on every assignment.
                OnPropertyChanged("StatusText");
            }
        }

        public DebugViewModel()
        {
            StatusText = "DebugViewModel_EnableDbg_LT";
            IsRebootMode = false;

            // Register Page Events
            Loaded += DebugViewModel_Loaded;
            Unloaded += DebugViewModel_Unloaded;

            // Get localized Vars
            DbgVarRecreateText = "DebugViewModel_DbgVarRecreateText_LT";
            DbgVarDbgOff = "DebugViewModel_DbgVarDbgOff_LT";
            DbgVarNeedReboot = "DebugViewModel_DbgVarNeedReboot_LT";
            DbgVarRebootButton = "DebugViewModel_DbgVarRebootButton_LT";
            DbgVarRunAfterReboot = "DebugViewModel_DbgVarRunAfterReboot_LT";
        }

        /// <summary>
        /// Overrides the inherited IsPrevPageOk
        /// </summary>
        public override bool IsPrevPageOk
        {
            get
            {
                // Going back runs the same closing logic as exiting, so debug is reverted before
                // the previous page shows.
                AppUi_Closing(this, null);
                return true;
            }
        }

        // ---------------------------------------------
        // |            Page Event Handlers            |
        // ---------------------------------------------
        private void DebugViewModel_Unloaded(object sender, object eventArgs)
        {
            //unregister events on AppUi
            AppUi.Current.Closing -= AppUi_Closing;
        }
        private void DebugViewModel_Loaded(object sender, object eventArgs)
        {
            // Register for Application Events.
            AppUi.Current.Closing += AppUi_Closing;

            // is returning from reboot
            if (AppUi.Current.RebootState == AppUi.RebootType.Service)
            {
                // Returning from the reboot clears the reboot request and reloads the settings
                // saved on the earlier run.
                StatusText = "DebugViewModel_RebootReturn_LT";
                AppUi.Current.ClearReboot();

                //Load the debug settings that were saved in the previous run of the wizard
                Wiz.LoadPreviousSettingsFromDb();
            }
            else
            {
                IsRebootMode = Wiz.IsRebootRequired;

                if (IsRebootMode)
                {
                    // Save the currently set debug settings so we can restore if the user exits
                    Wiz.SavePreviousSettingsToDb();
                    Wiz.FindButton(WizButton.ButtonType.Next).Text = LtStringEx.Translate("Reboot_LT");
                }
                else
                {
                    Wiz.FindButton(WizButton.ButtonType.Next).Text = LtStringEx.Translate("Next_LT");

                }

                StatusText = "DebugViewModel_DbgEnabled_LT";
                // IsRebootMode has a plain private setter, so its change is raised here by hand.
                OnPropertyChanged("IsRebootMode");
            }
        }
        /// <summary>
        /// Unsubscribes first, so a later Closing event does not run this again after a direct
        /// call. Removing an absent handler does nothing.
        /// </summary>
        private void AppUi_Closing(object sender, EventArgs e)
        {
            // App is being closed
            AppUi.Current.Closing -= AppUi_Closing;

            // Check if the user is leaving the wiz  
            if (!_IsRebootClosingApp)
            {
                // Check if the product selection page is present, if so, revert the settings.
                if (Wiz.FindPage<SelectProductViewModel>() as SelectProductViewModel != null)
                {
                    Wiz.DisableDebug();
                }
            }
        }

        public override bool IsNextPageOk
        {
            get
            {
                // ask to reboot
                if ((IsRebootMode)
                    && (LtMessageBox.Show(LtString.Format("DebugViewModel_RebootDlg_LT", Environment.NewLine), "", MessageBoxButtons.YesNo) == DialogResult.Yes))
                {
                    // The reboot is requested before the flag is set, so the AppUi_Closing call
                    // below skips DisableDebug.
                    AppUi.Current.EnableReboot(AppUi.RebootType.Service, true);
                    _IsRebootClosingApp = true;
                }

                // disable debug feature
                AppUi_Closing(this, null);

                // Make sure there are debug actions to execute before running the debug actions window
                if (Wiz.DebugActionsToExecute())
                {
                    // Passing false makes the dialog run the Off actions. If RebootState is
                    // Service at this point, its constructor collects no actions.
                    DebugActionsWizViewModel DebugActionsModel = new DebugActionsWizViewModel(Wiz.WorkingDebugSettings,false);
                    DebugActionsModel.ShowDialog();
                }
                // Always allows leaving, whatever the dialog results were.
                return true;
            }
        }

    }
}
