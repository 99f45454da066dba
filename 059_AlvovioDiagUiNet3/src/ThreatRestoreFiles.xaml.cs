/*
 * Window code-behind whose only logic passes each item check box change to the view model so that
 * the select-all box can be recomputed.
 */
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3 {
    /// <summary>
    /// Interaction logic for ThreatRestoreFiles.xaml
    /// </summary>
    public partial class ThreatRestoreFiles : Window {

        public ThreatRestoreFiles() {
            InitializeComponent();
        }

        private ThreatRestoreFilesVM ViewModel { get { return DataContext as ThreatRestoreFilesVM; } }

        private void ItemCheckBox_Changed(object sender, RoutedEventArgs e) {
            // An indeterminate (null) IsChecked counts as unchecked.
            ViewModel.UpdateSelectAll((sender as CheckBox).IsChecked ?? false);
        }
    }
}
