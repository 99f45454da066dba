/*
 * A plain settings window whose OK button closes it with a true dialog result.
 */
using System.Windows;

namespace Alvovio.Diag.Products
{
	public partial class UiSettings : Window
	{
		public UiSettings()
		{
			InitializeComponent();
		}

		private void Button_OK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
	}
}
