/*
 * Carries an error message with a product name and version and the IProduct they relate to, all
 * plain settable values.
 */
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    public class ErrorSfdcValue : IErrorSfdcValue
    {
        public string Message { get; set; }
        public string SfdcProduct { get; set; }
        public string SfdcVersion { get; set; }
        public IProduct Product { get; set; }       
    }
}
