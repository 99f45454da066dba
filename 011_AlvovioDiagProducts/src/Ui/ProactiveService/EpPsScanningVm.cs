/*
 * Scanning step for the analyzer. The background scan runs only when there is no status yet or no
 * results are available, and the completion handler routes by the resulting status. A completed
 * scan records a database flag that the add-report action reads before adding the report page.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Ui.Net3.ScanPages;
using Alvovio.Diag.SEPAnalyazer;
using ScanStatus = Alvovio.Diag.SEPAnalyazer.ScanStatus;
using System.ComponentModel;

namespace Alvovio.Diag.Products.Ui.ProactiveService
{
    public class EpPsScanningVm : ScanningVM
    {
        protected override bool Scan(BackgroundWorker bw)
        {
            // An existing status with results is reused, so no new scan starts; true is returned
            // in every case.
            if (SEPAnalyzerScan.Current.ScanStatusData == null || SEPAnalyzerScan.Current.ScanStatusData.Status == ScanStatus.NO_RESULTS_AVAILBLE)
                SEPAnalyzerScan.Current.Scan(bw);
            return true;
        }

        protected override void OnScanCompleteUi(RunWorkerCompletedEventArgs e)
        {
            string goto_button = null;

            // NO_RESULTS_AVAILBLE and ANALYZING go to Next, and COLLECT_ERROR shows the status
            // message first. Any status not listed leaves goto_button null, so the base handler
            // runs instead.
            switch (SEPAnalyzerScan.Current.ScanStatusData.Status)
            {
                case ScanStatus.NO_RESULTS_AVAILBLE:
                case ScanStatus.ANALYZING:
                    goto_button = AppUi.Button.Next.ToString();
                    break;
                case ScanStatus.COLLECT_ERROR:
                    LtMessageBox.Show(SEPAnalyzerScan.Current.ScanStatusData.Message);
                    goto_button = AppUi.Button.Next.ToString();
                    break;
                case ScanStatus.COMPLETE:
                    using (Framework.Db db = App.Current.Sdb.OpenDb())
                    {
                        // This flag must be set before SEPAnalyzerAddReport runs, because that
                        // action adds the report page only when the flag reads true.
                        DbVar.Set<bool>(db, "SEPAnalyzer.ScanCompleted", true, new ObjectName(this));
                    }

                    var pageCmd = new SEPAnalyzerAddReport();
                    pageCmd.Run();
                    BrileRoUi3.Current.AddSavePage();
                    goto_button = "SEPAnalyzer_LT";
                    break;
            }

            // Once a target is chosen, the dialog closes and navigation goes to it: either the
            // Next button or the analyzer page.
            if (string.IsNullOrEmpty(goto_button) == false)
            {
                ScanDialog.Close(this);
                AppUi.Current.Navigate(goto_button);
            }
            else
                base.OnScanCompleteUi(e);
        }
    }
}
