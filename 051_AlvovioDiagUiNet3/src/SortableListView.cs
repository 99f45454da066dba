/*
 * A ListView that sorts its ObservableCollection items in place when a GridViewColumnLT header is
 * clicked, keeping the sort keys in a list ordered by priority. The item type is set explicitly or
 * found from the bound collection; its public properties are mapped by name so each column's
 * PropertyName can be read by reflection. SortBy moves the clicked column to the front of the list
 * or flips the direction, and SortDisplayItems then calls a generic helper with the item type. The
 * comparer tries each column in list order until one of them differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;

namespace Alvovio.Diag.Ui.Net3
{
    public class SortableListView : ListView
    {
        public Type ItemType
        {
            get { return GetValue(ItemTypeProperty) as Type; }
            set { SetValue(ItemTypeProperty, value); }
        }
        public static readonly DependencyProperty ItemTypeProperty =
            DependencyProperty.Register(
                       "ItemType",
                       typeof(Type),
                       typeof(SortableListView),
                       new PropertyMetadata(ItemTypePropertyChanged));

        /// <summary>
        /// Each change of ItemType rebuilds the property map, so sort keys added before the type
        /// was known get their PropertyInfo filled in.
        /// </summary>
        private static void ItemTypePropertyChanged(object o, DependencyPropertyChangedEventArgs e)
        {
            (o as SortableListView).MapProperties(e.NewValue as Type);
        }

        /// <summary>
        /// Header clicks arrive as bubbling Click events from the buttons in the column headers;
        /// only GridViewColumnLT columns that have a PropertyName start a sort.
        /// </summary>
        private void OnColumnClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (View is GridView && e.OriginalSource is GridViewColumnHeader)
            {
                GridViewColumnLT column = (e.OriginalSource as GridViewColumnHeader).Column as GridViewColumnLT;
                if ((column != null) && (column.PropertyName != null))
                {
                    // turn off the sort for columnms that are not this one
                    foreach (var c in (View as GridView).Columns)
                    {
                        if (!ReferenceEquals(column, c) && (c as GridViewColumnLT) != null)
                        {
                            (c as GridViewColumnLT).Sort = GridViewColumnLT.SortOrder.None;
                        }
                    }
                    SortBy(column);
                }
            }
        }

        /// <summary>
        /// Public properties of ItemType, keyed by name; it is empty until ItemType is set.
        /// </summary>
        Dictionary<string, PropertyInfo> _PropertyMap = new Dictionary<string, PropertyInfo>();

        /// <summary>
        /// Sort keys in priority order: index 0 is the primary key and later entries break ties.
        /// Clicking Size after Name gives Size then Name, so rows with equal Size are ordered by
        /// Name.
        /// </summary>
        List<ColumnInfo> _SortOrder = new List<ColumnInfo>();

        class ColumnInfo
        {
            public GridViewColumnLT Column;
            public PropertyInfo Property;
        }

        public SortableListView()
        {
            // subscribe to RoutedEvents for GridViewColumn clicks
            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(OnColumnClicked));
            Loaded += new RoutedEventHandler(SortableListView_Loaded);
        }

        /// <summary>
        /// On first load, only the first column marked with a sort direction becomes the initial
        /// key, and any later marked columns are reset to None. If ItemType is not set yet, the key
        /// is stored with a null Property, which MapProperties fills in later.
        /// </summary>
        void SortableListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_SortOrder.Count == 0)
            {
                bool foundSort = false;

                if (View is GridView)
                {
                    foreach (var c in (View as GridView).Columns)
                    {
                        GridViewColumnLT column = c as GridViewColumnLT;
                        if (column != null)
                        {
                            if (foundSort)
                            {
                                column.Sort = GridViewColumnLT.SortOrder.None;
                            }
                            else if (column.Sort != GridViewColumnLT.SortOrder.None)
                            {
                                foundSort = true;
                                PropertyInfo pi;
                                _PropertyMap.TryGetValue(column.PropertyName, out pi);
                                _SortOrder.Add(new ColumnInfo() { Column = column, Property = pi });
                            }
                        }
                    }
                }
            }
            SortDisplayItems();
        }

        /// <summary>
        /// When no ItemType was given, it is taken from the new collection, and setting it triggers
        /// MapProperties before the items are sorted.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            if (ItemType == null && newValue != null)
            {
                var type = FindCollectionType(newValue.GetType());
                if (type != null)
                {
                    ItemType = type;
                }
            }

            SortDisplayItems();
        }

        /// <summary>
        /// Walks up the base types until it reaches ObservableCollection&lt;T&gt; and returns T.
        /// Null is returned for any other collection, such as List&lt;T&gt;, and then no sorting
        /// happens.
        /// </summary>
        Type FindCollectionType(Type type)
        {
            while (type != null && type.Name != "ObservableCollection`1")
            {
                type = type.BaseType;
            }
            if (type != null)
            {
                foreach (var t in type.GetGenericArguments())
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Keys are property names, so a later property with the same name overwrites an earlier
        /// one.
        /// </summary>
        void MapProperties(Type t)
        {
            _PropertyMap.Clear();
            foreach (var pi in t.GetProperties())
            {
                _PropertyMap[pi.Name] = pi;
            }
            if (_SortOrder != null)
            {
                foreach (var ci in _SortOrder)
                {
                    PropertyInfo pi;
                    if (_PropertyMap.TryGetValue(ci.Column.PropertyName, out pi))
                    {
                        ci.Property = pi;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the keys and the column markers but does not reorder the items already shown.
        /// </summary>
        public void ClearSort()
        {
            _SortOrder.Clear();
            if (View is GridView)
            {
                foreach (var c in (View as GridView).Columns)
                {
                    GridViewColumnLT column = c as GridViewColumnLT;
                    if (column != null)
                    {
                        column.Sort = GridViewColumnLT.SortOrder.None;
                    }
                }
            }
        }


        /// <summary>
        /// Passing None behaves the same as passing no order. A column that is not yet a key goes
        /// to the front in the given order, or Ascending by default; its PropertyName must already
        /// be in _PropertyMap, or the indexer throws KeyNotFoundException.
        /// </summary>
        public void SortBy(GridViewColumnLT column, GridViewColumnLT.SortOrder? order = null)
        {
            if (column.PropertyName != null)
            {
                int pos = _SortOrder.FindIndex(c => ReferenceEquals(c.Column, column));

                // toggle the sort order if we are sorting on the first column and it is already sorted
                if (order == GridViewColumnLT.SortOrder.None)
                {
                    order = null;
                }

                if (pos < 0)
                {
                    column.Sort = order ?? GridViewColumnLT.SortOrder.Ascending;
                    _SortOrder.Insert(0, new ColumnInfo() { Column = column, Property = _PropertyMap[column.PropertyName] });
                }
                else if (pos == 0)
                {
                    // With no order given, the null never equals column.Sort, so every click on
                    // the current primary column flips the direction of every key in the list. An
                    // explicit order equal to the current one leaves everything as it is.
                    if (order != column.Sort)
                    {
                        foreach (var c in _SortOrder)
                        {
                            c.Column.FlipSort();
                        }
                    }
                }
                else
                {
                    // An existing secondary key is promoted to primary and keeps its PropertyInfo;
                    // only its direction is reset.
                    ColumnInfo info = _SortOrder[pos];
                    _SortOrder.RemoveAt(pos);
                    _SortOrder.Insert(0, info);
                    column.Sort = order ?? GridViewColumnLT.SortOrder.Ascending;
                }

                SortDisplayItems();
            }
        }

        /// <summary>
        /// ItemType is known only at run time, so the generic helper is found by name and closed
        /// over it; this is why the helper has to stay public.
        /// </summary>
        private void SortDisplayItems()
        {
            if (ItemType != null)
            {
                typeof(SortableListView).GetMethod("SortDisplayItemsHelper").MakeGenericMethod(ItemType).Invoke(this, null);
            }
        }

        // this gets around the inability to call Sort on an IList
        public void SortDisplayItemsHelper<T>()
        {
            if (_SortOrder.Count > 0)
            {
                // Only an ObservableCollection<T> of exactly the item type gets sorted; any other
                // ItemsSource is left as it is.
                var collection = ItemsSource as ObservableCollection<T>;
                if (collection != null)
                {
                    collection.Sort(
                       (a, b) => CompareItems<T>(a, b)
                    );
                }
            }
        }

        /// <summary>
        /// Keys whose property could not be mapped are skipped. The direction comes from each
        /// column's LastSort, and Descending negates the result.
        /// </summary>
        private int CompareItems<T>(T a, T b)
        {
            foreach (var si in _SortOrder)
            {
                if (si.Property != null)
                {
                    object av = si.Property.GetValue(a, null);
                    object bv = si.Property.GetValue(b, null);
                    var result = CompareItems(si.Column, av, bv);
                    if (result != 0)
                    {
                        if (si.Column.LastSort == GridViewColumnLT.SortOrder.Descending)
                        {
                            return -result;
                        }
                        return result;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Nulls sort first and two nulls are equal. String types compare ToString values, either
        /// culture-aware or ordinal ignoring case. Any other value uses IComparable, and values
        /// that are not comparable count as equal.
        /// </summary>
        private int CompareItems<T>(GridViewColumnLT column, T a, T b)
        {
            if (a == null)
            {
                if (b != null)
                {
                    return -1;
                }
                return 0;
            }
            else if (b == null)
            {
                return 1;
            }

            switch (column.SortType)
            {
                case GridViewColumnLT.ItemSortType.String:
                    return String.Compare(a.ToString(), b.ToString());
                case GridViewColumnLT.ItemSortType.StringInsensitive:
                    return String.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
                default:
                    var c = a as IComparable;
                    if (c != null)
                    {
                        return c.CompareTo(b);
                    }
                    return 0;
            }
        }

        /// <summary>
        /// Each GridViewColumnLT adds its header text followed by a tab, so the line ends with a
        /// tab before the newline; without a GridView only the newline is written.
        /// </summary>
        public StringBuilder GetTabDelimitedHeaders()
        {
            StringBuilder tableView = new StringBuilder();
            GridView gridView = View as GridView;
            if (gridView != null)
            {
                for (int i = 0; i < gridView.Columns.Count; i++)
                {
                    GridViewColumnLT gridViewColumn = gridView.Columns[i] as GridViewColumnLT;
                    if (gridViewColumn != null)
                    {
                        tableView.Append(gridViewColumn.HeaderLT.Text + "\t");
                    }
                }
            }
            tableView.AppendLine();
            return tableView;
        }
    }
}
