/*
 * Abstract base for scan-progress windows. The bindable progress properties read
 * App.Current.ProgressSubItem, whose ProgressUpdated event is hooked in the constructor. Each
 * update flag is mapped to the matching change notifications. SmrMessage turns scan status codes
 * into progress increments, Reset calls or a repository-availability flag. CancelButtonClicked
 * unhooks progress before calling the overridable SetScanCanceled, and ScanComplete closes the
 * window in either interactive or silent mode.
 */
using System;
using System.Windows;
using System.Windows.Forms;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Smr;
using Help = Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    internal abstract class SMRUiScanningViewModel : WindowViewModel<SMRUiScanning>, ISMRUiScanningVM
    {
        /// <summary>
        /// Set only by the constructor that takes a home button; null when the parameterless
        /// constructor is used.
        /// </summary>
        protected Ui.SMRHomePageButton _SMRHomePageButton;

        #region SMRUiScanningViewModel properties

        // The window title.
        public abstract string Title { get; }

        public abstract string Source { get; }

        /// <summary>
        /// Plain auto-property that raises no change notification.
        /// </summary>
        public bool IsRepServerAvailable {get; set;}

        #endregion SMRUiScanningViewModel properties

        #region Exposed properties for the WPF XAML bindings.

        // The message for cancel
        public LtString CancelStr { get; set; }

        // The string describing the current operation
        //"Operation" - Describes the current operation
        //"Process" 1 - Describes minor progress within an operation
        public string Operation { get { return ((LtString)App.Current.ProgressSubItem.Operation).Text; } }
        public string Message { get { return App.Current.ProgressSubItem.Message.Text; } }

        // Progress bar, sets the value as a percentage of the PBMax
        //"Proccess" 2 - Progress bar for a minor progress component of an operation
        public double ProgressBarValue { get { return App.Current.ProgressSubItem.PositionFP; } }

        // Progress bar maximum.
        //"Proccess" 2 - Progress bar for a minor progress component of an operation
        public double ProgressBarMax { get { return 1.0; } }
        public double ProgressBarMin { get { return 0; } }
        public string ProgressText { get { return App.Current.ProgressSubItem.ProgressText; } }

        #endregion Exposed properties for the WPF XAML bindings.

        /// <summary>
        /// The event on the shared progress object keeps a reference to this instance until
        /// UnHookProgress runs.
        /// </summary>
        internal SMRUiScanningViewModel() : base()
        {
            Init();

            // Hook the progress events to update the UI
            App.Current.ProgressSubItem.ProgressUpdated += new Progress.ProgressUpdatedEventHandler(ProgressSubItemUpdated);
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the progress hook is added once even though
        /// Init runs twice.
        /// </summary>
        internal SMRUiScanningViewModel(Ui.SMRHomePageButton SMRHomePageButton) : this()
        {
            _SMRHomePageButton = SMRHomePageButton;
            Init();
        }

        private void Init()
        {
            CancelStr = "Cancel_LT";
        }
        
        public void CancelButtonClicked()
        {
            UnHookProgress();
            SetScanCanceled();
        }

        public virtual void SetScanCanceled()
        {

        }

        protected void UnHookProgress()
        {
            // A new delegate instance still detaches the handler, because delegate equality
            // compares target and method.
            App.Current.ProgressSubItem.ProgressUpdated -= new Progress.ProgressUpdatedEventHandler(ProgressSubItemUpdated);
        }

        private void ProgressSubItemUpdated(Progress sender, Progress.UpdateType type)
        {
            // The update type is a flag set tested bit by bit. For example, Message plus Position
            // raises Message, ProgressBarValue and ProgressText.
            if ((type & Progress.UpdateType.Message) == Progress.UpdateType.Message)
            {
                OnPropertyChanged("Message");
            }
            if ((type & Progress.UpdateType.Operation) == Progress.UpdateType.Operation)
            {
                OnPropertyChanged("Operation");
            }
            if ((type & Progress.UpdateType.Position) == Progress.UpdateType.Position)
            {
                OnPropertyChanged("ProgressBarValue");
                OnPropertyChanged("ProgressText");
            }
            if ((type & Progress.UpdateType.MaxCount) == Progress.UpdateType.MaxCount)
            {
                OnPropertyChanged("ProgressBarMax");
            }
        }

        private void ProgressOverallUpdated(Progress sender, Progress.UpdateType type)
        {
        }

        /// <summary>
        /// Each status code becomes a progress increment, a progress reset or a repository flag
        /// change.
        /// </summary>
        protected void SmrMessage(SmrStatusCode status, string message, string param, int result)
        {
            string getCount;
            switch (status)
            {
                case SmrStatusCode.mSTART:
                    if (!string.IsNullOrEmpty(param))
                    {
                        // A param of "120 items" becomes "120", so the progress is reset to 120
                        // items. Any other remaining text makes Convert.ToInt32 throw. An empty
                        // param skips the reset but still increments.
                        getCount = param.Replace(" items", string.Empty);
                        App.Current.ProgressSubItem.Reset(Alvovio.Help.ProgressModeType.LP_item, Convert.ToInt32(getCount));
                    }
                    // The shown text is a tag key, two line breaks and the raw param.
                    App.Current.ProgressSubItem.Increment("ProcessingDataLP_LT" + Environment.NewLine + Environment.NewLine + param, true);
                    break;
                case SmrStatusCode.mSCAN_FILE:
                    App.Current.ProgressSubItem.Increment("EvaulatingFile_LT" + Environment.NewLine + Environment.NewLine + param, true);
                    break;
                case SmrStatusCode.mGATHER:
                    App.Current.ProgressSubItem.Increment("ExaminingLP_LT" + Environment.NewLine + Environment.NewLine + param, true);
                    break;
                case SmrStatusCode.mDETAIL:
                    App.Current.ProgressSubItem.Increment("GatheringLP_LT" + Environment.NewLine + Environment.NewLine + param, true);
                    break;
                // Opening and saving both show the same compiling tag with no param.
                case SmrStatusCode.M_DELETA_OPEN:
                    App.Current.ProgressSubItem.Increment("CompilingData_LT", true);
                    break;
                case SmrStatusCode.M_DELETA_SAVE:
                    App.Current.ProgressSubItem.Increment("CompilingData_LT", true);
                    break;

                // New Rep Server error messages
                case SmrStatusCode.mREP_CREATE_FILE_FAIL:
                // Both repository failures only clear the process-wide static IsRepDbAvailable
                // flag and add no progress step.
                case SmrStatusCode.mREP_BAD_RESPOND:
                    Alvovio.Diag.Smr.SmrScanBase.IsRepDbAvailable = false;
                    break;
                default:
                    // Unlisted codes show the status name, message and param on separate lines.
                    App.Current.ProgressSubItem.Increment(status.ToString() + Environment.NewLine + message + Environment.NewLine + param, true);
                    break;
            }
        }

        /// <summary>
        /// Interactive completion marks App.Current.Sdb dirty before closing the window; silent
        /// completion closes through the base without setting that flag.
        /// </summary>
        public virtual void ScanComplete(FinalResultType result, Exception ex)
        {
            // When not in silent Mode, simply close the Dialog
            if (IsSilentMode == false)
            {
                App.Current.Sdb.IsDirty = true;
                ((Window)(Control as SMRUiScanning)).Close();
            }
            else
                Close(this);
        }
    }
}
