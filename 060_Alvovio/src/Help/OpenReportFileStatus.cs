using System;

namespace Alvovio.Help
{
    /// <summary>
    /// Flag values; the Not members are bitwise complements, so each has every bit set except the
    /// one it excludes.
    /// </summary>
    [Flags]
    public enum OpenReportFileStatus
    {
        None = 0,

        /// <summary>
        /// All is -1 so every bit is set and it matches any mix of flags.
        /// </summary>
        All = -1,
        AnyStatus = All,

        Collecting = 1,
        Closed = 2,
        Opened = 4,

        /// <summary>
        /// Example: NotOpened is ~4, which is -5, so it has every bit except 4 set.
        /// </summary>
        NotOpened = ~Opened,
        NotClosed = ~Closed,
        NotCollecting = ~Collecting,
        File = Opened,
        Done = Opened,
        // a scanned report and a saved (or opened) report both leave the status at Opened (Done)
        ReportScanned = Opened,
        ReportSaved = Opened,
        // the tools that work on this machine: shown while no report file is opened
        OpenNotAllowed = NotOpened,
    }
}
