/*
 * Builds a TextBlock tooltip that names the runtime type of the bound value, or returns null for a
 * null value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace Alvovio.Diag.Ui.Net3 {
    public class ToolTipConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter,CultureInfo culture) {
            UIElement tip = null;

            if (value != null) {
                Type p = value.GetType();
                string ttstring = "Unknown (" + p.ToString() + ")";
                // Any type whose full name contains "Person" gets a fixed text. All others read
                // "Unknown (", then the type name, then ")".
                if (p.ToString().Contains("Person")) {
                    ttstring = "My custom person type";
                }
                TextBlock tb = new TextBlock { Text = ttstring };
                tip = tb;
            }
            return tip;
        }

        public object ConvertBack(object o, Type t, object o2, CultureInfo ci) {
            // Converting back always yields null.
            return null;
        }
    }
}
