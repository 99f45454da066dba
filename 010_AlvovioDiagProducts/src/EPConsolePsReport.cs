using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Base of the console's proactive-service reports.
    /// </summary>
    public abstract class EPConsolePsReport : PsReporter
    {
        public override string ShortName
        {
            get { return "EPConsole"; }
        }
    }

    /// <summary>
    /// The findings of the console's proactive-service review, in the order they were made.
    /// </summary>
    internal static class PsEpConsoleCollection
    {
        internal static readonly List<PsFinding> _Findings = new List<PsFinding>();
    }
}
