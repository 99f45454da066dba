/*
 * Collects filter settings in a dialog. The Filter button sets DialogResult to true and closes the
 * window, so a caller using ShowDialog gets true only through that button. Clicking each checkbox
 * moves focus to its matching text box, so the value can be typed straight away.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows;
    using System.Windows.Controls;
    using Alvovio.Diag.Tables;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Smr;
    using Alvovio.Diag.Framework.Language;
    
    /// <summary>
    /// Interaction logic for ThreatItemFilterDlg.xaml
    /// </summary>
    public partial class ThreatItemFilterDlg : Window
    {
        public ThreatItemFilterDlg()
        {
            this.InitializeComponent();
        }
        
        private void FilterClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Each check handler only moves focus to its text box. Reading the entered values is left
        /// to code outside this file.
        /// </summary>
        private void chkScore_Click(object sender, RoutedEventArgs e)
        {
            txtMinScore.Focus();
        }
        
        private void chkSize_Click(object sender, RoutedEventArgs e)
        {
            txtMinSize.Focus();
        }
        
        private void chkDays_Click(object sender, RoutedEventArgs e)
        {
            txtDays.Focus();
        }
        
        private void chkItemNameClick(object sender, RoutedEventArgs e)
        {
            txtItemName.Focus();
        }
        
        private void chkItemPath_Click(object sender, RoutedEventArgs e)
        {
            txtItemPath.Focus();
        }
    }
}
