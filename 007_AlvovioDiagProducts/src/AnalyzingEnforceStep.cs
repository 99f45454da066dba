/*
 * A scan wizard step holding one analyzing page that runs for the enforce page with the given
 * class name.
 */
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    public class AnalyzingEnforceStep : ScanStep
    {
        public AnalyzingEnforceStep(ScanOverlayVM dialog, string className)
            : base(dialog)
        {
            Title = "Analysis_LT";

            AddPage(new PsAnalyzingPageVm<EnforcePsPage>(this, className));
        }
    }
}
