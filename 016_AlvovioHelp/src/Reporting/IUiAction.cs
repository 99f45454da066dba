/*
 * Defines the UI mode and activity enums and the contract pairing one of each.
 */
using Alvovio.Diag.Framework;
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    /// <summary>
    /// Ui is zero and the default; None is 3, so an unset mode reads as Ui, not None.
    /// </summary>
    public enum UiModeType
    {
        Ui,
        Silent,
        // names callers use
        Incident,
        None,
        Support
    }

    /// <summary>
    /// HealthCheck is zero and the default. Values follow declared order, so the names added after
    /// CancelUpload (28) start at CustomScan, 29.
    /// </summary>
    public enum UiActivityType
    {
        HealthCheck,
        PreInstall,
        ForSupportStandardData,
        ForSupportAllData,
        ForSupportLogFilesOnly,
        Spe,
        Lpa,
        CheckVip,
        SearchKb,
        BrowseForums,
        OpenCaseOnline,
        ContactTechSupport,
        ContactCustomerCare,
        EnableDebug,
        DisableDebug,
        RebootForDebug,
        ThreatScan,
        WatchVideo,
        OpenReport,
        OpenReportBrileRo,
        OpenReportBrileRoViewer,
        ContactSelsarexSupport,
        UploadForAgentPickup,
        SfdcLoginSuccess,
        SfdcLoginNotPortalUser,
        FindCaseByNumber,
        AddEvidenceToCase,
        CreateCase,
        CancelUpload,
        // names callers use
        CustomScan,
        DebugDisabled,
        DebugEnabled,
        DisableAllDebug,
        EnableAllDebug,
        ExtendedDataScan,
        LogsOnlyScan,
        Preinstall,
        QuickScan,
        Standard,
        StandardDataScan,
        Standard_Reboot,
        ThreatAnalysisScan,
        WatchVideos
    }

    public interface IUiAction
    {
        UiModeType Mode { get; set; }
        UiActivityType Activity { get; set; }
    }
}
