/*
 * Code-behind for the wizard overlay view that only loads its XAML.
 */
namespace Alvovio.Diag.Ui.Net3 {
	public partial class WizardOverlay {
		public WizardOverlay() {
			InitializeComponent();
		}
	}
}
