/*
 * Code-behind for the completed threat scan view; Update passes on to its DataContext view model.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows.Controls;

    /// <summary>
    /// Safe Mode Threat Scan UI
    /// </summary>
    public partial class ThreatAnalysisReportComplete : UserControl
    {
        #region Public Methods

        public ThreatAnalysisReportComplete()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires a ThreatAnalysisReportCompleteVM as DataContext.
        /// </summary>
        public void Update()
        {
            (DataContext as ThreatAnalysisReportCompleteVM).Update();
        }
        #endregion Public Methods
    }
}
