/*
 * Drives one analyzer scan for the scanning control. OnCreated subscribes to the shared scan's
 * completion and progress events, clears ScanFinished and starts the scan. Progress messages
 * update OverallProgress only when their BarId is "Overall"; other bars are ignored. On completion
 * the handlers are unsubscribed, ScanFinished is set, and the result is passed to the host
 * window's view model, which decides where to navigate. Cancelling asks for a Yes/No confirmation
 * before the shared scan is told to stop.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.SEPAnalyazer;
using Alvovio.Help;
using Progress = Alvovio.Diag.Framework.Progress;

namespace Alvovio.Diag.Products
{
    public class SEPAnalyzerScanningVM : UserControlViewModel<SEPAnalyzerScanning>
    {

        private ProgressModel _OverallProgress = new ProgressModel();

        public SEPAnalyzerScanningVM()
        {
        }

        public SEPAnalyzerScanningVM(SEPAnalyzerScanning page) : base(page)
        {
        }
        
        public Progress Overall
        {
            get { return App.Current.ProgressOverall; }
        }


        public bool ScanFinished { get; set; }
        public bool TrustedConnection { get; set; }

        public void CancelScan(bool ask = false)
        {
            lock (this)
            {
                if (LtMessageBox.Show("CancelScan_LT", "Alvovio Diagnostic Tool", "Yes_LT", "No_LT") == "Yes_LT")
                {
                    SEPAnalyzerScan.Current.CancelScan();
                }
            }
        }

        protected override void OnCreated()
        {
            SEPAnalyzerScan.Current.ScanComplete += SEPAnalyzerScanComplete;
            SEPAnalyzerScan.Current.ProgressChanged += ScanProgressChanged;
            ScanFinished = false;
            SEPAnalyzerScan.Current.StartScan();
        }

        private void SEPAnalyzerScanComplete(ScanStatusData Result)
        {
            // Unsubscribing before the hand-off keeps a later scan on the shared instance from
            // calling back into this view model.
            SEPAnalyzerScan.Current.ScanComplete -= SEPAnalyzerScanComplete;
            SEPAnalyzerScan.Current.ProgressChanged -= ScanProgressChanged;
            ScanFinished = true;

            (Control as SEPAnalyzerScanning).Host.ViewModel.StopSEPAnalysis(Result);
   

        }


        private void ScanProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // UserState is cast to ProgressMessage; if the cast or the update throws, the
                // exception is swallowed and that report is dropped.
                UpdateProgress((ProgressMessage)e.UserState);
            }
            catch
            {
            }
        }

        private void UpdateProgress(ProgressMessage pm)
        {
            switch (pm.BarId)
            {
                case "Overall":
                    OverallProgress.Update(pm);
                    break;

                default:
                    break;
            }
        }


        public ProgressModel OverallProgress
        {
            get { return _OverallProgress; }
        }
    }
}
