using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class RelaunchingOverlayVM : LoadingOverlayVM
    {
        public RelaunchingOverlayVM()
            : base(null)
        {
            Label = LtString.Format("{1}...", "Loading_LT");

            var startup = BrileRoUi3.Current.Startup;
            startup.ProgressChanged += (s, e) =>
                {
                    ProgressChanged(e);
                };
            // Setup resumes only after the database has been reopened following a relaunch.
            startup.ReOpenSdbCompleted.Subscribe(Startup_ReOpenSdbCompleted);
        }

        void Startup_ReOpenSdbCompleted(object sender, EventArgs e)
        {
            // The home page is added before any overlay is queued or report shown, so they have a
            // page beneath them.
            BrileRoUi3.Current.AddPage(new HomePage());
            BrileRoUi3.Current.AddPage(new ReportPage());
            BrileRoUi3.Current.OnRelaunched();
            // The clean-up left over until after the reboot (DalreLinStartup registers it for the Minimal context).
            SdFactory.Create<IPostRebootCleanup>(TranslationContext.Minimal).PostRebootCleanup();

            // Other reboot states only land on the home page.
            switch (BrileRoUi3.Current.RebootState)
            {
                 case AppUi.RebootType.DataCollection:
                     BrileRoUi3.Current.QueueOverlay(new ScanOverlayVM(ScanOverlayVM.Mode.DataCollection, false), false);
                     break;

                 case AppUi.RebootType.Scan:
                 case AppUi.RebootType.ThreatsDetected:
                     BrileRoUi3.Current.QueueOverlay(new ScanOverlayVM(ScanOverlayVM.Mode.ThreatScan, false), false);
                     break;

                 case AppUi.RebootType.CleanupCompleted:
                 // a fix that asked for the reboot (AskUser; ReportBasedTakeaction is a SafeMode result's, which no fix
                 // returns): the report page is shown; nothing runs the fix again
                 case AppUi.RebootType.ReportBasedTakeaction:
                 case AppUi.RebootType.AskUser:
                     BrileRoUi3.Current.Navigate("Report_LT", null);
                     break;
            }

            // The loading overlay closes itself in every case once the follow-up work is queued.
            Close(this);
        }
    }
}
