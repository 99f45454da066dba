/*
 * Flags enum over a short in which each bit marks one week of a month, so First | Last gives 0x21.
 */
namespace Alvovio.Diag.Framework.WinApi.TaskScheduler2
{
    using System;

    [Flags]
    public enum WeekMask : short
    {
        None = 0x0,
        First = 0x0001,
        Second = 0x0002,
        Third = 0x0004,
        Fourth = 0x0008,
        Fifth = 0x0010,
        Last = 0x0020,
    }
}
