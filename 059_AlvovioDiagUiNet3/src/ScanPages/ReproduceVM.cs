/*
 * Drives the page shown after debug logging is enabled, where the user reproduces an issue and
 * then moves on. OnLoaded fills the bound header, step and note properties with _LT strings,
 * choosing the Selsarex consumer set or the standard set, and reads DEBUGTIMERVALUE from the
 * database. When that value is positive, a one-second DispatcherTimer and a Stopwatch run a
 * countdown of that many minutes that calls ScanDialog.MoveNext when it ends; TimerCmd pauses and
 * resumes it. Cancel and exit ask for confirmation, mark the step and advance, and a system
 * shutdown sends a usage ping. The file also holds the Save control's code-behind.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Pings;
using Alvovio.Help.UI;
using Timer = System.Windows.Threading.DispatcherTimer;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    [Localize]
    public class ReproduceVM : ScanStepPageVM<Reproduce>
    {
        /// <summary>
        /// Backing fields for the bound text properties; each holds an _LT string or a formatted
        /// one set in OnLoaded.
        /// </summary>
        private string           _HeaderText;
        private string           _HeaderDescription;
        private string           _Step1Text;
        private string           _Step1Description;
        private string           _Step2Text;
        private string           _Step2Description;
        private string           _Step3Text;
        private string           _Step3Description;
        private string           _Step4Text;
        private string           _Step4Description;
        private string           _NoteText;
        private string           _NoteDescription;
        private string           _PauseResumeLabel;
        private string           _RemaintingTime;
        private bool             _IsTimerVisible;
        /// <summary>
        /// Full length of the countdown; it is never decreased, and the time left is worked out on
        /// each tick as this minus the stopwatch's elapsed time.
        /// </summary>
        private TimeSpan         remainingTime;
        private StatusType       _HeaderStatus;
        /// <summary>
        /// Countdown length in minutes read from the database; null or 0 means no countdown and a
        /// hidden timer.
        /// </summary>
        private uint?            DebugTimerInterval;
        /// <summary>
        /// The owning step, whose IsCanceling and IsExiting flags are set when the user confirms a
        /// cancel or exit.
        /// </summary>
        private ReproduceStep    _Step;
        public string HeaderText
        {
            get { return _HeaderText; }
            set { Set("HeaderText", ref _HeaderText, value); }
        }

        public string HeaderDescription
        {
            get { return _HeaderDescription; }
            set { Set("HeaderDescription", ref _HeaderDescription, value); }
        }

        public string Step1Text
        {
            get { return _Step1Text; }
            set { Set("Step1Text", ref _Step1Text, value); }
        }

        public string Step1Description
        {
            get { return _Step1Description; }
            set { Set("Step1Description", ref _Step1Description, value); }
        }

        public string Step2Text
        {
            get { return _Step2Text; }
            set { Set("Step2Text", ref _Step2Text, value); }
        }

        public string Step2Description
        {
            get { return _Step2Description; }
            set { Set("Step2Description", ref _Step2Description, value); }
        }
        public string Step3Text
        {
            get { return _Step3Text; }
            set { Set("Step3Text", ref _Step3Text, value); }
        }

        public string Step3Description
        {
            get { return _Step3Description; }
            set { Set("Step3Description", ref _Step3Description, value); }
        }
        public string Step4Text
        {
            get { return _Step4Text; }
            set { Set("Step4Text", ref _Step4Text, value); }
        }

        public string Step4Description
        {
            get { return _Step4Description; }
            set { Set("Step4Description", ref _Step4Description, value); }
        }

        public string NoteText
        {
            get { return _NoteText; }
            set { Set("NoteText", ref _NoteText, value); }
        }

        public string NoteDescription
        {
            get { return _NoteDescription; }
            set { Set("NoteDescription", ref _NoteDescription, value); }
        }

        public string PauseResumeLabel
        {
            get { return _PauseResumeLabel; }
            set { Set("PauseResumeLabel", ref _PauseResumeLabel, value); }
        }

        /// <summary>
        /// Countdown text in hh:mm:ss form, refreshed by dt_Tick while the stopwatch runs.
        /// </summary>
        public string RemaintingTime
        {
            get { return _RemaintingTime; }
            set { Set("RemaintingTime", ref _RemaintingTime, value); }
        }

        /// <summary>
        /// Unlike the Set-based properties, this setter raises PropertyChanged on every assignment.
        /// </summary>
        public  bool IsTimerVisible
        {
            get { return _IsTimerVisible; }
            set { _IsTimerVisible = value; OnPropertyChanged("IsTimerVisible"); }
        }

        /// <summary>
        /// Each read builds a new RelayCommand; the pause or resume state lives in PauseResumeLabel
        /// itself, with "Pause_LT" meaning the countdown is running.
        /// </summary>
        public ICommand TimerCmd
        {
            get
            {
                return new RelayCommand(o=>
                {
                    if( PauseResumeLabel == "Pause_LT")
                    {
                        // Pausing stops only the stopwatch; the timer keeps ticking, and dt_Tick's
                        // IsRunning check keeps the shown time from changing.
                        if (stopWatch.IsRunning)
                            stopWatch.Stop();

                        PauseResumeLabel = "Resume_LT";
                    }
                    else
                    {
                        // Resuming restarts the stopwatch, which carries on from the elapsed time
                        // it already had.
                        stopWatch.Start();
                        timer.Start();
                        PauseResumeLabel = "Pause_LT";
                    }
                    
                });
            }
        }

        /// <summary>
        /// Read from UiProperties on each access and raises no change notification of its own.
        /// </summary>
        public bool IsConsumer { get { return UiProperties.Current.UiProductDisplayMode == ProductBrand.Selsarex; } }

        /// <summary>
        /// The header description is empty unless the machine was restarted for debugging, so this
        /// hides that line in the normal case.
        /// </summary>
        [DependsOn("HeaderDescription")]
        public bool IsHeaderDescriptionVisible { get { return !string.IsNullOrEmpty(HeaderDescription); } }

        public StatusType HeaderStatus
        {
            get
            {
                return _HeaderStatus;
            }
            set
            {
                _HeaderStatus = value;
                OnPropertyChanged("HeaderStatus");
            }
        }

        /// <summary>
        /// Sets every text property before the countdown starts, so the page is filled even when no
        /// timer value is stored.
        /// </summary>
        protected override void OnLoaded()
        {
            HeaderStatus = StatusType.Debug;
            HeaderText = "DebugLoggingEnabled_LT";
            Step1Text = IsConsumer ? "SelsarexConsumerStep1Text_LT" : "ReproduceYourIssue_LT";
            Step1Description = IsConsumer ? "SelsarexConsumerStep1Description_LT" : "DebugLogsAreNowBeingGenerated_LT";
            // In standard mode the step text is formatted with the Next button's label, so the
            // instruction names the button the user has to click.
            Step2Text = IsConsumer ? "SelsarexConsumerStep2Text_LT" : LtString.Format("DebugClickButton_LT", "Next_LT");
            Step2Description = IsConsumer ? "SelsarexConsumerStep2Description_LT" : LtString.Format("WillRestorePriorDebugSettings_LT", UiNames.ThisApp);
            Step3Text = IsConsumer ? "SelsarexConsumerStep3Text_LT" : string.Empty;
            Step3Description = IsConsumer ? "SelsarexConsumerStep3Description_LT" : string.Empty;
            Step4Text = IsConsumer ? LtString.Format("SelsarexConsumerStep4Text_LT", "Next_LT") : string.Empty;
            Step4Description = IsConsumer ? LtString.Format("SelsarexConsumerStep4Description_LT","Next_LT") : string.Empty;
            NoteText = "NoteText_LT";
            NoteDescription = IsConsumer ? LtString.Format( "SelsarexConsumerNoteDescription_LT", "Next_LT" ) : LtString.Format("NoteDescription_LT", "Next_LT");

            if (ScanDialog.IsRebootedForDebug)
            {
                HeaderDescription = "DebugRestartedForDebug_LT";
            }
            else
            {
                HeaderDescription = "";
            }

            PauseResumeLabel = "Pause_LT";
            // Removed either by the handler itself after the first event or in OnClosed.
            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                DebugTimerInterval = DbVar.Get<uint?>(db, "DEBUGTIMERVALUE");
            }
            if (DebugTimerInterval != null && DebugTimerInterval > 0)
            {
                // The stored value is minutes, so 5 gives 00:05:00; a stored value above
                // int.MaxValue makes int.Parse throw.
                remainingTime = new TimeSpan(0, int.Parse(DebugTimerInterval.Value.ToString()), 0);
                IsTimerVisible = true;
                timer.Tick += dt_Tick;
                timer.Interval = new TimeSpan(0, 0, 0, 1);
                stopWatch.Start();
                timer.Start();
            }
            else
            {
                IsTimerVisible = false;
            }
        }

        /// <summary>
        /// Example with a 5-minute countdown: after 65 s elapsed, left is 3:55 and the label reads
        /// "00:03:55".
        /// </summary>
        private void dt_Tick(object sender, EventArgs e)
        {
            TimeSpan ts = stopWatch.Elapsed;
            TimeSpan left = remainingTime - ts;
            // The check looks at the whole hour, minute and second parts, so 0.4 s left already
            // counts as finished, and once the time is past zero all three parts are negative.
            if (left.Hours <= 0 && left.Minutes <= 0 && left.Seconds <= 0)
            {
                ScanDialog.MoveNext();
            }
            if (stopWatch.IsRunning)
            {
                RemaintingTime = string.Format("{0:00}:{1:00}:{2:00}", (remainingTime - ts).Hours, (remainingTime - ts).Minutes, (remainingTime - ts).Seconds);
            }
        }


        /// <summary>
        /// Sends the ping only for a system shutdown, not a logoff. The handler detaches first, so
        /// it runs at most once.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
            if (e.Reason == Microsoft.Win32.SessionEndReasons.SystemShutdown)
            {
                JsonPing.Send(new UiActionProducts()
                {
                    Activity = UiActivityType.RebootFromFixPendingDebugSettings,
                    Mode = UiModeType.Consumer,
                    Products = new List<ProductShortName>(GetDebugProducts())
                }); 
            }
        }
        private Timer timer = new System.Windows.Threading.DispatcherTimer();
        private Stopwatch stopWatch = new Stopwatch();

        /// <summary>
        /// The dialog subscription made here is removed in OnClosed.
        /// </summary>
        public ReproduceVM(ReproduceStep step) : base(step) { _Step = step; ScanDialog.PropertyChanged += ScanDialog_PropertyChanged; }
        protected override void OnClosed()
        {
            ScanDialog.PropertyChanged -= ScanDialog_PropertyChanged;
            Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
        }

        private void ScanDialog_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // IsVisible depends on ScanDialog.IsDebugConfigured, so a change there is passed on as
            // a change of IsVisible.
            if (e.PropertyName == "IsDebugConfigured")
            {
                OnPropertyChanged("IsVisible");
            }
        }

      
        /// <summary>
        /// Stops the timer and zeroes the stopwatch before leaving, so no further tick can call
        /// MoveNext from this page.
        /// </summary>
        public override bool ConfirmNavigateFrom()
        {
            timer.Stop();
            timer.IsEnabled = false;
            stopWatch.Reset();
            return base.ConfirmNavigateFrom();
        }
        /// <summary>
        /// Both return false; a confirmed cancel or exit goes through the step flags and MoveNext
        /// instead.
        /// </summary>
        public override bool ConfirmCancel() { ConfirmCancel(false); return false; }
        public override bool ConfirmExit() { ConfirmCancel(true); return false; }

        private void ConfirmCancel(bool exiting)
        {
            // The message box returns the label of the chosen button, so the result is compared
            // with "Yes_LT".
            if (LtMessageBox.Show("DebugCancelWarning_LT", UiNames.ThisApp, "Yes_LT", "No_LT") == "Yes_LT")  // Yes
            {
                this._Step.IsCanceling = true;
                this._Step.IsExiting = exiting;
                ScanDialog.MoveNext();
            }
        }
        public override bool IsBackAllowed { get { return false; } }
        /// <summary>
        /// Once a cancel has been confirmed the page reports itself hidden.
        /// </summary>
        public override bool IsVisible { get { return ScanDialog.IsDebugConfigured && !_Step.IsCanceling; } }
        public override bool IsRebootShown { get { if (!IsConsumer) { return false; } return true; } }
    }

	/// <summary>
	/// Interaction logic for Save.xaml
	/// </summary>
	public partial class Save : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Builds the control's visual tree from its XAML through InitializeComponent.
		/// </summary>
		public Save()
		{
			this.InitializeComponent();
		}
	}
}
