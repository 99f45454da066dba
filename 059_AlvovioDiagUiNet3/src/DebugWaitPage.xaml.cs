/*
 * Shows a wait page inside the ScanOptions2 wizard while debug logging is on or after a reboot for
 * debugging, and lets the user continue or cancel. When the page loads, the view model picks its
 * button and message keys from the host's reboot flags, and NeedsShown skips the page once the
 * scan is canceled. Continue advances the host's wizard. Cancel marks the scan canceled, then
 * either advances, once the debug action has run, or closes the host. Leaving through OnHide
 * disables debug unless the user declines the cancel warning.
 */
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class DebugWaitPage : UserControl
    {
        internal ScanOptions2 Host { get; set; }
		internal DebugWaitPageViewModel ViewModel { get { return DataContext as DebugWaitPageViewModel; } }

		/// <summary>
		/// Constructor
		/// </summary>
		public DebugWaitPage(ScanOptions2 host)
            : base()
        {
            InitializeComponent();
            Host = host;

            // Host is assigned first because the view model reads View.Host in its Loaded handler
            // and in NeedsShown.
            this.DataContext = new DebugWaitPageViewModel(this);
        }

		/// <summary>
		/// Resume the scan.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
            // Does nothing if the host or its view model is missing.
            if (Host != null && Host.ViewModel != null)
            {
                Host.ViewModel.NextPage();
            }
        }

        /// <summary>
        /// Make sure debugging is disabled and the window is closed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (Host != null)
            {
                Host.ViewModel.IsScanCanceled = true; // Debug needs this to be set before clicking close
				if (Host.ViewModel.DebugActionExecuted)
				{
					Host.ViewModel.NextPage(); // Can't cancel after debug is reset so NextPage to get on the progress page
				}
				else
				{
                    // Closing the host goes through ScanOptions2.Window_Closing, which refuses
                    // while that window is disabled.
                    Host.OnCancel();
				}
			}
		}
    }

    [Localize]
    class DebugWaitPageViewModel : UserControlViewModel<DebugWaitPage>, IScanOptionsPage
    {
        /// <summary>
        /// DebugWaitPageViewModel constructor.
        /// </summary>
        public DebugWaitPageViewModel()
            : base()
        {
            Init();
        }

        /// <summary>
        /// DebugWaitPageViewModel constructor.
        /// </summary>
        /// <param name="page"></param>
        public DebugWaitPageViewModel(DebugWaitPage page)
            : base(page)
        {
            Init();
        }

        public void AfterShow()
		{
		}

        void Init()
        {
            // Only the cancel text is fixed here; the other texts depend on the host's debug flags
            // and are set once the page has loaded.
            CancelText = "Cancel_LT";
            Loaded += new ViewModelEventHandler(DebugWaitPageViewModel_Loaded);
        }

        void DebugWaitPageViewModel_Loaded(object sender, object eventArgs)
        {
            // IsRebootedForDebug is tested before IsRebootForDebug, so if both are set the page
            // shows the post-restart texts with a Continue button.
            if (View.Host.ViewModel.IsRebootedForDebug)
            {
                ButtonLabel = "ContinueScan_LT";
                DebugLogEnabledText = "DebugLoggingEnabled_LT";
                ReproduceText = "DebugRestartComplete_LT";
                WillRestoreText = LtString.Format("WillRestorePriorDebugSettings_LT", Help.UiNames.ThisApp);
            }
            else if (View.Host.ViewModel.IsRebootForDebug)
            {
                ButtonLabel = "Reboot_LT";
                DebugLogEnabledText = "RestartRequiredForDebug_LT";
                ReproduceText = "DebugRestartPending_LT";
                WillRestoreText = LtString.Format("IfYouDoNotWishToRestart_LT", Help.UiNames.ThisApp);
            }
            else
            {
                ButtonLabel = "ContinueScan_LT";
                DebugLogEnabledText = "DebugLoggingEnabled_LT";
                ReproduceText = "PleaseReproduceProblem_LT";
                WillRestoreText = LtString.Format("WillRestorePriorDebugSettings_LT", Help.UiNames.ThisApp);
            }
            // Refreshes the localized text after all four keys are assigned.
            UpdateIsoText();
        }

        public bool NeedsShown
        {
            get {
                // A canceled scan hides the page even when debugging is enabled.
                if (View.Host.ViewModel.IsScanCanceled)
                    return false;

                return View.Host.ViewModel.IsDebugEnabled || View.Host.ViewModel.IsRebootedForDebug; 
            }
        }
        public UserControl Page { get { return this.Control as UserControl; } }

        public void OnShow() {  }

        public bool OnHide(bool canceling)
        {
            if (canceling)
            {
                if (Ui.LtMessageBox.Show("DebugCancelWarning_LT", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                    return false;
                // The flag is set only after the user confirms. DisableDebug then runs for both a
                // confirmed cancel and a normal move to the next page.
                View.Host.ViewModel.IsScanCanceled = true;
            }
            View.Host.ViewModel.DisableDebug();
            return true;
        }

        public void FinalizeForScan() { }

        /// <summary>
        /// Button label: ContinueScan_LT or Reboot_LT.
        /// </summary>
        public LtString ButtonLabel { get; set; }

        /// <summary>
        /// Cancel_LT
        /// </summary>
        public LtString CancelText { get; set; }

        /// <summary>
        /// DebugLoggingEnabled_LT or RestartRequiredForDebug_LT.
        /// </summary>
        public LtString DebugLogEnabledText { get; set; }

        /// <summary>
        /// DebugRestartPending_LT, DebugRestartComplete_LT, or PleaseReproduceProblem_LT.
        /// </summary>
        public LtString ReproduceText { get; set; }

        /// <summary>
        /// WillRestorePriorDebugSettings_LT or IfYouDoNotWishToRestart_LT.
        /// </summary>
        public LtString WillRestoreText { get; set; }
    }
}
