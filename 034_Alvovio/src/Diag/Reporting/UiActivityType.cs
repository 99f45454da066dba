using System;

namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// Brilero activities
    /// </summary>
    public enum UiActivityType
    {
        /// <summary>Combines IDs, SPA, LPA and SPE to create a package that can be submitted to Alvovio tech support
        /// ie PreInstall + ForSupportStandardData or ForSupportAllData
        /// </summary>
        HealthCheck,
        /// <summary>Combines IDs, SPA, LPA and SPE to create a package that can be submitted to Alvovio tech support
        /// deprecated by HealthCheck
        /// </summary>
        [Obsolete("Use HealthCheck instead.")]
        PreInstall,
        /// <summary>
        /// Creates a standard support uploader; may contain PreInstall info
        /// </summary>
        ForSupportStandardData,
        /// <summary>
        /// Creates an 'all data' support uploader; may contain PreInstall info
        /// </summary>
        ForSupportAllData,
        /// <summary>
        /// Creates a log only standard support uploader
        /// </summary>
        ForSupportLogFilesOnly,
        /// <summary>Performs the Threat Scan
        /// <see cref="ThreatScan"/>
        /// </summary>
        [Obsolete("Use ThreatScan instead.")]
        Spe,
        /// <summary>Obsolete
        /// <see cref="ThreatScan"/>
        /// 
        /// ThreatScan has too much backstory, and we don't have to support Alvovio Security Response's tools
        /// </summary>
        [Obsolete("Use ThreatScan instead.")]
        Lpa,
        /// <summary>Opens browser to check VIP account
        /// <see cref = "VipClick" />
        /// </summary>
        CheckVip,
        /// <summary>Opens browser to search for alvovio knowledgebase articles
        /// <see cref = "SearchKbClick" />
        /// </summary>
        SearchKb,
        /// <summary>Opens browser to search forums
        /// <see cref = "BrowseForumClick" />
        /// </summary>
        BrowseForums,
        /// <summary>Opens browser to create a case
        /// deprecated in favor of 'MyAlvovio'
        /// <see cref = "CreateCaseClick" />
        /// </summary>
        [Obsolete("Use MyAlvovio instead.")]
        OpenCaseOnline,
        /// <summary>Opens dialog to search for a case number
        /// <see cref = "ContactTechClick" />
        /// </summary>
        ContactTechSupport,
        /// <summary>Opens browser (selsarex) to contact support (phone)
        /// <see cref = "ContactCustomerCare" />
        /// </summary>
        ContactCustomerCare,
        /// <summary>
        /// <see cref="EnableDebugClick"/>
        /// </summary>
        EnableDebug,
        /// <summary>v1.6 not used yet
        /// <see cref="DisableDebugClick" />
        /// </summary>
        DisableDebug,
        /// <summary>Reboot for debug
        /// <see cref="RebootForDebugClick"/>
        /// </summary>
        RebootForDebug,
        /// <summary>
        /// <see cref="ThreatScan"/>
        /// </summary>
        ThreatScan,
        /// <summary>
        /// Not implemented yet
        /// </summary>
        WatchVideo,
        /// <summary>
        /// opens the report the tool has created previously. 
        /// </summary>
        [Obsolete("Use OpenFile instead")]
        OpenReport,
        /// <summary>
        /// opens an auto-saved brilero hc% report with brilero
        /// </summary>
        [Obsolete("Use OpenFile instead")]
        OpenReportBrileRo,
        /// <summary>
        /// opens an auto-saved brilero hc% report with brilero viewer
        /// </summary>
        [Obsolete("Use OpenFile instead")]
        OpenReportBrileRoViewer,
        /// <summary>
        /// Opens an online Contact Support call back page
        /// </summary>
        ContactSelsarexSupport,
        /// <summary>
        /// Sends out a new upload for agent pickup
        /// </summary>
        UploadForAgentPickup,
        /// <summary>
        /// Successful login to selsarex portal
        /// </summary>
        SfdcLoginSuccess,
        /// <summary>
        /// Tried to login to selsarex portal but not a user.
        /// </summary>
        SfdcLoginNotPortalUser,
        /// <summary>
        /// Find Case by Case ID
        /// </summary>
        FindCaseByNumber,
        /// <summary>
        /// Add evidence to an existing case
        /// </summary>
        AddEvidenceToCase,
        /// <summary>
        /// Create new case
        /// </summary>
        CreateCase,
        /// <summary>
        /// Clicked cancel on upload wizard
        /// </summary>
        CancelUpload,
        /// <summary>
        /// Access denied to case creation/evidence submissio
        /// </summary>
        NoEntitlements,
        /// <summary>
        /// A single click on the sfdc open a case on lefthand side.
        /// </summary>
        SfdcOpenCaseClicked,
        /// <summary>
        /// A single click on the sfdc add evidence on the lefthand side.
        /// </summary>
        SfdcAddEvidenceClicked,
        /// <summary>
        /// A single click on the sfdc cancel on the lefthand side.
        /// </summary>
        SfdcCancelClicked,
        /// <summary>
        /// Enterprise branding
        /// </summary>
        BrandEnterprise,
        /// <summary>
        /// consumer branding
        /// </summary>
        BrandConsumer,
        /// <summary>Opens browser ('myalvovio')
        /// </summary>
        MyAlvovio,
        /// <summary>
        /// Custom files / log files. currently ups generates some log files; SF generates some log files; 
        /// RIR? use "recent" exclude rules
        /// </summary>
        CollectCustomFiles,
        /// <summary>Opens browser 'myalvovio'
        /// </summary>
        ProductLandingPage,
        /// <summary>
        /// tools menu open file. replaces the OpenReport / OpenReportBrileRo(Viewer)
        /// </summary>
        OpenFile,
        /// <summary>
        /// Single click for report
        /// </summary>
        ReportClicked,
        /// <summary>
        /// Online kb link clicked from report
        /// </summary>
        ReportKbClicked,
        /// <summary>
        /// Online kb link clicked from Video tab in tool
        /// </summary>
        VideoKbClicked,
        /// <summary>
        /// Online kb link clicked from Resources tab
        /// </summary>
        ResourceKbClicked,
        /// <summary>
        /// Online kb link clicked from Translate cloud tool
        /// </summary>
        TranslateCloudKbClicked,
        /// <summary>
        /// Online kb link clicked from Licensing Status tab in tool
        /// </summary>
        LicensingKbClicked,
        /// <summary>
        /// Online kb link clicked from uploader
        /// </summary>
        SfdcKbClicked,
        /// <summary>
        /// Collect SEP Analyzer
        /// </summary>
        CollectSEPAnalyzer,
        /// <summary>
        /// View report (SEPAnalyzer)
        /// </summary>
        ReportSEPAnalyzer,

        /// <summary>
        /// Computer Tuneup clicked from Tools Menu
        /// </summary>
        ToolMenuComputerTuneupClicked,
        /// <summary>
        /// LMI Connection Cleanup clicked from Tools Menu
        /// </summary>
        ToolMenuLMIConnectionClicked,
        /// <summary>
        /// NetStat Monitor clicked from Tools Menu
        /// </summary>
        ToolMenuNetStatClicked,
        /// <summary>
        /// SSDG Filter Manager clicked from Tools Menu
        /// </summary>
        ToolMenuFilterMgrClicked,
        /// <summary>
        /// SSDG Connection List clicked from Tools Menu
        /// </summary>
        ToolMenuConnectionListClicked,
        /// <summary>
        /// Windows Winsock Reset clicked from Tools Menu
        /// </summary>
        ToolMenuWinSockResetClicked,
        /// <summary>
        /// Create a restore point clicked from Tools Menu
        /// </summary>
        ToolMenuCreatRestorePointclicked,
        /// <summary>
        /// Show hidden files clicked from Tools Menu
        /// </summary>
        ToolMenuShowHiddenFilesClicked,
        /// <summary>
        /// Hide files clicked from Tools Menu
        /// </summary>
        ToolMenuHideWindowsFilesClicked,
        /// <summary>
        /// Windows Update clicked from Tools Menu
        /// </summary>
        ToolMenuEnableWindowsUpdateClicked,
        /// <summary>
        /// Registry Backup clicked from Tools Menu
        /// </summary>
        ToolMenuRegistryBackupClicked,
        /// <summary>
        /// Download NRN-R clicked from Tools Menu
        /// </summary>
        ToolMenuDownloadAndRunNrnRClicked,
        /// <summary>
        /// Download NRT clicked from Tools Menu
        /// </summary>
        ToolMenuDownloadAndRunNRTClicked,
        /// <summary>
        /// License Reset clicked from Tools Menu
        /// </summary>
        ToolMenuLicenseResetClicked,
        /// <summary>
        /// Fix Bfe Fix clicked from Tools Menu
        /// </summary>
        ToolMenuBfeFixClicked,
        /// <summary>
        /// Enable Wpp Logging clicked from Tools Menu
        /// </summary>
        ToolMenuEnableWppLoggingClicked,
        /// <summary>
        /// Disabled Wpp Logging clicked from Tools Menu
        /// </summary>
        ToolMenuDisableWppLoggingClicked,
        /// <summary>
        /// Admin Command Prompt clicked from Tools Menu
        /// </summary>
        ToolMenuAdminCmdPromptClicked,
        /// <summary>
        /// Installed Programs clicked from Tools Menu
        /// </summary>
        ToolMenuInstalledProgramsClicked,
        /// <summary>
        /// Run SFC clicked from Tools Menu
        /// </summary>
        ToolMenuRunSFCClicked,
        /// <summary>
        /// Disable Autorun clicked from Tools Menu
        /// </summary>
        ToolMenuDisableAutorunClicked,
        /// <summary>
        /// WinDbg clicked from Tools Menu
        /// </summary>
        ToolMenuWinDbgClicked,
        /// <summary>
        /// SysInternals/Autoruns clicked from Tools Menu
        /// </summary>
        ToolMenuSysInternalsAutorunsClicked,
        /// <summary>
        /// SysInternals/ProcExp clicked from Tools Menu
        /// </summary>
        ToolMenuSysInternalsProxExpClicked,
        /// <summary>
        /// SysInternals/TcpView clicked from Tools Menu
        /// </summary>
        ToolMenuSysInternalsTcpViewClicked,
        /// <summary>
        /// SysInternals/ProcMon clicked from Tools Menu
        /// </summary>
        ToolMenuSysInternalsProcMonClicked,
        /// <summary>
        /// SysInternals/SDelete clicked from Tools Menu
        /// </summary>
        ToolMenuSysInternalsSDeleteClicked,
        /// <summary>
        /// SysInternals/CoreInfo clicked from Tools Menu
        /// </summary>
        ToolMenuSysInternalsCoreInfoClicked,
        /// <summary>
        /// Activation Verification Tool clicked from Tools Menu
        /// </summary>
        ToolMenuActivationErrorSix,
        /// <summary>
        /// Run IDSafe Fix from Tools Menu
        /// </summary>
        ToolMenuIDSafePassword,
        /// <summary>
        /// Clear Network Stack from Tools Menu
        /// </summary>
        ToolMenuClearNetworkStackClicked,
        /// <summary>
        /// LU Repair from Tools Menu
        /// </summary>
        ToolMenuLURepairClicked,
        /// <summary>
        /// NPE Fix from Tools
        /// </summary>
        ToolMenuVssServicesNPEClicked,
        /// <summary>
        /// VRQ Fix from tools
        /// </summary>
        ToolMenuVssServicesVRQClicked,
        /// <summary>
        /// Folder redirection removal fix
        /// </summary>
        ToolMenuWin10SelsarexUpgraderClicked,
        /// <summary>
        /// Dynamic fixes - version, hash, and both are clicked from tools menu
        /// </summary>
        ToolMenuDynamicFixesClicked,
        /// <summary>
        /// Clear Selsarex Directory from Tools menu
        /// </summary>
        ToolMenuClearSelsarexDirectoryClicked,
        /// <summary>
        /// Remediation Removal from tools menu
        /// </summary>
        ToolMenuRemediationRemovalClicked,
        /// <summary>
        /// Online kb link clicked from Auto Help &amp; Training tab in UI
        /// </summary>
        TrainingKbClicked,
        /// <summary>
        /// Reset Firewall Clicked
        /// </summary>
        ToolMenuLMIConnectionResetFirewall,
        /// <summary>
        /// Clean Hosts Clicked
        /// </summary>
        ToolMenuLMIConnectionCleanHosts,
        /// <summary>
        /// Reset DNS Clicked
        /// </summary>
        ToolMenuLMIConnectionResetDns,
        /// <summary>
        /// Flush DNS Clicked
        /// </summary>
        ToolMenuLMIConnectionFlushDns,
        /// <summary>
        /// Stop Network Filter Clicked
        /// </summary>
        ToolMenuLMIConnectionStopNetworkFilter,
        /// <summary>
        /// Clear Proxy Clicked
        /// </summary>
        ToolMenuLMIConnectionClearProxy,
        /// <summary>
        /// Winsock Reset Clicked
        /// </summary>
        ToolMenuLMIConnectionWinsockReset,
        /// <summary>
        /// Unlock edge clicked from tools menu
        /// </summary>
        ToolMenuUnlockEdgeClicked,
        /// <summary>
        /// Copy button clicked
        /// </summary>
        Copy,
        /// <summary>
        /// Remove button clicked
        /// </summary>
        Remove,
        /// <summary>
        /// License Details from Detals click from licensing status heading
        /// </summary>
        LicenseDetails,
        /// <summary>
        /// Case commnet clicked
        /// </summary>
        ToolMenuSFDCCaseCommentClicked,
        /// <summary>
        /// used for selectors.xml threshold - ctu scan button
        /// </summary>
        ProactiveSvcScan,
        /// <summary>
        /// used for selectors.xml threshold - summary errors
        /// </summary>
        ProactiveSvcSummary,
        /// <summary>
        /// used for selectors.xml threshold - create word doc button
        /// </summary>
        ProactiveSvcCreateWordDoc,
        /// <summary>
        /// used for selectors.xml threshold - BFE fix denied from MDDI
        /// </summary>
        BfeFixNoPermissions,
        /// <summary>
        /// used for selectors.xml threshold - idSafe fix denied from MDDI
        /// </summary>
        IdSafeFixNoPermissions,
        /// <summary>
        /// used for selectors.xml threshold - license fix denied from MDDI
        /// </summary>
        LicenseResetNoPermissions,
        /// <summary>
        /// Tools Menu Flush DNS Clicked
        /// </summary>
        ToolMenuFlushDNSClicked,
        /// <summary>
        /// used for selectors.xml threshold - proactive service scan button 
        /// </summary>
        CtuComputerTuneupClicked,
        /// <summary>
        /// used for selectors.xml threshhold - cleanup scan button
        /// </summary>
		CtuCleanupScanClicked,
        /// <summary>
        /// used for selectors.xml threshold - cleanup clean button
        /// </summary>
        CtuCleanupCleanClicked,
        /// <summary>
        /// used for selectors.xml threshold - create report button
        /// </summary>
        CtuCreateReportClicked,
        /// <summary>
        /// used for selectors.xml threshold - subinacl download button
        /// </summary>
        SubInAclDownloadClicked,
        /// <summary>
        /// used for selectors.xml threshold - cleanup scan button
        /// </summary>
        SubInAclCreateBatchClicked,
        /// <summary>
        /// used for selectors.xml threshold - remove button
        /// </summary>
        SubInAclRemoveClicked,
        /// <summary>
        /// Diagnostic Start Menu Fix
        /// </summary>
        ToolMenuMSDiagStartMenuClicked,
        // names callers use
        AdvancedScan,
        /// <summary>
        /// Unlike the alias blocks of the other enums, these names get new numbers rather than
        /// copies. No member of this enum has an explicit value, so every name is its own number
        /// and ToString returns exactly that name. AdvancedScan, just above, is 114, one past
        /// ToolMenuMSDiagStartMenuClicked (113), and AlvovioData is 115.
        /// </summary>
        AlvovioData,
        AlvovioDataSafeMode,
        /// <summary>
        /// CaseAdd is 117, so it equals neither AddEvidenceToCase (26) nor CreateCase (27), and a
        /// test for either of those will not match it.
        /// </summary>
        CaseAdd,
        /// <summary>
        /// CaseFindWithManagementId (118) and CaseStartUpload (119) are separate from
        /// FindCaseByNumber (25) and CancelUpload (28).
        /// </summary>
        CaseFindWithManagementId,
        CaseStartUpload,
        /// <summary>
        /// ClickArticle through ClickUpgrade run from 120 to 126. KbClickType numbers do not line
        /// up with them: casting KbClickType.Article (8) here gives SearchKb, and Install (7) gives
        /// CheckVip. Convert between the two enums by name.
        /// </summary>
        ClickArticle,
        ClickDownloadTool,
        ClickInstall,
        ClickMoreInfo,
        ClickUninstall,
        ClickUninstallAV,
        ClickUpgrade,
        CommonIssues,
        /// <summary>
        /// CrashdumpScan (128), HealthScan (137), InstallScan (138), PerformanceScan (144),
        /// StartScan (153) and SupportScan (154) are all separate from ThreatScan (16) and
        /// HealthCheck (0).
        /// </summary>
        CrashdumpScan,
        /// <summary>
        /// CustomFilesOnly is 129, which is separate from CollectCustomFiles (36).
        /// </summary>
        CustomFilesOnly,
        /// <summary>
        /// DebugDefault (130) and DebugReset (131) are separate from EnableDebug (13), DisableDebug
        /// (14) and RebootForDebug (15).
        /// </summary>
        DebugDefault,
        DebugReset,
        /// <summary>
        /// Diag is 132 here. AppType also has a Diag name, but the two enums are unrelated types
        /// and their numbers differ, since AppType.Diag is 0.
        /// </summary>
        Diag,
        DidNotSave,
        FaqsClicked,
        FaqsViewed,
        GeneralData,
        HealthScan,
        InstallScan,
        InstructionPanelOpened,
        /// <summary>
        /// LogFileUpload is 140, which is separate from ForSupportLogFilesOnly (4).
        /// </summary>
        LogFileUpload,
        /// <summary>
        /// None is 141, not 0. A field left at its default reads as HealthCheck, so "no activity"
        /// must be set explicitly as None.
        /// </summary>
        None,
        OpenCreateCasePage,
        /// <summary>
        /// OpenedReportFile (143) is neither OpenFile (38) nor the obsolete OpenReport (18).
        /// </summary>
        OpenedReportFile,
        PerformanceScan,
        /// <summary>
        /// ProactiveServicesConsoleMenu (145) is separate from the ProactiveSvc values, 99 to 101.
        /// </summary>
        ProactiveServicesConsoleMenu,
        PsView,
        RebootFromFixPendingDebugSettings,
        /// <summary>
        /// SEPAnalyzerMenuItemClicked (148) is separate from CollectSEPAnalyzer (46) and
        /// ReportSEPAnalyzer (47).
        /// </summary>
        SEPAnalyzerMenuItemClicked,
        /// <summary>
        /// SPE is 149 and not obsolete. Spe, which differs only by case, is 5 and marked obsolete.
        /// Names are case-sensitive, so the two compile and compare as different members.
        /// </summary>
        SPE,
        SelectThreats,
        /// <summary>
        /// SfdcCreateCaseUiAction (151) is separate from CreateCase (27) and SfdcOpenCaseClicked
        /// (30).
        /// </summary>
        SfdcCreateCaseUiAction,
        SfdcPortalUserFailure,
        StartScan,
        SupportScan,
        /// <summary>
        /// ToggleDebugMode is 155, TurnDebugOff 156 and TurnDebugOn 157. This block is in ordinal
        /// sort order, which is why Off comes before On.
        /// </summary>
        ToggleDebugMode,
        TurnDebugOff,
        TurnDebugOn,
        /// <summary>
        /// UploadFtpStart (158) and UploadToSfdc (159) are separate from UploadForAgentPickup (22).
        /// </summary>
        UploadFtpStart,
        UploadToSfdc,
        /// <summary>
        /// The last member, 160, so the enum spans 0 to 160. Add new members after it. Inserting
        /// one in sorted place would shift every later number, as would removing an obsolete member
        /// such as PreInstall (1) or Lpa (6).
        /// </summary>
        kDataCollectForCaseCustom
    }
}
