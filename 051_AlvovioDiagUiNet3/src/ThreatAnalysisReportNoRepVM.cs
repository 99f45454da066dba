/*
 * Drives the report page shown when the threat scan ran without the reputation database. Three
 * flags (IsTestingRepDb, IsOffline, IsOnline) carry the database status, which the constructor and
 * a successful proxy dialog re-test. UpdateRepDbStatus sets the testing state and subscribes a
 * one-shot handler to the shared ThreatAnalysisRepDbStatus.Current before asking it to update. The
 * handler swaps testing for offline or online. CompleteReport runs the scan completion under a
 * progress dialog and, if the database was then available, asks the owning report view model to
 * refresh, which replaces this page.
 */
#pragma warning disable 1591 //Ignores warnings for missing xml comments.

using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class ThreatAnalysisReportNoRepVM : UserControlViewModel<ThreatAnalysisReportNoRep>
    {
        /// <summary>
        /// Owning report; CompleteReport calls its Update so it can swap in the complete view.
        /// </summary>
        private ThreatAnalysisReportVM _MainReport;

        private bool _IsTestingRepDb = false;
        private bool _IsOffline = false;
        private bool _IsOnline = false;

        public LtString TitleStr { get; set; }
        public LtString ScanHadNoRepStr { get; set; }
        public LtString MustBeCompletedStr { get; set; }
        public LtString TestingRepDbStr { get; set; }
        public LtString OfflineStr { get; set; }
        public LtString ChangeProxyStr { get; set; }
        public LtString CompleteReportStr { get; set; }
        public LtString SaveReportStr { get; set; }

        /// <summary>
        /// Each value is a localization key assigned to an LtString property for binding.
        /// </summary>
        private void InitStrings()
        {
            TitleStr = "AlvovioThreatAnalysis_LT";
            ScanHadNoRepStr = "ThreatScan_Offline_NoRep_LT";
            MustBeCompletedStr = "ThreatScan_Offline_MustComplete_LT";
            TestingRepDbStr = "TestingRepDb_LT";
            OfflineStr = "ThreatScan_Offline_Instructions_LT";
            ChangeProxyStr = "ChangeProxySettings_LT";
            CompleteReportStr = "CompleteReport_LT";
            SaveReportStr = "SaveReport_LT";
        }

        public bool IsTestingRepDb
        {
            get { return this._IsTestingRepDb; }
            set
            {
                this._IsTestingRepDb = value;
                OnPropertyChanged("IsTestingRepDb");
            }
        }

        public bool IsOffline
        {
            get { return this._IsOffline; }
            set
            {
                this._IsOffline = value;
                OnPropertyChanged("IsOffline");
            }
        }

        public bool IsOnline
        {
            get { return this._IsOnline; }
            set
            {
                this._IsOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }

        /// <summary>
        /// Read afresh on every get and never raised through OnPropertyChanged, so bindings only
        /// see it on their first read.
        /// </summary>
        public bool IsSameSession
        {
            get { return AppUi.Current.IsSameSession(); }
        }

        /// <summary>
        /// Each get builds a new RelayCommand, as do the other two command properties.
        /// </summary>
        public System.Windows.Input.ICommand ProxySettingsCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    bool? result = new ThreatAnalysisProxySettings().ShowDialog();
                    // True only when the dialog returned true; a false or null result skips the
                    // re-test.
                    if (result.GetValueOrDefault() && result.HasValue)
                    {
                        UpdateRepDbStatus();
                    }
                });
            }
        }

        public System.Windows.Input.ICommand CompleteReportCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    CompleteReport();
                });
            }
        }

        public System.Windows.Input.ICommand SaveReportCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    AppUi.Current.Navigate("SaveReport_LT", null);
                });
            }
        }

        public ThreatAnalysisReportNoRepVM(ThreatAnalysisReportVM report)
        {
            InitStrings();

            this._MainReport = report;
            UpdateRepDbStatus();
        }

        /// <summary>
        /// Testing state is set first so the page shows the test in progress. Subscribing must come
        /// before UpdateStatus, or a change raised during that call would be missed.
        /// </summary>
        private void UpdateRepDbStatus()
        {
            this.IsOffline = false;
            this.IsOnline = false;
            this.IsTestingRepDb = true;
            
            ThreatAnalysisRepDbStatus.Current.PropertyChanged += RepStatusChanged;
            ThreatAnalysisRepDbStatus.Current.UpdateStatus();
        }

        /// <summary>
        /// Unsubscribes on the first PropertyChanged of any property, so repeated UpdateRepDbStatus
        /// calls never stack handlers. Any status other than NotAvailable counts as online, and
        /// exactly one of IsOffline and IsOnline ends true.
        /// </summary>
        private void RepStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            ThreatAnalysisRepDbStatus.Current.PropertyChanged -= RepStatusChanged;
            this.IsTestingRepDb = false;
            this.IsOffline = (ThreatAnalysisRepDbStatus.Current.RepDbStatus == ThreatAnalysisRepDbStatus.Status.NotAvailable);
            this.IsOnline = !this.IsOffline;
        }

        /// <summary>
        /// The bool returned by CompleteReport is not read; success is judged afterwards from
        /// WasRepDbAvailable.
        /// </summary>
        private void CompleteReport()
        {
            QuickProgressVM<bool> qp = new QuickProgressVM<bool>("CompletingReportDots_LT", bw => { return ThreatScan.CompleteReport(bw); });
            qp.ShowDialog();

            if (ThreatScanSettings.Current.WasRepDbAvailable)
            {
                this._MainReport.Update();
            }
        }

        private bool DoCompleteReport(System.ComponentModel.BackgroundWorker bw)
        {
            return ThreatScan.CompleteReport(bw);
        }
    }
}
