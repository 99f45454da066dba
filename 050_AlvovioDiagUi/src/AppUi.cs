using System.Collections.Generic;
using System.ComponentModel;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// The running diagnostic UI as the shared UI code sees it. The WPF application (AppUi3 in
    /// SharedUi3) derives from it, sets Current and does the work.
    /// </summary>
    public abstract class AppUi
    {
        public enum RebootType
        {
            Off,
            AskUser,
            Reboot,
            Scan,
            Debug,
            DebugMode,
            DiagAfter,
            Service,
            DataCollection,
            BetweenHealthChecks,
            CleanupCompleted,
            PublishReportOnStartup,
            RebootCommandAfterFix,
            ReportBasedTakeaction,
            WizProdReboot,
            SPE,
            SpeRootKit,
            AfterRootKit,
            AfterSafeModeFail,
            RebootForSmr,
            SmrThreatListRemoval,
            ThreatAnalysis,
            ThreatScan,
            ThreatsDetected,
        }

        public static AppUi Current { get; protected set; }

        public RebootType RebootState { get; protected set; }

        public List<Product> ProductList { get; protected set; } = new List<Product>();

        /// <summary>True when the open report was collected on this machine.</summary>
        public abstract bool IsSameMachine();
        /// <summary>True when the open report was collected in this run of the program.</summary>
        public abstract bool IsSameSession();
        /// <summary>Asks for a reboot of the given kind; false when none was set.</summary>
        public abstract bool EnableReboot(RebootType rebootType, bool blocking);
        /// <summary>Closes the open report; false when the user refused.</summary>
        public abstract bool CloseReport();
        public abstract void OpenReport(string filename, BackgroundWorker bw);
        public abstract void OnReportOpened();
        public abstract void Shutdown();
    }
}
