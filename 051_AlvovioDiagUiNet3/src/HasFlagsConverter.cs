/*
 * Tells bindings whether an integer value has every bit of a flag mask set. The mask comes from
 * the constructor, or from the converter parameter when one is given. Any failed cast yields
 * false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Used to convert a flag value to a visibility rule
    /// </summary>
    public class HasFlagsConverter : IValueConverter
    {
        /// <summary>
        /// Mask used when Convert gets no parameter. It is 0 when the constructor argument was null
        /// or not a boxed int, because that cast throws and the catch below runs.
        /// </summary>
        private int _hasflags;

        /// <param name="flags">Flag value to compare to value</param>
        public HasFlagsConverter(object flags = null)
        {
            try
            {
                _hasflags = (int)flags;
            }
            catch
            {
                _hasflags = 0;
            }
        }

        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            try
            {
                int flags = _hasflags;
                if (parameter != null)
                {
                    flags = (int)parameter;
                }
               // Every mask bit must be set. Value 6 with mask 4 gives 6 & 4 = 4, so true; with
               // mask 5 it gives 4, so false. A mask of 0 is true for any int.
               return ((int)value & flags) == flags;
            }
            catch 
            {
                // A null or non-int value, or a non-int parameter, ends here as false.
                return false;
            }
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
