namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The threat list of the threat analysis report: the detected items with their colour
    /// filters and the actions on the right. The list's sorting is the view model's.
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
            var column = (header == null) ? null : header.Column as GridViewColumnLT;
            if (column == null)
                return;

            foreach (var c in ((GridView)detectedRisksList.View).Columns)
            {
                if (c is GridViewColumnLT && c != column)
                    ((GridViewColumnLT)c).Sort = GridViewColumnLT.SortOrder.None;
            }
            column.Sort = ViewModel.SortBy(column.HeaderLT == null ? null : column.HeaderLT.Id);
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
