/*
 * User control whose constructor loads its XAML layout, then binds it to a new
 * ThreatAutorunReportVM that receives the control itself.
 */
using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Ui.Net3.ThreatReport
{
    /// <summary>
    /// Interaction logic for AutorunsTab.xaml
    /// </summary>
    public partial class AutorunsTab : UserControl
    {
        public AutorunsTab()
        {
            InitializeComponent();

            this.DataContext = new ThreatAutorunReportVM(this);
        }
    }
}
