namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// An error sent to the monitoring service.
    /// </summary>
    public interface IMonitorOnError : IReportOnError
    {
    }
}
