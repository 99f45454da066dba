/*
 * Shows how many partial LPA files the local database holds and what share of them is digitally
 * signed, and lets the user either leave the home screen or start a background collect-and-test
 * run. The view model comes from one of two routes: setting IsCreatedByXaml to true on the control
 * builds it with the control itself, while code builds it with a home view model and a home page
 * button. Close then picks its route from which of these was supplied. The worker's progress and
 * completion handlers update the status text, save the LPA status and refresh the LPA page.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Smr;
using System.ComponentModel;
using Alvovio.Diag.Framework.Win.SMR;
using SW = System.Windows;
using Alvovio.Help;
using System.Windows.Threading;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class LpaNoRepDb : UserControl
    {
        /// <summary>
        /// Backing flag for IsCreatedByXaml; once set to true it stays true.
        /// </summary>
        bool _IsCreatedByXaml;
        public bool IsCreatedByXaml
        {
            get { return _IsCreatedByXaml; }
            // Only a change from false to true has an effect, so the view model is built at most
            // once; setting false, or true a second time, does nothing.
            set
            {
                if (value && !IsCreatedByXaml)
                {
                    _IsCreatedByXaml = value;
                    DataContext = new LpaNoRepDbViewModel(this);
                }
            }
        }

        public LpaNoRepDb()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the close action to the view model, which decides between leaving the home screen
        /// and starting the background update.
        /// </summary>
        private void Button_Close(object sender, RoutedEventArgs e)
        {
            (DataContext as LpaNoRepDbViewModel).Close();
        }
    }

    /// <summary>
    /// View model behind LpaNoRepDb. It loads its counts once in Init and drives a BackgroundWorker
    /// whose handlers run in order: LpaUpdate, then LpaUpdateProgressChanged, then LpaUpdateDone.
    /// </summary>
    [Localize]
    public class LpaNoRepDbViewModel : UserControlViewModel<LpaNoRepDb>
    {
        BackgroundWorker _Bw;
        ISMRHomeViewModel _ISMRHomeViewModel;
        SMRHomePageButton _SMRHomePageButton;
        /// <summary>
        /// Total row count of the LPA file table, read in Init; it is the divisor of every
        /// percentage.
        /// </summary>
        int _LpaCnt;
        int _LpaUnSignedFileCnt;
        private LtString _UpdateStatus;


        /// <summary>
        /// True only for the constructor that receives a home page button; LpaUpdate uses it to
        /// decide whether a proxy configuration is available.
        /// </summary>
        public bool IsCreatedByCode { get { return _SMRHomePageButton != null; } }
        public LtString ButtonText { get; set; }
        public LtStringEx Total { get; set; }
        public LtStringEx Signed { get; set; }

        public LtString UpdateStatus
        {
            get { return _UpdateStatus; }
            // The setter translates the new value into the current language using a language
            // database opened just for this call. It raises no change notification, so callers
            // call OnPropertyChanged("UpdateStatus") themselves.
            set
            {
                using (var dbLang = App.Current.OpenDbLang())
                {
                    _UpdateStatus = value;
                    if (_UpdateStatus != null)
                    {
                        _UpdateStatus.SetTranslation(App.Current.Iso, dbLang);
                    }
                }
            }
        }

        public bool IsUpdating { get; set; }
        public LtString NoAccessToRepDbStr { get; set; }
        public LtString MustVerifyUnsignedStr { get; set; }
        public LtString SaveForRepLaterStr { get; set; }

        public LpaNoRepDbViewModel(LpaNoRepDb lpaNoRepDb)
            : base(lpaNoRepDb)
        {
            ButtonText = "CompleteReport_LT";
            Init();
        }

        /// <summary>
        /// Code route: Close will call ExitHome on the given home view model when it is non-null,
        /// instead of running the update.
        /// </summary>
        public LpaNoRepDbViewModel(ISMRHomeViewModel iSMRHomeViewModel, SMRHomePageButton SMRHomePageButton)
        {
            ButtonText = "SaveReport_LT";
            IsUpdating = false;
            _ISMRHomeViewModel = iSMRHomeViewModel;
            _SMRHomePageButton = SMRHomePageButton;
            Init();
        }

        void Init()
        {
            NoAccessToRepDbStr = "NoAccessToRepDb_LT";
            MustVerifyUnsignedStr = "MustVerifyUnsigned_LT";
            SaveForRepLaterStr = LtString.Format("SaveForRepLater_LT", "Alvovio Diagnostic Tool");

            // When App.Current is null, no database is opened, so the counts stay zero and Total
            // and Signed stay null.
            if (App.Current != null)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    _LpaCnt = GetLpaFileCount(db);
                    Total = new LtStringEx("PartialLpa_LT", _LpaCnt);
                    int signedFileCnt = new SmrLpRep().GetSignedFileCount(db);
                    Signed = GetPercentLt("LpaDigitalSig_LT", signedFileCnt);
                }
            }
        }

        /// <summary>
        /// The localized string receives both the fraction and the raw count, for example 3 signed
        /// files of 12 gives 0.25 and 3.
        /// </summary>
        private LtStringEx GetPercentLt(string ltid, int cnt)
        {
            return new LtStringEx(ltid,GetPercent(cnt), cnt);
        }

        private float GetPercent(int value)
        {
            // This is float division, so a zero _LpaCnt yields NaN or infinity rather than an
            // exception.
            return ((float)value) / _LpaCnt;
        }


        public void Close()
        {
            if (_ISMRHomeViewModel != null)
            {
                _ISMRHomeViewModel.ExitHome(FinalResultType.Patial);
            }
            else
            {
                // IsUpdating and UpdateStatus are set before the worker starts so the UI shows
                // progress right away; each change is announced by hand.
                IsUpdating = true;
                OnPropertyChanged("IsUpdating");
                UpdateStatus = "CollectingRep_LT";
                OnPropertyChanged("UpdateStatus");
                _Bw = new BackgroundWorker();
                _Bw.RunWorkerCompleted += LpaUpdateDone;
                _Bw.WorkerReportsProgress = true;
                _Bw.ProgressChanged += LpaUpdateProgressChanged;
                _Bw.DoWork += LpaUpdate;
                _Bw.RunWorkerAsync();
            }
        }

        private int GetLpaFileCount(Db db)
        {
            Sql<Tables.SmrLpFileTbl> sqlLpFile = new Sql<Tables.SmrLpFileTbl>(db);
            return sqlLpFile.RowCount();
        }

        float GetSignedPercent()
        {
            return ((float)(_LpaCnt - _LpaUnSignedFileCnt)) / _LpaCnt;
        }

        private void LpaUpdate(object sender, DoWorkEventArgs e)
        {
            // The proxy settings come from the button's scan settings when a button was given;
            // otherwise Collect receives null.
            SmrProxyConfiguration proxyConfig = IsCreatedByCode ? _SMRHomePageButton.SmrScan.SmrSetting.Proxy.GetProxyConfig() : null;
            new SmrLpRep().Collect(proxyConfig);
            // Reporting progress between Collect and Test switches the status text to the running
            // stage before the test begins.
            _Bw.ReportProgress(0, null);
            new SmrLpTest().Test();
        }

        private void LpaUpdateProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            UpdateStatus = "RunningLpa_LT";
            OnPropertyChanged("UpdateStatus");
        }

        /// <summary>
        /// Handlers are detached so the worker keeps no references to this view model. The status
        /// is saved as complete only when the update raised no error.
        /// </summary>
        private void LpaUpdateDone(object sender, RunWorkerCompletedEventArgs e)
        {
            _Bw.RunWorkerCompleted -= LpaUpdateDone;
            _Bw.DoWork -= LpaUpdate;
            _Bw.ProgressChanged -= LpaUpdateProgressChanged;

            if (e.Error == null)
                new LpaStatus().Save(LpaStatus.StatusType.Complete);

            // The LPA page is refreshed whether or not the worker failed, and any exception from
            // that refresh is dropped.
            try
            {
                LpaPage.Current.Update();
            }
            catch (Exception)
            {
            }
        }
    }
}
