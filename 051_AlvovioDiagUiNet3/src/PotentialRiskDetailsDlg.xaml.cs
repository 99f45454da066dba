using System.Windows;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The details of one file that may be a risk (a process module of the threat report);
    /// PotentialRiskDetailsDlgVM fills it.
    /// </summary>
    public partial class PotentialRiskDetailsDlg : Window
    {
        public PotentialRiskDetailsDlg(CombinedSmrItem item)
        {
            InitializeComponent();
            DataContext = ViewModel = new PotentialRiskDetailsDlgVM(this, item);
        }

        internal PotentialRiskDetailsDlgVM ViewModel { get; private set; }
    }
}
