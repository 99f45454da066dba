/*
 * Forwards right-clicks on a solution element to the ReportData held in its Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3 {

    /// <summary>
    /// Interaction logic for ReportList.xaml
    /// </summary>
    public partial class ReportList {
        public ReportList() {
            InitializeComponent();
        }

        private void Solution_RightClick(object sender, MouseButtonEventArgs e) {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null) {
                var data = element.Tag as ReportData;
                if (data != null) {
                    // Marking the event handled stops it from routing further up, but only when
                    // the Tag actually holds ReportData.
                    e.Handled = true;
                    data.OnSolutionButtonRightClick();
                }
            }
        }
    }
}
