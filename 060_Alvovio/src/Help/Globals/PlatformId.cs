/*
 * Bit flags for operating-system targets, so several platforms combine in one value.
 */
using System;

namespace Alvovio.Help.Globals
{
    /// <summary>
    /// Each member is its own bit, so Windows | Mac equals 5.
    /// </summary>
    [Flags]
    public enum PlatformId
    {
        None = 0,
        Windows = (1 << 0),
        Unix = (1 << 1),
        Mac = (1 << 2),
        WinConsole = (1 << 3),
    }
}
