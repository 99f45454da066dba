/*
 * Code-behind for the ThreatAnalysisReportNoRep user control; its constructor only loads the XAML
 * layout and holds no logic.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ThreatAnalysisReportNoRep.xaml
    /// </summary>
    public partial class ThreatAnalysisReportNoRep : UserControl
    {
        #region Public Methods

        public ThreatAnalysisReportNoRep()
        {
            InitializeComponent();
        }

        #endregion Public Methods
    }
}
