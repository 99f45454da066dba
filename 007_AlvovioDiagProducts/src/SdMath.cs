using System;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Rounding for the merged detector hardware table: whole divisions and byte counts in GiB.
    /// </summary>
    internal static class SdMath
    {
        const double BytesPerGiB = 1024.0 * 1024.0 * 1024.0;

        /// <summary>value / divisor rounded to the nearest whole number (2394, 100 gives 24).</summary>
        public static int RoundDiv(int value, int divisor)
        {
            return (int)Math.Round((double)value / divisor, MidpointRounding.AwayFromZero);
        }

        /// <summary>Bytes in whole GiB, rounded to the nearest.</summary>
        public static double RoundToGiB(ulong bytes)
        {
            return Math.Round(bytes / BytesPerGiB, MidpointRounding.AwayFromZero);
        }

        /// <summary>Bytes in GiB, rounded to a tenth.</summary>
        public static double RoundToTenthGiB(ulong bytes)
        {
            return Math.Round(bytes / BytesPerGiB, 1, MidpointRounding.AwayFromZero);
        }
    }
}
