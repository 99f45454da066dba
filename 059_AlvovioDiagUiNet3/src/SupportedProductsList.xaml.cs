/*
 * Code-behind for the supported-products window. It reads its view model from DataContext, closes
 * on the bound close command, and passes check box clicks to the view model.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Interaction logic for SupportedProductsList.xaml
	/// </summary>
	public partial class SupportedProductsList : Window
	{
		/// <summary>
		/// Null until a SupportedProductsListViewModel is assigned as DataContext.
		/// </summary>
		private SupportedProductsListViewModel ViewModel
		{
			get { return DataContext as SupportedProductsListViewModel; }
		}

		public SupportedProductsList()
		{
			InitializeComponent();
		}

		private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		private void SupportedProductCheckBox_Click(object sender, RoutedEventArgs e)
		{
			ViewModel.NotInstalledProductChecked(sender as SupportedProductViewModel);
		}
	}
}
