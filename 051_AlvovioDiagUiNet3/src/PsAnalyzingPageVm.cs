/*
 * Shows progress while a ProactiveServiceFlowDoc is built for the given class name on a background
 * worker. When the work ends, the page closes itself, adds a new page of type T to the
 * application, moves the wizard on and navigates to that page. Back and Next stay disabled, so the
 * page is left only when the work completes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework.Win;
using Progress = Alvovio.Diag.Framework.Progress;

namespace Alvovio.Diag.Ui.Net3
{
    public class PsAnalyzingPageVm<T> : WizardPageVM<PsAnalyzingPage> where T : ProactiveServicesPage, new()
    {
        public override bool IsVisible
        {
            get
            {
                return true;
            }
        }

        public override bool IsBackAllowed
        {
            get
            {
                return false;
            }
        }

        public override bool IsNextAllowed
        {
            get
            {
                return false;
            }
        }
        public Progress Progress { get { return _Progress; } }

        private readonly string _ClassName;
        readonly BackgroundWorker _Bw = new BackgroundWorker();
        readonly Progress _Progress = new Progress();
        ProactiveServiceFlowDoc _EnforcePsFlowDoc;

        public PsAnalyzingPageVm(WizardStep step, string className) : base(step)
        {
            _ClassName = className;
        }

        protected override void OnLoaded()
        {
            // The bar is sized for three steps, and each ProgressChanged report from the worker
            // advances it by one.
            Progress.Reset(ProgressModeType.Visible, LtString.Format("Analyzing_LT"), 3);
            _Bw.WorkerReportsProgress = true;
            _Bw.WorkerSupportsCancellation = true;
            _Bw.DoWork += new DoWorkEventHandler(StartAnalyzis);
            _Bw.ProgressChanged += new ProgressChangedEventHandler(_Bw_ProgressChanged);
            _Bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AnalyzisDone);
            _Bw.RunWorkerAsync();
        }

        void StartAnalyzis(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the flow document is handed the worker itself.
            _EnforcePsFlowDoc = new ProactiveServiceFlowDoc(_Bw);
            _EnforcePsFlowDoc.CreateDoc(_ClassName);
        }

        void _Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _Progress.Increment();
            OnPropertyChanged("Progress");
        }

        void AnalyzisDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // OnLoaded attaches these handlers each time it runs, so removing them here keeps a
            // later load from running each handler twice.
            _Bw.DoWork -= new DoWorkEventHandler(StartAnalyzis);
            _Bw.ProgressChanged -= new ProgressChangedEventHandler(_Bw_ProgressChanged);
            _Bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(AnalyzisDone);
            Close(this);
        }

        protected override void OnClosed()
        {
            // The result page is created only here, after the analysis has finished, and is
            // reached by its Name.
            var page = new T();
            AppUi3.Current.AddPage(page);
            Wizard.MoveNext();
            AppUi3.Current.Navigate(page.Name);
        }
    }
}
