using System;
using System.Globalization;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Converter for converting unsigned integers that may have null
    /// values to and from a nullable value.
    /// </summary>
    public class DebugNullableUIntConverter : IValueConverter
    {
        /// <summary>
        /// A boxed uint comes back as a uint. Null or any other type becomes null.
        /// </summary>
        private  Nullable<uint> Convert(object value)
        {
            if (value is UInt32)
            {
                return (UInt32)value;
            }
            return null;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A boxed nullable is either null or a boxed uint, so this matches any uint value.
            if (value is Nullable<UInt32>)
            {
                Nullable<UInt32> v = (Nullable<UInt32>)value;
                if (v.HasValue)
                {
                    return v.Value;
                }
            }
            return null;
        }

        #endregion
    }


    /// <summary>
    /// Converter for converting a uint type to an int type and vice versa
    /// that offsets 0 (zero) to be represented as null.
    /// 
    /// A null for anything but a structured list, might be best represented using DebugNullableUIntConverter instead ... 
    /// </summary>
    public class DebugListIndexWithNullConverter : IValueConverter
    {
        /// <summary>
        /// The result is a list position: the value after Constrain, plus one, which leaves
        /// position 0 for the none entry. Example: 3 gives 4. A non-uint value, null included,
        /// gives 0.
        /// </summary>
        private int Convert(object value, int max_source_value)
        {
            if (value is UInt32)
            {
                int ret_val = ((int)(UInt32)value).Constrain(0, max_source_value);
                return ret_val + 1;
            }
            return 0;
        }

        /// <summary>
        /// Inverse of Convert: position 0 gives null, and position p gives p - 1 + offset. Example:
        /// 4 with offset 0 gives 3u.
        /// </summary>
        private object ConvertBack(object value, int offset)
        {
            if (value is Int32)
            {
                int ret_val = (int)value;
                if (ret_val == 0)
                {
                    // NULL/NONE hamnar hér...
                    return null;
                }
                else
                {
                    return (UInt32)(ret_val - 1 + offset);
                }
            }
            return null;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int counts. A ConverterParameter written as text in XAML arrives as a
            // string and falls back to the default.
            if (parameter is int)
            {
                return Convert(value, (int)parameter);
            }

            return Convert(value, int.MaxValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The int parameter is the upper bound used by Convert, so no offset is added in
            // this direction.
            return ConvertBack(value, 0);
        }

        #endregion

    }

    /// <summary>
    /// Converts an unsigned integer where 0 is false and 1 is true.
    /// </summary>
    public class DebugBoolUIntConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-zero value reads as true, not only 1.
            if (value is uint)
            {
                return ((uint)value != 0);
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return (bool)value ? 1u : 0u;
            }
            return 0;
        }

        #endregion

    }


}
