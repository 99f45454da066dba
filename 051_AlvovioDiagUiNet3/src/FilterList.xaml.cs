/*
 * Declares a reusable list control that exposes a header string, a sequence of filter items and an
 * item template as dependency properties, so its markup can bind to them whatever data context the
 * host supplies. The static constructor builds a fallback template that shows each item's Text
 * property in an LtTextBlock, and registers it as the default of ItemTemplate. Callers that set
 * only Filters therefore still get a readable list.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A UI that lists a set of results
    /// </summary>
    /// <remarks>Not an MVVM viewer so as to be a reusable component</remarks>
    public partial class FilterList : UserControl
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance as the default value
        /// of ItemTemplate.
        /// </summary>
        private static DataTemplate _DefaultItemTemplate;

        public static readonly DependencyProperty HeaderTextProperty;
        public static readonly DependencyProperty FiltersProperty;
        public static readonly DependencyProperty ItemTemplateProperty;

        public FilterList()
        {
            this.InitializeComponent();
        }

        static FilterList()
        {
            HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(FilterList));
            FiltersProperty = DependencyProperty.Register("Filters", typeof(IEnumerable), typeof(FilterList));

            // The factory describes the template's visual tree: one LtTextBlock is created per
            // item, with its Text bound to the item's own Text path.
            FrameworkElementFactory FeTextBlock = new FrameworkElementFactory(typeof(LtTextBlock));
            FeTextBlock.SetBinding(LtTextBlock.TextProperty, new Binding("Text"));
            _DefaultItemTemplate = new DataTemplate();
            _DefaultItemTemplate.VisualTree = FeTextBlock;

            // Registered after the template is built because the metadata captures
            // _DefaultItemTemplate at this point; registering it earlier would store a null
            // default.
            ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(FilterList), new PropertyMetadata(_DefaultItemTemplate));
        }

        public string HeaderText
        {
            get
            {
                return (string)GetValue(HeaderTextProperty);
            }
            set
            {
                SetValue(HeaderTextProperty, value);
            }
        }

        public IEnumerable Filters
        {
            get
            {
                return (IEnumerable)GetValue(FiltersProperty);
            }
            set
            {
                SetValue(FiltersProperty, value);
            }
        }

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }
    }
}
