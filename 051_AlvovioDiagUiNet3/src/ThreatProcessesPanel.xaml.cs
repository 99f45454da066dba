namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows.Controls;

    /// <summary>
    /// The running processes of the threat analysis report, each with the status of its file; a
    /// click on a process name opens its details.
    /// </summary>
    public partial class ThreatProcessesPanel : UserControl
    {
        internal ThreatProcessesPanelVM ViewModel { get; private set; }

        public ThreatProcessesPanel()
        {
            InitializeComponent();
            ViewModel = new ThreatProcessesPanelVM(this);
        }
    }
}
