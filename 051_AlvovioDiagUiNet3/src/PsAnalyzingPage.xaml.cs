using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// View of the wizard page shown while proactive service reports are analysed (PsAnalyzingPageVm, MergeReportsVM).
    /// </summary>
    public partial class PsAnalyzingPage : UserControl
    {
        public PsAnalyzingPage()
        {
            InitializeComponent();
        }
    }
}
