/*
 * Code-behind that builds the installed products control and sets its view model as the data
 * context.
 */
using System.Windows;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
	public partial class InstalledProductsReadOnly : UserControl
	{
		public InstalledProductsReadOnly()
		{
			this.InitializeComponent();
			this.DataContext = new InstalledProductsReadOnlyVM(this);
		}
	}
}
