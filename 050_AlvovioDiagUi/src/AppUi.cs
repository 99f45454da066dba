using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Help;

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

        /// <summary>The buttons of the menu, named as the menu looks them up.</summary>
        public enum Button
        {
            Home, MenuHome, Back, Next, GOTO, Save, Exit, BOTH,
            Products, Information, Collection, Results, Report, ToReport, BestPractices,
            ThreatScan, ThreatAnalysisReport, LoadPointEx, ERsScripts, OptOutTrendDetails,
            AlvovioPreviousScans, PowerEraser,
        }

        public enum TopMenuButtons
        {
            Reports,
        }

        public enum UiType
        {
            dialog,
            Wizard,
            DEBUG,
        }

        public delegate void DisplayUiExtEventHandler(UiProperties.UiDotNetType dotNet, UiProductScans uiProductScan);

        /// <summary>Raised when the UI asks the products to show their scan extensions.</summary>
        public event DisplayUiExtEventHandler DisplayUiExt;

        public static AppUi Current { get; protected set; }

        public RebootType RebootState { get; protected set; }

        public List<Product> ProductList { get; protected set; } = new List<Product>();

        /// <summary>The products' proactive-service menu blocks (the UI's ProactiveServiceMenu shows them).</summary>
        public List<ICustomMenuItems> ProactiveServiceMenuItems { get; } = new List<ICustomMenuItems>();

        /// <summary>True when the open report was collected on this machine.</summary>
        public void OnDisplayUiExt(UiProperties.UiDotNetType dotNet, UiProductScans uiProductScan)
        {
            if (DisplayUiExt != null) DisplayUiExt(dotNet, uiProductScan);
        }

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
