/*
 * Maps a threat score to a text brush, accepting values wrapped in square brackets.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace Alvovio.Diag.Ui.Net3
{
    
    public class ThreatItemScoreForegroundConverter : IValueConverter
    {
        public object Convert(
            object value, Type type, object parameter, CultureInfo culture)
        {
            int result;
            string value_str;

            // Strips leading and trailing brackets, so "[-150]" parses as -150; null is treated as
            // a score of 0.
            if (value != null) value_str = value.ToString().Trim(new Char[] { '[', ']' }); else value_str = "0";

            if (Int32.TryParse(value_str, out result))
            {
                // Bands: -101 and lower is dark red, -100 to -1 dark goldenrod, 0 to 99 black, and
                // 100 and up dark green.
                if (result < -100) return (Brushes.DarkRed);
                else if (result < 0) return (Brushes.DarkGoldenrod);
                else if (result < 100) return (Brushes.Black);
                else return (Brushes.DarkGreen);
            }

            // Text that still fails to parse gets the same black as a neutral score.
            return (Brushes.Black);
        }

        public object ConvertBack(
            object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
