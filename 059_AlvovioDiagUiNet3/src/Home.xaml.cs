using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Interaction logic for Home.xaml
	/// </summary>
	public partial class Home : UserControl
	{
		/// <summary>
		/// The view model is supplied by the caller through DataContext.
		/// </summary>
		public Home()
		{
			InitializeComponent();
		}
	}
}
