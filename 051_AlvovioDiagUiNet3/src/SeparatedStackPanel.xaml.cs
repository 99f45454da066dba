/*
 * Shows a list of items in a stack with a thin Border line between neighbours. The caller's Items
 * list is copied into a second list, ItemsWithSeparator, that puts a separator before every item
 * except the first, and LayoutRoot displays that list in a StackPanel whose orientation follows
 * Orientation. The list is rebuilt whenever Items is replaced or, for an observable list, changed.
 * SeparatorThickness gives each separator a single edge from Orientation and SeparatorWidth, so a
 * horizontal stack gets vertical lines and a vertical stack horizontal ones.
 */
namespace Alvovio.Diag.Ui.Net3
{
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Markup;

    

    internal class ItemSeparator
    {
    }
    
    /// <summary>
    /// Interaction logic for SeparatedStackPanel.xaml
    /// </summary>
    /// 
    [ContentPropertyAttribute("Items")]
    public partial class SeparatedStackPanel : UserControl
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SeparatedStackPanel),
                new PropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OrientationChanged)));

        public static readonly DependencyProperty SeparatorBrushProperty =
            DependencyProperty.Register("SeparatorBrush", typeof(Brush), typeof(SeparatedStackPanel),
                new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

        public static readonly DependencyProperty SeparatorWidthProperty =
            DependencyProperty.Register("SeparatorWidth", typeof(double), typeof(SeparatedStackPanel),
                new PropertyMetadata(1.0, new PropertyChangedCallback(SeparatorWidthChanged)));

        public static readonly DependencyProperty SeparatorMarginProperty =
            DependencyProperty.Register("SeparatorMargin", typeof(Thickness), typeof(SeparatedStackPanel),
                new PropertyMetadata(new Thickness(5, 0, 5, 0)));

        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(IList), typeof(SeparatedStackPanel),
                new PropertyMetadata(new PropertyChangedCallback(ItemsChanged)));

        /// <summary>
        /// Written only by SetThickness; every separator binds its BorderThickness to it.
        /// </summary>
        private static readonly DependencyPropertyKey SeparatorThicknessPropertyKey =
            DependencyProperty.RegisterReadOnly("SeparatorThickness", typeof(Thickness), typeof(SeparatedStackPanel), 
                new PropertyMetadata());

        /// <summary>
        /// The list actually displayed: the items interleaved with separators, replaced whole on
        /// each rebuild.
        /// </summary>
        private static readonly DependencyPropertyKey ItemsWithSeparatorPropertyKey =
            DependencyProperty.RegisterReadOnly("ItemsWithSeparator", typeof(ObservableCollection<object>), typeof(SeparatedStackPanel),
                new PropertyMetadata());

        /// <summary>
        /// Collection currently hooked for change notices, kept so HookCollection can detach from
        /// it when Items is replaced.
        /// </summary>
        private IList _Items;

        public SeparatedStackPanel()
        {
            // Setting Items here runs ItemsChanged, which builds ItemsWithSeparator before the
            // binding below reads it.
            if (Items == null) Items = new ObservableCollection<object>();

            InitializeComponent();

            LayoutRoot.SetBinding(ItemsControl.ItemsSourceProperty,
                new Binding("ItemsWithSeparator")
                {
                    Source = this
                });
            LayoutRoot.Tag=this;

            // Builds the items host as a StackPanel whose Orientation follows this control through
            // a one-way binding, so changing Orientation restacks the items.
            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(StackPanel));
            factory.SetValue(Panel.IsItemsHostProperty, true);
            factory.SetBinding(StackPanel.OrientationProperty,
                new Binding("Orientation")
                {
                    Source = this,
                    Mode = BindingMode.OneWay
                });
            LayoutRoot.ItemsPanel = new ItemsPanelTemplate(factory);

            Loaded += new RoutedEventHandler(SeparatedStackPanel_Loaded);
        }

        /// <summary>
        /// Default values don't run change callbacks, so without this call SeparatorThickness stays
        /// unset until Orientation or SeparatorWidth changes.
        /// </summary>
        private void SeparatedStackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            SetThickness(null,null);
        }


        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Brush SeparatorBrush
        {
            get { return GetValue(SeparatorBrushProperty) as Brush; }
            set { SetValue(SeparatorBrushProperty, value); }
        }

        public double SeparatorWidth
        {
            get { return (double)GetValue(SeparatorWidthProperty); }
            set { SetValue(SeparatorWidthProperty, value); }
        }

        public Thickness SeparatorMargin
        {
            get { return (Thickness)GetValue(SeparatorMarginProperty); }
            set { SetValue(SeparatorMarginProperty, value); }
        }

        public IList Items
        {
            get { return GetValue(ItemsProperty) as IList; }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Only lists that raise INotifyCollectionChanged are watched; changes to a plain IList
        /// show up only when Items is assigned again.
        /// </summary>
        private void HookCollection(IList items)
        {
            //
            // Unhook from older collection, if needed.
            //
            if (_Items != null && _Items is INotifyCollectionChanged)
            {
                (_Items as INotifyCollectionChanged).CollectionChanged -= ItemsCollectionChanged;
            }

            //
            // Hook into newer collection, if needed.
            //
            _Items = items;
            if (items != null && items is INotifyCollectionChanged)
            {
                (items as INotifyCollectionChanged).CollectionChanged += ItemsCollectionChanged;
            }
        }

        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowItems(_Items);
        }

        /// <summary>
        /// Builds a fresh list on each call instead of editing the previous one. Items A, B, C give
        /// A, separator, B, separator, C; an empty list gives an empty result and null clears
        /// ItemsWithSeparator.
        /// </summary>
        private void ShowItems(IList items)
        {
            if (items == null)
            {
                SetValue(ItemsWithSeparatorPropertyKey, null);
                return;
            }

            var newItems = new ObservableCollection<object>();

            // Becomes true after the first item is added, so a separator precedes each later item
            // only.
            bool first = false;
            foreach (var item in items)
            {
                if (first)
                {
                    var itemSeparator = new Border { SnapsToDevicePixels = true };
                    itemSeparator.SetBinding(Border.MarginProperty,
                        new Binding("SeparatorMargin")
                        {
                            Source = this,
                            Mode = BindingMode.OneWay
                        });
                    
                    itemSeparator.SetBinding(Border.BorderBrushProperty,
                        new Binding("SeparatorBrush")
                        {
                            Source = this,
                            Mode = BindingMode.OneWay
                        });

                    itemSeparator.SetBinding(Border.BorderThicknessProperty,
                        new Binding("SeparatorThickness")
                        {
                            Source = this,
                            Mode = BindingMode.OneWay
                        });

                    // A separator mirrors the Visibility of the item after it, so hiding an item
                    // also hides the line before it; items that are not UIElements keep their
                    // separator visible.
                    if (item is UIElement)
                    {
                        itemSeparator.SetBinding(Border.VisibilityProperty,
                            new Binding("Visibility")
                            {
                                Source = item,
                                Mode = BindingMode.OneWay
                            });
                    }

                    newItems.Add(itemSeparator);
                }

                first = true;

                newItems.Add(item);
            }


            SetValue(ItemsWithSeparatorPropertyKey, newItems);
        }

        /// <summary>
        /// Re-hooks change notices first, then rebuilds the displayed list for the new value.
        /// </summary>
        private static void ItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SeparatedStackPanel;
            var newItems = e.NewValue as IList;

            control.HookCollection(newItems);
            control.ShowItems(newItems);
        }

        private static void OrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SeparatedStackPanel;
            control.SetThickness(e.NewValue, null);
        }

        private static void SeparatorWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as SeparatedStackPanel;
            control.SetThickness(null, e.NewValue);
        }

        /// <summary>
        /// A null argument means the current property value; the change callbacks pass the new
        /// value of the one that changed. Horizontal gives a left edge, vertical a top edge: width
        /// 1 with Horizontal yields Thickness(1,0,0,0).
        /// </summary>
        private void SetThickness(object orientation,object width)
        {
            orientation=orientation??Orientation;
            width = width ?? SeparatorWidth;

            Thickness newValue;
            if ((Orientation)orientation == Orientation.Horizontal)
            {
                newValue=new Thickness((double)width, 0, 0, 0);
            }
            else
            {
                newValue=new Thickness(0, (double)width, 0, 0);
            }

            SetValue(SeparatorThicknessPropertyKey, newValue);
        }
    }
}
