/*
 * Helpers for WPF elements and ObservableCollection: placing an element in a Grid cell, writing a
 * value through an element's binding to its source object, and linear iteration and search over an
 * ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net3
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Places the element in that row and column of its Grid.
        /// </summary>
        public static void SetRowCol(this UIElement element, int row, int col)
        {
            System.Windows.Controls.Grid.SetRow(element, row);
            System.Windows.Controls.Grid.SetColumn(element, col);
        }

        /// <summary>
        /// When the property is bound, the value goes by reflection to the data item's property
        /// named by the whole binding path string, not to the element. A path such as "A.B" is
        /// looked up as one name. When no property matches, nothing is set.
        /// </summary>
        public static void SetBoundValue(this FrameworkElement obj, DependencyProperty property, object value)
        {
            BindingExpression binding = obj.GetBindingExpression(property);

            if (binding == null)
            {
                obj.SetValue(property, value);
            }
            else
            {
                object parent = binding.DataItem;
                var prop = parent.GetType().GetProperty(binding.ParentBinding.Path.Path);
                if (prop!=null) prop.SetValue(parent, value, null);
            }
        }

        /// <summary>
        /// Stops at the first item that matches; an empty collection gives false.
        /// </summary>
        public static bool Exists<T>(this ObservableCollection<T> collection, Predicate<T> predicate)
        {
            foreach (T item in collection)
            {
                if (predicate.Invoke(item)) return true;
            }
            return false;
        }

        public static void ForEach<T>(this ObservableCollection<T> collection, Action<T> action)
        {
            foreach (T item in collection)
            {
                action.Invoke(item);
            }
        }

        /// <summary>
        /// Returns the first match in enumeration order. It returns default(T), which is null for
        /// reference types, when nothing matches or the collection is empty.
        /// </summary>
        public static T FindFirst<T>(this ObservableCollection<T> collection, Predicate<T> predicate)
        {
            foreach (T item in collection)
            {
                if (predicate.Invoke(item)) return item;
            }
            return default(T);
        }
    }
}
