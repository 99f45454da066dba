/*
 * Exposes the platform as System.PlatformID, not the project's Globals.PlatformId flag enum.
 */
using System.Diagnostics.CodeAnalysis;
using System;

namespace Alvovio.Help.Startup
{
    public interface IOsPlatform
    {
        PlatformID PlatformID { get; }
    }
}
