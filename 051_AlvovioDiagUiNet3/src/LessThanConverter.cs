using System;
using System.Windows.Data;
using System.Globalization;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Returns true when the bound value is less than the converter parameter, both read as ints.
    /// </summary>
    public class LessThanConverter : IValueConverter
    {
        public object Convert(
            object value, Type type, object parameter, CultureInfo culture)
        {
            int param_int = ToInt(parameter);
            int value_int = ToInt(value);

            return (value_int < param_int);
        }


        /// <summary>
        /// Only a boxed int converts; anything else, including a numeric string from XAML, becomes
        /// 0.
        /// </summary>
        int ToInt(object obj)
        {
            try
            {
                return ((int)obj);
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
