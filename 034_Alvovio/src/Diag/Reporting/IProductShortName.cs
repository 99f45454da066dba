/*
 * Minimal record keyed by product short name and session id.
 */
namespace Alvovio.Diag.Reporting
{
    public interface IProductShortName
    {
        string ShortName { get; set; }
        string SessionId { get; set; }
    }
}
