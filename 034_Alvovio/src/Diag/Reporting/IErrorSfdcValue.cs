/*
 * Error record pairing a message and SfdcProduct/SfdcVersion strings with a ProductShortName.
 */
namespace Alvovio.Diag.Reporting
{
    public interface IErrorSfdcValue
    {
        string Message { get; set; }
        string SfdcProduct { get; set; }
        string SfdcVersion { get; set; }
        ProductShortName Product { get; set; }
    }
}
