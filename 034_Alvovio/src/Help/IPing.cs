/*
 * Ping record: read-only language, machine, session, version and product strings, plus settable
 * error, module, parameter list and ReplaceFirstOccurrence flag.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    public interface IPing
    {
        string Language { get; }
        string MachineId { get; }
        string SessionId { get; }
        string Version { get; }
        string Product { get; }

        string Error { get; set; }
        string Module { get; set; }
        List<Parameter> ParameterList { get; set; }
        bool ReplaceFirstOccurrence { get; set; }

    }
}
