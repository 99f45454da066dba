/*
 * Code-behind for the report-type page: it loads the markup and, whenever a text box's enabled
 * state flips, asks the page model to re-evaluate IsNextEnabled.
 */
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    public partial class SelectPsReportType : UserControl
    {
        public SelectPsReportType()
        {
            InitializeComponent();    
        }

        private void TextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as SelectPsReportTypeVM;
            if (vm != null)
                vm.OnReportTypeChanged();
        }
    }
}
