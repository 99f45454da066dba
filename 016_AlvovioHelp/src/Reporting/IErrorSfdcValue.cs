/*
 * Declared without an access modifier, so it is internal to its assembly even though
 * ErrorSfdcValue is public.
 */
using Alvovio.Help.Database;

namespace Alvovio.Help.Reporting
{
    interface IErrorSfdcValue
    {
        string Message { get; set; }
        string SfdcProduct { get; set; }
        string SfdcVersion { get; set; }
        IProduct Product { get; set; }
    }
}
