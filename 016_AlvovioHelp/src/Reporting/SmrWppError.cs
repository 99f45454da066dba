/*
 * Settable file-name and exception-text pair; both start null.
 */
namespace Alvovio.Help.Reporting
{
    public class SmrWppError : ISmrWppError
    {
        public string File { get; set; }
        public string Exception { get; set; }
    }
}
