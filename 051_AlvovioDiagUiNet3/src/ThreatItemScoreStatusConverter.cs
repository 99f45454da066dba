/*
 * Maps a threat score to a report status, using the same -100 and 0 thresholds as the colour
 * converters.
 */
using System;
using System.Windows.Data;
using Alvovio.Diag.Tables;
using System.Globalization;

namespace Alvovio.Diag.Ui.Net3
{
    public class ThreatItemScoreStatusConverter : IValueConverter
    {
        public object Convert(
            object value, Type type, object parameter, CultureInfo culture)
        {
            int value_int = ToInt(value);

            // -150 gives ERROR, -100 and -1 give WARNING, 0 gives NONE, and 1 and up give
            // COMPLETE.
            if (value_int < -100) return SdRptTbl.StatusType.ERROR;
            else if (value_int < 0) return SdRptTbl.StatusType.WARNING;
            else if (value_int < 1) return SdRptTbl.StatusType.NONE;
            else return SdRptTbl.StatusType.COMPLETE;
        }

        int ToInt(object obj)
        {
            try
            {
                // A boxed int unboxes directly; anything else, including null, throws and falls
                // through to text parsing.
                return ((int)obj);
            }
            catch {

                try
                {
                    // Text such as "[42]" has its brackets stripped and is parsed. Null or
                    // unparsable input yields 0, which maps to NONE.
                    return (Int32.Parse(obj.ToString().Trim(new Char[] { '[', ']' })));
                }
                catch { return (0); }
               
           }
        }

        public object ConvertBack(
            object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
