using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Conversions of database and text values, and the size, frequency and percentage texts shown
    /// in reports.
    /// </summary>
    public static class SdConvert
    {
        /// <summary>
        /// Converts value to T: null and DBNull give default(T), enums come from their number or
        /// name, bools also from 0/1. A value that does not convert throws.
        /// </summary>
        public static T ChangeType<T>(object value)
        {
            return (T)ChangeType(typeof(T), value);
        }

        /// <summary>
        /// As ChangeType, but null, DBNull and a value that does not convert give defaultValue.
        /// </summary>
        public static T ChangeType<T>(this object value, T defaultValue)
        {
            if (value == null || value is DBNull)
                return defaultValue;
            try
            {
                return ChangeType<T>(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The number of an enum value, as stored in the tables' integer columns.
        /// </summary>
        public static int ToInt(this Enum value)
        {
            return Convert.ToInt32(value);
        }

        public static object ChangeType(Type type, object value)
        {
            if (value == null || value is DBNull)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                string s = value as string;
                if (s != null)
                    return Enum.Parse(target, s.Trim(), true);
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            }
            if (target == typeof(bool) && value is string)
            {
                string s = ((string)value).Trim();
                long n;
                if (long.TryParse(s, out n))
                    return n != 0;
                return bool.Parse(s);
            }
            if (target == typeof(byte[]) && value is string)
                return Encoding.UTF8.GetBytes((string)value);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public static T GetEnumItem<T>(this string name)
        {
            return (T)GetEnumItem(typeof(T), name);
        }

        /// <summary>
        /// The member of the enum named name; where no member has that exact name, ignoring case
        /// (an enum may hold members whose names differ only in case, such as Products and PRODUCTS).
        /// </summary>
        public static object GetEnumItem(Type enumType, string name)
        {
            name = name.Trim();
            return Enum.IsDefined(enumType, name) ? Enum.Parse(enumType, name) : Enum.Parse(enumType, name, true);
        }

        /// <summary>
        /// The items' texts joined by separator; null items are left out.
        /// </summary>
        public static string FromList(IEnumerable list, string separator)
        {
            var sb = new StringBuilder();
            foreach (object item in list)
            {
                if (item == null) continue;
                if (sb.Length > 0) sb.Append(separator);
                sb.Append(item);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Bytes as text in the largest unit that keeps the number at least 1, e.g. 1536 gives
        /// "1.5 KB".
        /// </summary>
        public static string FormatSize(this long bytes)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB", "PB" };
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? string.Format("{0} {1}", bytes, units[0]) : string.Format("{0:0.##} {1}", size, units[unit]);
        }

        /// <summary>
        /// A frequency in MHz as text, e.g. 2400 gives "2.4 GHz".
        /// </summary>
        public static string FormatFreq(int mhz)
        {
            return mhz >= 1000 ? string.Format("{0:0.##} GHz", mhz / 1000.0) : string.Format("{0} MHz", mhz);
        }

        /// <summary>
        /// part of total as a percentage with the given decimals, e.g. (1, 4, 0) gives "25%". With
        /// lessThanOne a share that is not zero but rounds to 0 shows as "&lt;1%".
        /// </summary>
        public static string FormatPercentage(long part, long total, int decimals, bool lessThanOne = false)
        {
            double rate = total == 0 ? 0 : (double)part / total;
            return FormatPercentage(rate, decimals, lessThanOne);
        }

        /// <summary>
        /// rate (1.0 is 100%) as a percentage text.
        /// </summary>
        public static string FormatPercentage(double rate, int decimals, bool lessThanOne = false)
        {
            double percent = Math.Round(rate * 100, decimals);
            if (lessThanOne && percent == 0 && rate > 0)
                return ZeroPercentageAsLessThanOne(rate);
            return percent.ToString("F" + decimals) + "%";
        }

        /// <summary>
        /// rate (1.0 is 100%) as a whole percentage, where a share that rounds to 0 but is not zero
        /// shows as "&lt;1".
        /// </summary>
        public static string ZeroPercentageAsLessThanOne(double rate)
        {
            double percent = Math.Round(rate * 100, 0);
            if (percent == 0 && rate > 0)
                return "<1";
            return percent.ToString("F0");
        }

        /// <summary>
        /// Reads the leading hex digits of hex into value; returns how many digits were read, 0
        /// when hex starts with none.
        /// </summary>
        public static int TryHexToInt(string hex, ref int value)
        {
            int n = 0;
            int v = 0;
            while (hex != null && n < hex.Length && Uri.IsHexDigit(hex[n]))
            {
                v = v * 16 + Uri.FromHex(hex[n]);
                n++;
            }
            if (n > 0)
                value = v;
            return n;
        }

        /// <summary>
        /// Hex text, two digits a byte, to bytes, e.g. "0aff" gives { 0x0a, 0xff }.
        /// </summary>
        public static byte[] HexToBytes(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>
        /// The current local time for a file name, e.g. "20240131_235959".
        /// </summary>
        public static string DateTimeToFileSuffix()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }
    }
}
