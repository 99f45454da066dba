/*
 * Pairs a file name with exception text, both as strings.
 */
namespace Alvovio.Help.Reporting
{
    public interface ISmrWppError
    {
        string File { get; set; }
        string Exception { get; set; }
    }
}
