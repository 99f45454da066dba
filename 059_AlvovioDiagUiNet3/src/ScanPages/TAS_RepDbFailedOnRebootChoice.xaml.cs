using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	///----------------------------------------------------------------------
	/// <summary>
	/// 	Interaction logic for TAS_RepDbFailedOnRebootChoice.xaml
	/// </summary>
	///----------------------------------------------------------------------
	public partial class TAS_RepDbFailedOnRebootChoice : System.Windows.Controls.UserControl
	{
		//----------------------------------------------------------------------
		public TAS_RepDbFailedOnRebootChoice()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		}
	}
}
