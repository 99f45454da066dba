/*
 * Record of an API call: name, Secs, service, result text, exception text and record count.
 */
namespace Alvovio.Diag.Reporting
{
    public interface ISfdcApiResult
    {
        string Name { get; set; }
        int Secs { get; set; }
        string Service { get; set; }
        string ApiResult { get; set; }
        string Exception { get; set; }
        int Records { get; set; }
    }
}
