namespace Alvovio.Diag.Database {
	namespace ProdScan {

		/// <summary>
		/// Values are explicit so that adding or reordering members does not change existing
		/// numbers.
		/// </summary>
		public enum CategoryType {
			Unknown = 0,
			ForSupport = 1,
			Custom = 2,
			PreInstallation = 3,
			HealthCheck = 4,
			SecurityCheck = 5,
			Performance = 6,
			BestPractice = 7,
			RemoteInstallation = 8,
			WizProduct = 9,
			Debug = 10,
			InitialScan = 11,
			LpaData = 12,
			BasicLogs = 13,
			DetailedLogs = 14,
			MinimalForSupport = 15,
			ExtendedForSupport = 16,
			CustomFile = 17,
			DebugLogs = 18,
			ThreatScanReports = 19,
			IndependentTools = 20,
			DirectFix = 21,
			ProactiveServices = 22,
			// categories callers name, each a value of its own
			All, AllData, AutoRun, BackupReport, Basic, BasicEnforceConfiguration, Be, CONTENT, CT_NONE,
			CategoryAccessPermission, Central_Management_Server, CommonIssue, Config, Configuration,
			ConfigurationValidation, Core, CoreAll, CreateSupportPackage, Daemons, DependentCorrupt, Diag, Diagnostics,
			DriversServices, Drivers_General, Drivers_Property, Drivers_WDM, EPClient, EndpointProtection,
			EndpointServerConfig, EnforceConfigData, EnforceServerConfig, EnforceServerConfigFiles,
			EnterpriseDeviceControl, EpClientCheckup, EventLog, Event_App, ExpandAll, ExportRegistrySafe, Files,
			Framework, HIGH, HTML, Health, HighAvailabilityAndRecovery, IS, Install, InstallFiles, Installation,
			InstallationRequirements, LastestLogs, Licensing, LiveProduct, LoadptDiag, Logs, Mail, ManSchedScanner,
			Microsoft, Network, NetworkInternet, None, OPERATING_SYSTEMS, Option, OsCheck, OsConfiguration, Other,
			PCAnywhereLogs, PERFORMANCE, PPlan, PRODUCTS, Perf, PreInstall, Preinstall, Prerequisites, ProactiveService,
			Problem, ProcessHang, ProdConfigurations, ProdIssues, Product, ProductDiagnostics, ProductFunctionality,
			ProductStatus, Products, RHC, ROOTKIT, RebootData, Report, Reporter, RepositoryData, RogueHunter, SGasTest,
			SYSTEM, Scan, ScanFirst, SdProductServices, Security, SecurityBp, SecurityStatus, Settings, Shortcuts, Smrl,
			Sql, StandDataScan, StandDiag, Standard, StandardData, Status, Support, SymBackupLog, SysCfg, System,
			SystemState, Systemhealth, TargetAnalyzer, TestsConnectivity, Threats, Uninstall, Uninstallation, Updates,
			UsageProblem, Utility, Virus_Sig, Warranty, XtndDiag,
			// the Selsarex reports' categories
			Troubleshooting, Tools,
			// the EV scans' categories
			ConfigurationProblemDetector, VaultStorageOffline, ConfigurationManagement,
			// names the EV reports give the categories above
			Event = EventLog,
			// the BackupExec scans' categories, each a value of its own
			backup_exec = 500, backup_exec2 = 501, backup_exec_11d = 502, debug_logging = 503, Storage = 504, FileCat = 505, SystemRecovery = 506,
			BackupandRestore = 507, Error = 508, InstallReq = 509, Backup = 510, SecurityAndTools = 511,
			// the scan-options window's categories (059 ScanOptions2 and its pages), each a value of its own
			COLLECT_UNINSTALL_REINSTALL = 512, CmdLine = 513, Os = 514, PreliminaryChecks = 515, Environmental = 516, DiagnosticsScan = 517,
			LogsOnlyScan = 518, Processes_Services = 519, SpecificFiles = 520, Drivers = 521, External = 522, FileDownload = 523, DebugScan = 524,
		};
	}
}
