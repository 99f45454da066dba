/*
 * Pairs the ScanTestUi WPF user control with a view model that holds the user name and password
 * text that ScanTest reads when settings are saved.
 */
using System.Windows.Controls;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
	// Interaction logic for ScanTestUi.xaml
	public partial class ScanTestUi : UserControl
	{
		public ScanTestUi()
		{
			InitializeComponent();
		}
	}

	public class ScanTestUiViewModel : UserControlViewModel<ScanTestUi>
	{
		public string UserName { get; set; }
		public string Password { get; set; }

		public ScanTestUiViewModel()
		{
		}
	}
}
