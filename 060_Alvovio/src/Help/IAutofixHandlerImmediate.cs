/*
 * Autofix handler whose Fix returns the result directly, with error text in an out parameter.
 */
using Alvovio.Diag.Reporting;

namespace Alvovio.Help
{
    public interface IAutofixHandlerImmediate : IAutofixHandler
    {
        Diag.Reporting.AutofixResult Fix(out string errorMsg);
    }
}
