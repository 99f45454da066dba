/*
 * Drives the scanning dialog in eraser mode. On Created it shows an indeterminate progress step
 * while a background worker refreshes the static repository database availability flag. When that
 * finishes, the dialog either closes at once because no repository database is available, or it
 * switches the progress text and starts the scan. On completion it normalises the result, records
 * it on the main view model's UI view model, saves the program list if there is one, and hands off
 * to the base class.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Alvovio.Diag.Smr;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Ui.Net3
{
    internal class SMRUiScanningVM : SMRUiScanningViewModel
    {
        public override string Source
        {
            get { return "SPE"; }
        }

        public override string Title
        {
            get { return "  Alvovio Power Eraser"; }
        }

        BackgroundWorker worker = new BackgroundWorker();

        internal SMRUiScanningVM(SMRHomePageButton SMRHomePageButton) : base(SMRHomePageButton)
        {
            Created += new ViewModelEventHandler(SMRUiScanning_Created);
        }

        void SMRUiScanning_Created(object sender, object eventArgs)
        {
            App.Current.ProgressSubItem.Reset(
                ProgressModeType.Indeterminate,
                "TestingRepConnection_LT",
                100,
                1);

            worker.DoWork += new DoWorkEventHandler(CheckRepDb);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(DoScan);
            worker.RunWorkerAsync();
        }

        void CheckRepDb(object sender, DoWorkEventArgs e)
        {
            _SMRHomePageButton.SmrScan.UpdateIsRepDbAvailable();
        }

        /// <summary>
        /// Runs on the UI thread after the worker completes, so closing the window here is allowed;
        /// SPEButScan later reads the same static flag to tell the user why there are no results.
        /// </summary>
        void DoScan(object sender, RunWorkerCompletedEventArgs e)
        {
            // No rep db, should not scan
            if (SmrScanBase.IsRepDbAvailable == false)
            {
                (Control as Window).Close();
                return;
            }

            App.Current.ProgressSubItem.Reset(
                ProgressModeType.Indeterminate,
                "CheckingUpdatedDefs_LT",
                100,
                1);

            _SMRHomePageButton.SmrScan.ScanComplete += new SmrScanBase.SmrScanCompleteHandler(ScanComplete);
            _SMRHomePageButton.SmrScan.StartScan();         
        }

        public override void SetScanCanceled()
        {
            _SMRHomePageButton.SmrScan.CancelScan();
            (_SMRHomePageButton.ViewModel as SPEMainViewModel).SPEUiViewModel.FinalResult = FinalResultType.Aborted;
        }

        public override void ScanComplete(FinalResultType result, Exception ex)
        {
            // Every result other than Aborted or Error becomes FindingsFound, and the filter
            // counts are refreshed only in that case.
            if (result != FinalResultType.Aborted &&
                result != FinalResultType.Error)
            {
                result = FinalResultType.FindingsFound;

                // Update filter counts
                _SMRHomePageButton.SetFilterCounts();
            }

            (_SMRHomePageButton.ViewModel as SPEMainViewModel).SPEUiViewModel.FinalResult = result;

            // Saving takes the program list, the definition status and the definitions; when there
            // is no program list, nothing is saved.
            if(_SMRHomePageButton.SmrScan.SmrProgramList != null)
            {
                new SpeSave().Save(_SMRHomePageButton.SmrScan.SmrProgramList, _SMRHomePageButton.SmrScan.Smr.DefStatus, _SMRHomePageButton.SmrScan.Smr.GetDefinitions(string.Empty));
            }

            base.ScanComplete(result, ex);
        }
    }
}
