using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The case a file goes to (its DataContext is the case): number, subject, product and severity.</summary>
    public partial class SfdcCaseDetailsPanel : UserControl
    {
        public SfdcCaseDetailsPanel()
        {
            InitializeComponent();
        }
    }
}
