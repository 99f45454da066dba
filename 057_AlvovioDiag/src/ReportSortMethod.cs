/*
 * Ways to order report entries: unsorted, by status, by report ID, or both.
 */
namespace Alvovio.Diag
{
    public enum ReportSortMethod {None, StatusOnly, ReportIDOnly, StatusAndReportId}
}
