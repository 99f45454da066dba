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
			ProactiveServices = 22
		};
	}
}
