using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.ProgressCmds
{
    /// <summary>
    /// Hands the progress of a command's reports to one handler until Exit.
    /// </summary>
    public class ProgressReports
    {
        readonly Progress.ProgressUpdatedEventHandler _ProgressUpdated;
        readonly List<ProgressReport> _Reports = new List<ProgressReport>();

        public ProgressReports(Progress.ProgressUpdatedEventHandler progressUpdated)
        {
            _ProgressUpdated = progressUpdated;
        }

        public ProgressReport CreateProgressReport()
        {
            var report = new ProgressReport();
            report.Overall.ProgressUpdated += _ProgressUpdated;
            lock (_Reports)
                _Reports.Add(report);
            return report;
        }

        /// <summary>Stops handing on progress.</summary>
        public void Exit()
        {
            lock (_Reports)
                foreach (var report in _Reports)
                    report.Overall.ProgressUpdated -= _ProgressUpdated;
        }
    }

    public class ProgressReport
    {
        readonly Progress _Overall = new Progress();

        public Progress Overall { get { return _Overall; } }
    }

    /// <summary>A progress message: an _LT key, or a text shown as it is when no translation has that key.</summary>
    public class Message : LtString
    {
        public Message(string text) : base(text)
        {
        }
    }
}
