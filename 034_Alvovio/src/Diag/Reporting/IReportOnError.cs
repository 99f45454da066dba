namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// interface to record error that happened.
    /// Source is the type of source. Use enum over Exception to make it easy to add more. Bidirectional issues in Silent mode.
    /// Module is the source module.
    /// Error is the details; Exception.ToString() or exception Message or Exception.GetType()
    /// </summary>
    public interface IReportOnError
    {
        /// <summary>
        /// type of source of exception
        /// </summary>
        ReportOnError.ErrorSource Source { get; set; }
        /// <summary>
        /// module of source
        /// </summary>
        string Module { get; set; }
        /// <summary>
        /// Details of error; probably Exception.ToString()
        /// </summary>
        string Error { get; set; }
    }
}
