/*
 * A wizard step that keeps its scan overlay as a typed ScanDialog, set once in the constructor, so
 * its pages reach the scan dialog without casting.
 */
using Alvovio.Diag.Ui.Net3.ScanPages;

namespace Alvovio.Diag.Ui.Net3
{
    public class ScanStep : WizardStep
    {
        public ScanStep(ScanOverlayVM dialog) : base(dialog)
        {
            ScanDialog = dialog;
        }

        public ScanOverlayVM ScanDialog { get; private set; }
    }
}
