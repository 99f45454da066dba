/*
 * Code-behind for the report tab control; the constructor only loads its XAML. FindVisualChild
 * walks the visual tree depth first, checking each child and then its descendants before the next
 * sibling, and returns the first element of the requested type or null.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for TabReport.xaml
    /// </summary>
    public partial class TabReport : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TabReport"/> class.
        /// </summary>
        public TabReport()
        {
            InitializeComponent();
        }

        public void OnCommandClick()
        {
        }

        private childItem FindVisualChild<childItem>(DependencyObject obj)
           where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // The node passed in is never matched itself, only its descendants.
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }

                childItem childOfChild = FindVisualChild<childItem>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }
}
}
