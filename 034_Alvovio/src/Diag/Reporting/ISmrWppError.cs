/*
 * Error record naming a file and its exception text.
 */
namespace Alvovio.Diag.Reporting
{
    public interface ISmrWppError
    {
        string File { get; set; }
        string Exception { get; set; }
    }
}
