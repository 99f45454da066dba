/*
 * Declares CategoryType inside a nested ProdScan namespace, so code refers to it as
 * Database.ProdScan.CategoryType, as IProductScan does.
 */
namespace Alvovio.Help.Database
{
    namespace ProdScan
    {
        #region enums
    
        /// <summary>
        /// Unknown is zero and the default. No value is set explicitly, so each name takes the next
        /// integer: DebugLogs is 18 and All is 19, and inserting a name anywhere shifts every later
        /// value.
        /// </summary>
        public enum CategoryType
        {
            Unknown,
            ForSupport,
            Custom,
            PreInstallation,
            HealthCheck,
            SecurityCheck,
            Performance,
            BestPractice,
            RemoteInstallation,
            WizProduct,
            Debug,
            InitialScan,
            LpaData,
            BasicLogs,
            DetailedLogs,
            MinimalForSupport,
            ExtendedForSupport,
            CustomFile,
            DebugLogs,
            // categories callers name, each a value of its own
            All, AllData, Backup, BackupReport, BackupandRestore, Basic, Be, COLLECT_UNINSTALL_REINSTALL,
            ChecksInstalledScan, CmdLine, CommonIssue, Config, ConfigurationManagement,
            ConfigurationProblemDetector, Core, CoreAll, CustomFileCollectionScan, DebugScan, DiagnosticsScan,
            Drivers, Environmental, Error, Event, EventLog, ExpandAll, ExtendedForSupportScan, External,
            FileCat, FileDownload, Framework, HIGH, Health, HealthScan, Install, InstallReq, Installation,
            InstallationRequirements, LastestLogs, LiveProduct, Logs, LogsOnlyScan, LogsOnlyScanDlg, Option,
            /// <summary>
            /// Near-spellings such as PreInstall, Pre_Install, Preinstall, PreInstallation and
            /// PreInstallationScan are different values that compare unequal, so code matching a
            /// category must list each one it accepts.
            /// </summary>
            Os, PCAnywhereLogs, PatternLockup, PreInstall, PreInstallationScan, Pre_Install, Preinstall,
            PreliminaryChecks, Prerequisites, ProactiveService, Processes_Services, Product,
            ProductFunctionality, RHC, RequiredFiles, RogueHunter, SGasTest, SYSTEM, ScanFirst,
            SdProductServices, Security, SecurityAndTools, SpecificFiles, StandDataScan, StandDiag, Standard,
            StandardData, StandardForSupportScan, Storage, SymBackupLog, SystemRecovery, SystemState, Threats,
            Tools, Troubleshooting, Uninstall, Uninstallation, Utility, VaultStorageOffline, Warranty,
            XtndDiag, backup_exec, backup_exec2, backup_exec_11d, debug_logging
        }
    
        #endregion
    }
}
