/*
 * Window view model that holds the autofix to run and afterwards exposes its result and error
 * text.
 */
using Alvovio.Diag.Reporting;

namespace Alvovio.Help.AutoFix
{
    public interface IAutofixDialog : UI.IWindowViewModel
    {
        IAutofix2 Autofix2 { get; set; }
        Diag.Reporting.AutofixResult Result { get; }
        string ErrorMessage { get; }
    }
}
