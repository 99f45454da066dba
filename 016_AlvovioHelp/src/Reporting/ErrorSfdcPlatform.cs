/*
 * Carries an error message with the platform name, version and system description it concerns; all
 * properties are plain settable values.
 */
using System;
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public class ErrorSfdcPlatform : IErrorSfdcPlatform
    {
        public string Message { get; set; }
        public string Platform { get; set; }
        public string Version { get; set; }
        public ISdSystem SdSystem { get; set; }
    }
}
