/*
 * Routes the analyzer window's lifecycle. Once the framework's initial data collection completes,
 * the window content is replaced with a new scanning control. When the scan reports a result, the
 * window closes and navigation moves on. Closing the window is forwarded to the scanning control
 * while it is shown, so an unfinished scan can be cancelled first. Only a COMPLETED_WITH_ERRORS
 * result records a completion flag, adds the analyzer report and a save page, and navigates to the
 * analyzer page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.SEPAnalyazer;
using ScanStatus = Alvovio.Diag.SEPAnalyazer.ScanStatus;
using Alvovio.Help;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Products
{
    [Localize]
    public class SEPAnalyzerMainVM : WindowViewModel<SEPAnalyzerMain>
    {
        public LtString WindowTitle { get; set; }

        // Constructor
        public SEPAnalyzerMainVM(SEPAnalyzerMain window)
            : base(window)
        {
            this.WindowTitle = "SEPAnalyzerTool_LT";
            // OnPluginsLoaded calls StartSEPAnalysis through this subscription, so the scan starts
            // without user action once startup data collection finishes.
            BrileRoUi3.Current.Startup.InitialDataCollectionCompleted.Subscribe(OnPluginsLoaded);
        }

        internal void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Exceptions raised while forwarding the closing event are swallowed; e.Cancel is
                // changed only by the scanning control.
                if (this.View.Content is SEPAnalyzerScanning)
                {
                    (this.View.Content as SEPAnalyzerScanning).Window_Closing(sender, e); 
                }
            }
            catch { }
        }
        private void OnPluginsLoaded(object sender, EventArgs e)
        {
            StartSEPAnalysis();
        }

        internal void StartSEPAnalysis()
        {

            var VM = new SEPAnalyzerScanningVM();
            var SEPAnalyzerScanning = VM.View;
            SEPAnalyzerScanning.Host = this.View;
            // SizeToContent is set before the new content is assigned, so the window resizes to
            // fit the scanning control.
            this.View.SizeToContent = SizeToContent.WidthAndHeight;
            this.View.Content = null;
            this.View.Content = SEPAnalyzerScanning;

        }

        internal void StopSEPAnalysis(ScanStatusData Result)
        {
            // A status not listed here matches no case, so nothing happens and the window stays
            // open.
            switch (Result.Status)
            {
                case ScanStatus.SUCCESSFUL:
                    {
                        this.CloseWindow();
                        AppUi.Current.Navigate(AppUi.Button.Next.ToString(), null);
                        break;

                    }
                case ScanStatus.CANCELLED:
                    {
                        this.CloseWindow();
                        AppUi.Current.Navigate(AppUi.Button.Next.ToString(), null);
                        break;

                    }
                // Only this case shows the result message to the user before closing.
                case ScanStatus.CONNECTION_FAILED:
                    {
                        LtMessageBox.Show(Result.Message);
                        this.CloseWindow();
                        AppUi.Current.Navigate(AppUi.Button.Next.ToString(), null);
                        break;
                    }
                case ScanStatus.COMPLETED_WITH_ERRORS:
                    {
                        this.CloseWindow();

                        // The flag is written through a database opened and disposed here, keyed
                        // with this view model's ObjectName.
                        using (Db db = App.Current.Sdb.OpenDb())
                        {
                            DbVar.Set(db, "SEPAnalyzer.ScanCompleted", true, new ObjectName(this));
                        }

                        new SEPAnalyzerAddReport(null).Run();
                        BrileRoUi3.Current.AddSavePage();
                        ((AppUi)AppUi3.Current).Navigate("SEPAnalyzer_LT", null);

                        // The menu item reads AddedReport after ShowDialog returns and disables
                        // itself when it is true.
                        this.View.AddedReport = true;
                        break;

                    }
            }
        }

    }
}
