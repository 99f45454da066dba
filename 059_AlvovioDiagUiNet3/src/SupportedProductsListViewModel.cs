/*
 * Backs the supported-products window with one row view model per product in
 * AppUi.Current.ProductList, built once in the constructor. Each row reads and writes through to
 * its Product object, so a check box change sets IsChecked on the shared product and no copy needs
 * syncing back. Later changes to the application's product list are not reflected unless a new
 * view model is created.
 */
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3
{
	/// <summary>
	/// Vm to handle whether or not a supportedProduct should be true or False
	/// Handles Windows labels
	/// </summary>
	[Localize]
	public class SupportedProductsListViewModel : WindowViewModel<SupportedProductsList>
	{
		public ObservableCollection<SupportedProductViewModel> SupportedProductsList { get; set; }
		public LtString WindowTitle { get; set; }
		public LtString MenuTitle { get; set; }
		public string ProductName { get; set; }

		public SupportedProductsListViewModel()
		{
			SupportedProductsList = new ObservableCollection<SupportedProductViewModel>();

			// The window title is a formatted localized string, and the menu title is a
			// localization key converted to LtString.
			WindowTitle = LtString.Format("SupportedProductsPI_LT", "Alvovio Help");
			MenuTitle = "PreInstallScanSelector_LT";

			foreach (var product in AppUi.Current.ProductList)
			{
				SupportedProductsList.Add(new SupportedProductViewModel(product));
			}
		}

		public void NotInstalledProductChecked(SupportedProductViewModel product)
		{
		}
	}

	/// <summary>
	/// Represents an aggregated PreInstallProduct list and its various states
	/// </summary>
	public class SupportedProductViewModel : WindowViewModel<SupportedProductsList>
	{
		//set/get's so we can use bindings
		public Product SupportedProduct { get; private set; }

		/// <summary>
		/// Key that matches this row to an entry in AppUi.Current.ProductList.
		/// </summary>
		private string ShortName { get { return SupportedProduct.ShortName; } }

		public LtString DisplayName
		{
			get { return SupportedProduct.DisplayName; }
			// A null value clears the product's display name to an empty string instead of
			// failing.
			set { SupportedProduct.DisplayName = value == null ? "" : value.Text; }
		}

		public bool IsChecked
		{
			get { return SupportedProduct.IsChecked; }
			set
			{
				// Writes the product only when the value really changes, so repeated binding
				// updates with the same value leave it untouched.
				if (SupportedProduct.IsChecked != value)
				{
					SupportedProduct.IsChecked = value;
				}
			}
		}
	 
		public SupportedProductViewModel(Product product)
		{
			SupportedProduct = product;
		}

		private void ChangeProductIsChecked()
		{
			bool notFound = true;
			// Linear search by short name that stops at the first match, so only one product gets
			// the row's checked state even if short names repeat.
			for (int i = 0; (i < AppUi.Current.ProductList.Count) && notFound; i++)
			{
				if (ShortName == AppUi.Current.ProductList[i].ShortName)
				{
					AppUi.Current.ProductList[i].IsChecked = IsChecked;
					notFound = false;
				}
			}
		}
	}
}
