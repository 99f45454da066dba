/*
 * Code-behind for the spinner overlay view that only loads its XAML.
 */
using System.Windows;

namespace Alvovio.Diag.Ui.Net3 {
	public partial class SpinnerOverlay {
		public SpinnerOverlay() {
			InitializeComponent();
		}
	}
}
