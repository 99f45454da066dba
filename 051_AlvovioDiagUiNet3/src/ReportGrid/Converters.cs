/*
 * Converts grid layout values from the Alvovio.Diag.Framework.Grid model to their WPF counterparts
 * for data binding, and back again: a margin Thickness and a text cell's wrap type. In either
 * direction, an incoming value of an unexpected type gives a null result rather than an exception.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Alvovio.Diag.Framework.Grid;
using Thickness = Alvovio.Diag.Framework.Grid.Thickness;

namespace Alvovio.Diag.Ui.Net3.ReportGrid {
    public class MarginConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The `as` cast gives null for any other type, WPF's own Thickness included, so such
            // values bind as null.
            var margin = value as Thickness;
            if (margin != null) {
                return new System.Windows.Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                // Unboxing null or a non-Thickness value throws, and the catch turns that into a
                // null result.
                var margin = (System.Windows.Thickness) value;
                return new Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom);
            } catch {
                return null;
            }
        }
    }

    public class TextWrappingConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                TextCell.WrapType type = (TextCell.WrapType) value;
                switch (type) {
                    case TextCell.WrapType.Wrap:
                        return TextWrapping.Wrap;
                    case TextCell.WrapType.WrapWithOverflow:
                        return TextWrapping.WrapWithOverflow;
                    // Any wrap type besides Wrap and WrapWithOverflow maps to NoWrap, so unknown
                    // enum values still give a usable setting.
                    default:
                        return TextWrapping.NoWrap;
                }
            } catch {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                TextWrapping type = (TextWrapping) value;
                switch (type) {
                    case TextWrapping.Wrap:
                        return TextCell.WrapType.Wrap;
                    case TextWrapping.WrapWithOverflow:
                        return TextCell.WrapType.WrapWithOverflow;
                    // This mirrors Convert, so a round trip of Wrap, WrapWithOverflow or NoWrap
                    // returns the starting value.
                    default:
                        return TextCell.WrapType.NoWrap;
                }
            } catch {
                return null;
            }
        }
    }
}
