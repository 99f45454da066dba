using System;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Smr
{
    #region Enum definitions

    /// <summary>
    /// The final result of an SMR scan.
    /// </summary>
    public enum FinalResultType
    {
        /// <summary>
        /// Zero is the default value of this enum, so an unset result reads as NoReport.
        /// </summary>
        NoReport = 0,           // Scan is finished; no report to send feedback.
        ReportLp = 1,           // Scan is finished; send a simple feedback with log packet at server.
        ReportLpSave = 2,       // Scan is finished; send a simple feedback with log packet at server and save the logpacket 
                                // to the remediation directory.
        ReportSpe = 3,          // Scan is finished; send packet with SPE content at server.
        /// <summary>
        /// The two reboot outcomes stay separate so a rootkit reboot can be told apart from an
        /// ordinary threat-removal reboot.
        /// </summary>
        RebootRootKit = 4,      // Rootkit remedaiation requires reboot
        RebootRemove = 5,       // Threat remediation requires reboot
        Canceled = 6,           // User has canceled during scan
        SmrException = 7,       // SMR has thrown an exception
        /// <summary>
        /// Each member has an explicit number, so new members must take fresh values rather than
        /// renumber existing ones.
        /// </summary>
        Report = 8,             // Send a report (Will use type determined from autorun vs. no autorun)
        ReportThreatAnalysis = 9, // Send a report as a threat analysis type (if enabled)

        // Names the scans and the pages use. The values are managed only (no native code reads
        // them). Where SmrScanBase's result reaches a page that knows it by another name, both
        // names take one value: the cancel, failure and reboot results, and LP's Completed.
        None = NoReport,        // SmrScanBase: no result set
        FR_None = NoReport,     // SMRUiViewModel: no result yet
        ScanCancel = Canceled,  // SmrScanBase: the scan was cancelled
        Cancel = Canceled,
        UserCanceled = Canceled,
        Aborted = Canceled,
        ScanFailure = SmrException, // SmrScanBase: the scan threw
        Error = SmrException,
        CompletedWithError = SmrException,
        ScanRebootRequired = RebootRootKit, // SmrScanBase: a rootkit scan needs a reboot
        RebootRequired = RebootRootKit,
        NeedsReboot = RebootRootKit,
        Completed = 10,
        CompleteSuceess = Completed,
        OnDemandScanWithLocalAnalysisCompleted = 11,
        OptOutIndicated = 12,
        NoThreatScans = 13,
        UserCancel = 14,
        FindingsFound = 15,
        Foundrisks = 16,
        Clean = 17,
        BootNextBoot = 18,
        FR_Reboot = 19,
        FR_Nothing = 20,
        Remediation = 21,
        Patial = 22,
        FullScan = 23,
    }

    #endregion

} // End namespace
