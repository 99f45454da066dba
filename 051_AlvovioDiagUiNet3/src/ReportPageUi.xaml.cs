using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for ReportPageUi.xaml
    /// </summary>
    public partial class ReportPageUi : UserControl
    {
        /// <summary>
        /// Its DataContext is set by ReportPage, not here.
        /// </summary>
        public ReportPageUi()
        {
            InitializeComponent();
        }
    }
}
