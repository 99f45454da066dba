using System.Diagnostics;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Marks milestones of a run in the trace output. Internal, so it does not hide
    /// System.Diagnostics.EventLog from other assemblies.
    /// </summary>
    internal static class EventLog
    {
        public enum EventId
        {
            StartScriptEngine = 1,
        }

        public static void Write(EventId id)
        {
            Trace.WriteLine(id, "Alvovio");
        }
    }
}
