/*
 * Builds 64-bit integers from two 32-bit halves and converts a FILETIME to a UTC DateTime,
 * returning default(DateTime) when the tick count is out of range.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace Alvovio.Diag.Framework.Win
{
  public static class SdConvertWin
  {
    public static DateTime ToDateTime(this FILETIME ft)
    {
      long high = ft.dwHighDateTime;
      high <<= 32;
      // Casting the low half to uint keeps a set top bit from sign-extending over the high half.
      var value = (uint)ft.dwLowDateTime;

      try
      {
        return DateTime.FromFileTimeUtc(high | value);
      }
      catch
      {
        return default(DateTime);
      }
    }

    public static Int64 MakeLong(int high, uint low)
    {
      return ((Int64)high << 32) | low;
    }

    public static UInt64 MakeUlong(uint high, uint low)
    {
      return ((UInt64)high << 32) | low;
    }
  }
}
