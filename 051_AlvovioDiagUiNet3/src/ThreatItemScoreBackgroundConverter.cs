/*
 * Maps a threat score to a background brush by parsing the value's text as an int.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace Alvovio.Diag.Ui.Net3
{
    public class ThreatItemScoreBackgroundConverter : IValueConverter
    {
        public object Convert(
            object value, Type type, object parameter, CultureInfo culture)
        {
            int result;

            // A new BrushConverter, and new brushes for the nonzero bands, are created on each
            // call.
            var converter = new BrushConverter();

            // Bands are -101 and lower, -100 to -1, exactly 0 (white), and 1 and up; each nonzero
            // band uses a semi-transparent colour parsed from its hex string. A null value, or
            // text that is not a plain integer such as "[5]" or "1.5", falls through to
            // Transparent.
            if (value != null && Int32.TryParse(value.ToString(), out result))
            {
                if (result < -100) return (converter.ConvertFromString("#31FFB6C1") as SolidColorBrush);
                else if (result <= -1) return (converter.ConvertFromString("#58FFD700") as SolidColorBrush);
                else if (result == 0) return (Brushes.White);
                else if (result > 0) return (converter.ConvertFromString("#3290EE90") as SolidColorBrush);
            }

            return (Brushes.Transparent);
        }

        public object ConvertBack(
            object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
