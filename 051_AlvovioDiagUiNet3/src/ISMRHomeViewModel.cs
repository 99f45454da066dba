/*
 * Home-screen view model that is displayed, then exited with a final result.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    public interface ISMRHomeViewModel : IWindowVMResult
    {
        void DisplayHome();
        void ExitHome(FinalResultType finalResult);
    }
}
