/*
 * Exposes, read-only, the final result a window's view model ends with.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    public interface IWindowVMResult
    {
        FinalResultType FinalResult { get; }
    }
}
