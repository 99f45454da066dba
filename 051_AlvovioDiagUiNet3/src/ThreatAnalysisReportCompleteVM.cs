/*
 * View model of the completed threat scan view. It sets the section header strings and keeps
 * WereProcessesCollected in step with the ScanLPCompleted setting. Update runs at construction and
 * again on each Loaded, and it reloads the process list only when that setting has changed since
 * the last check. In the constructor, the processes panel gets the detected items panel's view
 * model as its FileList.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using Alvovio.Diag.Tables;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Language;
    using App = Alvovio.Diag.Framework.App;
    using Alvovio.Diag.Smr;

    /// <summary>
    /// Represents the Safe Mode Threat Scan and Repair UI
    /// </summary>
    [Localize]
    public class ThreatAnalysisReportCompleteVM : UserControlViewModel<ThreatAnalysisReportComplete>
    {
        #region Member Variables
        private bool _WereProcessesCollected;
        #endregion Member Variables

        #region Public Properties

        /// <summary>
        /// The header for the Detected Risks section
        /// </summary>
        public LtString DetectedRisksStr { get; set; }

        public LtString AutorunDetailsStr { get; set; }

        public LtString ProcessesStr { get; set; }

        public LtString RegistryLoadPointsStrs { get; set; }

        public bool WereProcessesCollected
        {
            get { return _WereProcessesCollected; }
            private set
            {
                _WereProcessesCollected = value;
                OnPropertyChanged("WereProcessesCollected");
            }
        }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ThreatAnalysisReportCompleteVM()
        {
            // The link is made before Init, whose Update may already reload the processes panel.
            View.ProcessesPanel.ViewModel.FileList = View.DetectedItemsPanel.ViewModel;
            Init();
            Loaded += ThreatAnalysisReportCompleteVM_Loaded;
        }

        void ThreatAnalysisReportCompleteVM_Loaded(object sender, object eventArgs)
        {
            Update();
        }
        #endregion Constructors
        /// <summary>
        /// Initialize
        /// </summary>
        private void Init()
        {
            DetectedRisksStr = (LtString)"DetectedRisks_LT";
            AutorunDetailsStr = (LtString)"AutorunDetails_LT";
            ProcessesStr = (LtString)"Processes_LT";
            RegistryLoadPointsStrs = (LtString)"RegistryLoadPoints_LT";

            // Populate Lp list if their is already completed scan
            Update();
        }

        /// <summary>
        /// Only a change does work. A first call while the scan is incomplete matches the false
        /// default and reloads nothing, while true reloads once; later calls do nothing until the
        /// setting changes again.
        /// </summary>
        internal void Update()
        {
            var scanComplete = ThreatScanSettings.Current.ScanLPCompleted;

            if (scanComplete != WereProcessesCollected)
            {
                WereProcessesCollected = scanComplete;
                View.ProcessesPanel.ViewModel.ReloadItems();
            }
        }
    }
}
