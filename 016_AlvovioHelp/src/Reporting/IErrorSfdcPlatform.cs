/*
 * Contract for an error message tied to a platform name, version and system description.
 */
using System;
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public interface IErrorSfdcPlatform
    {
        string Message { get; set; }
        string Platform { get; set; }
        string Version { get; set; }
        ISdSystem SdSystem { get; set; }
    }
}
