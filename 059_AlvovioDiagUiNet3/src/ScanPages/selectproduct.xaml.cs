using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>
    /// Interaction logic for SelectProduct.xaml
    /// </summary>
    public partial class SelectProduct : UserControl
    {
        public SelectProduct()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Space toggles the selected row. Unchecked or indeterminate becomes checked, and checked
        /// becomes unchecked.
        /// </summary>
        private void OnTreeItemKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ICheckable item = ProductTree.SelectedItem as ICheckable;
                if (item != null)
                {
                    item.IsChecked = !item.IsChecked ?? true;
                    e.Handled = true;
                }
            }
        }

        internal void SelectFirstItem()
        {
            if (ProductTree.HasItems)
            {
                // The container can be null if it is not generated yet. In that case nothing is
                // selected.
                TreeViewItem treeviewitem = ProductTree.ItemContainerGenerator.ContainerFromItem(ProductTree.Items[0]) as TreeViewItem;
                if (treeviewitem != null)
                {
                    treeviewitem.IsSelected = true;
                }
            }
        }

        private void CheckBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // When clicking on the checkbox, since we bound IsSelected to the viewmodel, 
            // it will try to select the line but the line is actually clipped, causing
            // the binding to fail.
            // to avoid this problem, we manually set IsSelected on the tree view item.
            TreeViewItem item = FindTreeViewItem(sender as System.Windows.FrameworkElement);
            if (item != null)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Walks up logical parents and falls back to the templated parent when there is none.
        /// Stops at the first TreeViewItem or at the end of the chain.
        /// </summary>
        private TreeViewItem FindTreeViewItem(System.Windows.FrameworkElement item)
        {
            while (item != null)
            {
                if (item is TreeViewItem)
                    return item as TreeViewItem;
                item = item.Parent as System.Windows.FrameworkElement ?? (item.TemplatedParent as System.Windows.FrameworkElement);
            }
            return null;
        }
    }
}
