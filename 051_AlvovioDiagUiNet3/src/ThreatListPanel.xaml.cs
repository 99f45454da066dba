namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The threat list of the threat analysis report: the detected items with their colour
    /// filters and the actions on the right. The list's sorting is the view model's: a header
    /// click is handled after the list's own, so the view model's order is the one shown.
    /// </summary>
    public partial class ThreatListPanel : UserControl
    {
        internal ThreatListPanelVM ViewModel { get; private set; }

        public ThreatListPanel()
        {
            InitializeComponent();
            ViewModel = new ThreatListPanelVM(this);
            detectedRisksList.AddHandler(Button.ClickEvent, new RoutedEventHandler(ColumnHeader_Click));
        }

        private void ColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            if (header == null || header.Column == null)
                return;

            // The check box column has no text id: the view model sorts it as "Check".
            var column = header.Column as GridViewColumnLT;
            foreach (var c in ((GridView)detectedRisksList.View).Columns)
            {
                if (c is GridViewColumnLT && c != column)
                    ((GridViewColumnLT)c).Sort = GridViewColumnLT.SortOrder.None;
            }
            var order = ViewModel.SortBy(column == null ? null : column.HeaderLTID);
            if (column != null)
                column.Sort = order;
        }

        private void ItemCheck_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.UpdateSelectAll(((CheckBox)sender).IsChecked == true);
        }

        private void Item_Click(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                ViewModel.OnItemClicked(sender);
        }

        private void DefinitionStatus_Click(object sender, MouseButtonEventArgs e)
        {
            ViewModel.DefinitionStatusClick();
        }

        private void ScoreRange_Changed(object sender, RoutedEventArgs e)
        {
            ViewModel.FilterItems();
        }
    }
}
