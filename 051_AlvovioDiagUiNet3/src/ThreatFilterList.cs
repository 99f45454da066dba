/*
 * Lists filter entries as rows, each with a checkbox bound to IsSelected and labelled by
 * DisplayName, next to a right-aligned Count. Every instance reuses one DataTemplate that is built
 * lazily on first use. Each generated row Grid adds its two columns when it loads. Because the
 * list is a shared size scope, the first column of every row gets the same width, so the counts
 * line up.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows;
    
    internal class ThreatFilterList : System.Windows.Controls.ItemsControl
    {
        /// <summary>
        /// Shared by all instances. The first call to CreateTemplate builds it, and later calls
        /// return the same object.
        /// </summary>
        static DataTemplate _Template;

        public ThreatFilterList()
        {
            // Makes this control the scope for the "FirstColumn" SharedSizeGroup set in
            // AddColumns, so rows in this list align only with each other.
            SetValue(Grid.IsSharedSizeScopeProperty, true);
            ItemTemplate = CreateTemplate();
        }

        static DataTemplate CreateTemplate()
        {
            if (_Template == null)
            {
                FrameworkElementFactory root = new FrameworkElementFactory( typeof(System.Windows.Controls.Grid) );

                root.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 2, 5, 2));

                // Column Definitions
                root.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(AddColumns));

                // Display Name
                FrameworkElementFactory checkBox = new FrameworkElementFactory( typeof(CheckBox) );
                checkBox.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSelected"));

                FrameworkElementFactory displayName = new FrameworkElementFactory(typeof(TextBlock));
                displayName.SetBinding(TextBlock.TextProperty, new Binding("DisplayName") );

                checkBox.AppendChild(displayName);
                root.AppendChild(checkBox);

                // Item Count
                FrameworkElementFactory count = new FrameworkElementFactory( typeof(TextBlock) );
                count.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right);
                count.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
                count.SetValue(TextBlock.MarginProperty, new Thickness(10, 0, 0, 0));
                // Column 1 is the star-width column added in AddColumns. The checkbox has no
                // column set, so it stays in column 0.
                count.SetValue(Grid.ColumnProperty, 1);
                count.SetBinding(TextBlock.TextProperty, new Binding("Count"));
                root.AppendChild(count);

                // Set the VisualTree of the DataTemplate
                DataTemplate template = new DataTemplate();
                template.VisualTree = root;
                _Template = template;
            }
            return _Template;
        }

        /// <summary>
        /// Runs on Loaded for each row Grid. The Count check stops a grid that loads again from
        /// getting duplicate columns. An Auto width in the shared group makes every row's first
        /// column as wide as the widest checkbox label, and the star column takes the remaining
        /// space.
        /// </summary>
        static void AddColumns(object sender, RoutedEventArgs e)
        {
            Grid grid = (Grid)sender;
            if (grid.ColumnDefinitions.Count > 0)
            {
                return;
            }

            ColumnDefinition first = new ColumnDefinition();
            first.Width = GridLength.Auto;
            first.SharedSizeGroup = "FirstColumn";
            grid.ColumnDefinitions.Add(first);

            ColumnDefinition second = new ColumnDefinition();
            second.Width = new GridLength( 1, GridUnitType.Star );
            grid.ColumnDefinitions.Add(second);
        }
    }
}
