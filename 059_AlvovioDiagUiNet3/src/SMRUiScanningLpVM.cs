/*
 * Drives the scanning dialog in load point analysis mode. When the view model's Created event
 * fires, it resets the progress sub-item to indeterminate and starts a background worker that
 * refreshes the repository database availability. When the worker completes, the handler
 * subscribes to the scan's completion event and starts the scan. Cancellation and completion both
 * record a final result on the main view model's UI view model before the base class handles the
 * rest.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    internal class SMRUiScanningLpVM : SMRUiScanningViewModel, ISMRUiScanningVM
    {
        public override string Source
        {
            get { return "LPA"; }
        }

        public override string Title
        {
            get { return "  Alvovio Load Point Analysis"; }
        }

        LpSettings _LpSettings;
        List<SmrLpRegValue> _RegValueList = new List<SmrLpRegValue>();
        BackgroundWorker worker = new BackgroundWorker();

        internal SMRUiScanningLpVM(SMRHomePageButton SMRHomePageButton) : base(SMRHomePageButton)
        {
            Created += new ViewModelEventHandler(SMRUiScanning_Created);
            _LpSettings = (_SMRHomePageButton.ViewModel as LPAMainViewModel).LpSettings;
        }

        void SMRUiScanning_Created(object sender, object eventArgs)
        {
            App.Current.ProgressSubItem.Reset(
                ProgressModeType.Indeterminate,
                "ScanningLoadPoints_LT",
                100,
                1);

            // DoWork runs CheckRepDb on a thread-pool thread, and RunWorkerCompleted raises DoScan
            // afterwards on the UI thread that called RunWorkerAsync, so the scan starts only
            // after the availability check has ended.
            worker.DoWork += new DoWorkEventHandler(CheckRepDb);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DoScan);
            worker.RunWorkerAsync();
        }

        void CheckRepDb(object sender, DoWorkEventArgs e)
        {
            _SMRHomePageButton.SmrScan.UpdateIsRepDbAvailable();
        }

        void DoScan(object sender, RunWorkerCompletedEventArgs e)
        {
            _SMRHomePageButton.SmrScan.ScanComplete += new SmrScanBase.SmrScanCompleteHandler(ScanComplete);
            _SMRHomePageButton.SmrScan.StartScan();         
        }

        #region Scanning

        public override void SetScanCanceled()
        {
            _SMRHomePageButton.SmrScan.CancelScan();
            (_SMRHomePageButton.ViewModel as LPAMainViewModel).LPAUiViewModel.FinalResult = FinalResultType.Aborted;
        }

        public override void ScanComplete(FinalResultType result, System.Exception ex)
        {
            // Any result other than Aborted or Error is normalised to Completed, so a
            // FindingsFound report is recorded here as Completed.
            if (result != FinalResultType.Aborted &&
                result != FinalResultType.Error)
            {
                result = FinalResultType.Completed;
            }

            (_SMRHomePageButton.ViewModel as LPAMainViewModel).LPAUiViewModel.FinalResult = result;
            
            base.ScanComplete(result, ex);
        }

        #endregion
    }
}
