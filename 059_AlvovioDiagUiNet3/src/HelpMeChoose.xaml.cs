using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for HelpMeChoose.xaml
    /// </summary>
    public partial class HelpMeChoose : Window
    {
        public HelpMeChoose(ThreatAnalysisScanOptionsVM options, bool whyDisabled)
        {
            InitializeComponent();
            new HelpMeChooseVM(this, options, whyDisabled);
        }
    }
}
