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
        // the proactive-service scans' menu entries (Enforce): they scan this machine into its session
        File = Collecting,
        // this machine's session is shown (collected here, or reopened after a relaunch)
        Done = Collecting,
        // this machine's session and an opened report can both be saved and uploaded
        ReportScanned = Collecting | Opened,
        ReportSaved = Collecting | Opened,
        // the tools that work on this machine: shown while no report file is opened
        OpenNotAllowed = NotOpened,
    }
}
