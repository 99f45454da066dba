namespace AutofixUi3
{
    using System.ComponentModel;

    public partial class App
    {
        /// <summary>
        /// What the shared UI code asks of the running application, as the autofix program answers it: it
        /// runs on the machine and in the session it reopened after the reboot, and shows no report.
        /// </summary>
        partial class AutofixAppUi3
        {
            public override bool IsSameMachine()
            {
                return true;
            }

            public override bool IsSameSession()
            {
                return true;
            }

            /// <summary>A reboot asked for is the one App makes when it exits (RestartOs).</summary>
            public override bool EnableReboot(RebootType rebootType, bool blocking)
            {
                RebootState = rebootType;
                RestartOs = true;
                return true;
            }

            /// <summary>No report is open, so there is none to close.</summary>
            public override bool CloseReport()
            {
                return true;
            }

            /// <summary>The autofix program opens no report.</summary>
            public override void OpenReport(string filename, BackgroundWorker bw)
            {
            }

            public override void OnReportOpened()
            {
            }
        }
    }
}
