/*
 * Binding converter that returns whether the bound value is less than the converter parameter,
 * with both read as ints.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Alvovio.Diag.Ui.Net3
{
    public class LessThanConverter : IValueConverter
    {
        public object Convert(
            object value, Type type, object parameter, CultureInfo culture)
        {
            int param_int = ToInt(parameter);
            int value_int = ToInt(value);

            // Value "3" with parameter "5" gives true. A value that fails conversion counts as 0,
            // so it also gives true against 5. A null parameter makes the limit 0.
            return (value_int < param_int);
        }


        /// <summary>
        /// A boxed number or a numeric string from XAML converts; anything else becomes
        /// 0.
        /// </summary>
        int ToInt(object obj)
        {
            try
            {
                return (System.Convert.ToInt32(obj, CultureInfo.InvariantCulture));
            }
            catch { return (0); }
        }


        public object ConvertBack(
            object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
