using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Alvovio.Diag
{
    /// <summary>
    /// A converter written in markup with its expression, {BoolTestConverter Last} or
    /// {BoolTestConverter (Not Last)}, over the converter parameter: one item or a list of items.
    /// Last is the last item: the bound object's property of that name, else the item itself; Not
    /// negates it. The result is given as the target asks: a Visibility (Visible when true, else
    /// collapsed), a bool, or the value itself.
    /// </summary>
    public class BoolTestConverter : MarkupExtension, IValueConverter
    {
        private readonly string _Expression;

        public BoolTestConverter(string expression)
        {
            _Expression = expression.Trim().TrimStart('(').TrimEnd(')').Trim();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = parameter is string || !(parameter is IEnumerable) ? new[] { parameter } : ((IEnumerable)parameter).Cast<object>().ToArray();
            object result = Item(value, items.LastOrDefault());
            bool isNot = _Expression.StartsWith("Not ", StringComparison.OrdinalIgnoreCase);
            if (isNot)
                result = !IsTrue(result);

            if (targetType == typeof(Visibility))
                return IsTrue(result) ? Visibility.Visible : Visibility.Collapsed;
            if (targetType == typeof(bool))
                return IsTrue(result);
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static object Item(object value, object item)
        {
            var name = item as string;
            if (value != null && name != null)
            {
                var property = value.GetType().GetProperty(name);
                if (property != null)
                    return property.GetValue(value, null);
            }
            return item;
        }

        private static bool IsTrue(object o)
        {
            return o is bool && (bool)o;
        }
    }
}
