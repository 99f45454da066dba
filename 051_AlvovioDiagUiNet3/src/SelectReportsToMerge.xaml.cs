using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// View of the wizard page where the reports to merge are chosen (SelectReportsToMergeVM).
    /// </summary>
    public partial class SelectReportsToMerge : UserControl
    {
        public SelectReportsToMerge()
        {
            InitializeComponent();
        }
    }
}
