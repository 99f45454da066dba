/*
 * Code-behind for the threat analysis report user control; the constructor only loads the XAML
 * layout and adds no logic.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ThreatAnalysisReport.xaml
    /// </summary>
    public partial class ThreatAnalysisReport : UserControl
    {
        #region Public Methods

        public ThreatAnalysisReport() : base()
        {
            InitializeComponent();
        }

        #endregion Public Methods
    }
}
