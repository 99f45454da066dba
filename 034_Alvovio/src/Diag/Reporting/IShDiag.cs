/*
 * Diagnostic entry with a name, a condition and details, all strings.
 */
namespace Alvovio.Diag.Reporting
{
    public interface IShDiag
    {
        string Name { get; set; }
        string Condition { get; set; }
        string Details { get; set; }
    }
}
