/*
 * View model that ties the generic overlay base to the SpinnerOverlay view.
 */
namespace Alvovio.Diag.Ui.Net3 {
	public class SpinnerOverlayVM : OverlayViewModel<SpinnerOverlay> {
	}
}
