/*
 * Declares how the wizard asks a home-page view for its page and control, and how a scanning view
 * model receives the cancel click.
 */
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    interface ISMRUi
    {
        SMRHomePageButton.Page Page { get; }
        object Control { get; }
    }

    public interface ISMRUiScanningVM
    {
        void CancelButtonClicked ();
    }
}
