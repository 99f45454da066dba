namespace Alvovio.Help.Database
{
    namespace ProdScan
    {
        #region enums
    
        /// <summary>
        /// Unknown is zero and is the default; values are positional, so reordering shifts the
        /// later numbers.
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
            /// <summary>
            /// DebugLogs is last; new categories appended after it keep the existing values.
            /// </summary>
            DebugLogs
        }
    
        #endregion
    }
}
