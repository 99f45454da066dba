/*
 * Error record carrying a message, platform and version strings, and an SdSystemReporting
 * snapshot.
 */
using System;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Reporting
{
    public interface IErrorSfdcPlatform
    {
        string Message { get; set; }
        string Platform { get; set; }
        string Version { get; set; }
        SdSystemReporting SdSystem { get; set; }
    }
}
