/*
 * Product-selection page: the code-behind forwards checkbox and select-all clicks to its view
 * model, and forwards Cancel and Next to the hosting ScanOptions2. On construction the view model
 * loads the displayed products from the database and hides those whose plugin brand the UI does
 * not show. It pre-checks any products named on the command line and splits the rest into
 * installed and other lists, each sorted by name. Every selection change refreshes the select-all
 * captions, raises IsAnyProductChecked and, once the host is attached, re-reads the host's
 * preferred button label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Database;
using Alvovio.Help.Reporting;

namespace Alvovio.Diag.Ui.Net3 {

    public partial class SelectProductPage : UserControl {

        internal ScanOptions2 Host { get; set; }

        /// <summary>
        /// The view model is built here, while Host is still null, so host-dependent work waits for
        /// the Loaded event.
        /// </summary>
        public SelectProductPage() {
            InitializeComponent();
            DataContext = new SelectProductPageViewModel(this);
        }

        internal SelectProductPageViewModel ViewModel {
            get { return DataContext as SelectProductPageViewModel; }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            ViewModel.OnProductSelectionChanged();
        }

        private void InstalledProductsSelectAll_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ViewModel.ToggleInstalledProductsSelectAll();
        }

        private void OtherProductsSelectAll_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            ViewModel.ToggleOtherProductsSelectAll();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            if (Host != null) {
                Host.OnCancel();
            }
        }

        /// <summary>
        /// Advancing is ignored until both the host and its view model exist.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (Host != null && Host.ViewModel != null) {
                Host.ViewModel.NextPage();
            }
        }
    }

	[Localize]
	public class SelectProductPageViewModel : UserControlViewModel<SelectProductPage>, IScanOptionsPage {
		private List<Product> Products = new List<Product>();
		/// <summary>
		/// The initial value true makes the uncheck step for other products in Init not run during
		/// construction.
		/// </summary>
		private bool _ShowAllProducts = true;

        public void AfterShow() { }

		public bool ShowAllProducts {
            get { return _ShowAllProducts; }
			set {
                _ShowAllProducts = value;
                // Both dependent properties are raised because OtherProductsVisible depends on
                // this flag.
                OnPropertyChanged("OtherProducts");
                OnPropertyChanged("OtherProductsVisible");
			}
		}

		public LtString TitleText { get; set; }
        public LtString ButtonLabel { get; set; }
        public LtString CancelText { get; set; }
		public LtString InstalledProductsText { get; set; }
		public LtString InstalledProductsSelectAllText { get; set; }
		public LtString OtherProductsText { get; set; }
		public LtString OtherProductsSelectAllText { get; set; }

		public bool NeedsShown {
			get { return true; }
		}

		public UserControl Page {
			get { return Control as UserControl; }
		}

		public void OnShow() { }

        public bool OnHide(bool canceling) {
            return true;
        }

		public void FinalizeForScan() { }

		private Visibility ToVisibility(bool b) {
			if (b) {
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		public Visibility InstalledProductsVisible {
			get {
				// Installed products are those whose status is Latest; an empty list collapses the
				// section.
				return ToVisibility(InstalledProducts.Count > 0);
			}
		}

		public Visibility OtherProductsVisible {
			get {
				return ToVisibility(ShowAllProducts&&OtherProducts.Count > 0);
			}
		}

		public bool IsAnyProductChecked {
			get {
				foreach (Product p in Products) {
					if (p.IsChecked) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Skipping is allowed as soon as any product is checked, for example one pre-checked from
		/// the command line.
		/// </summary>
		internal bool CanAutoSkip { get { return IsAnyProductChecked; } }

		public ObservableCollection<Product> InstalledProducts { get; set; }
		public ObservableCollection<Product> OtherProducts { get; set; }

		public SelectProductPageViewModel() {
			Init();
		}

		public SelectProductPageViewModel(SelectProductPage page)
			: base(page) {
			Init();
		}

		internal List<Product> GetSelectedProducts() {
			return Products.FindAll(p => p.IsChecked);
		}

		internal void OnProductSelectionChanged() {
			SetSelectAllText();
			OnPropertyChanged("IsAnyProductChecked");
			UpdateButtonLabel();
		}

        void UpdateButtonLabel() {
            // Every link is checked because the label comes from the host view model, which may
            // not exist yet.
            if (View != null && View.Host != null && View.Host.ViewModel != null) {
                ButtonLabel = View.Host.ViewModel.PreferredButtonLabel;
                UpdateIsoText();
            }
        }

		internal void ToggleInstalledProductsSelectAll() {
			ToggleSelectAll(InstalledProducts);
			OnProductSelectionChanged();
		}

		internal void ToggleOtherProductsSelectAll() {
			ToggleSelectAll(OtherProducts);
			OnProductSelectionChanged();
		}

		private void ToggleSelectAll(IEnumerable<Product> products) {
			// If any product in the group is checked, all are cleared; otherwise all are checked.
			// Example: three products with one checked gives all three cleared.
			bool selectAll = !AreAnyChecked(products);
			foreach (Product p in products) {
				p.IsChecked = selectAll;
			}
			OnProductSelectionChanged();
		}

		internal void SelectAllInstalledProducts() {
			foreach (Product p in InstalledProducts) {
				p.IsChecked = true;
			}
			OnProductSelectionChanged();
		}

		private static bool AreAnyChecked(IEnumerable<Product> products) {
			foreach (Product p in products) {
				if (p.IsChecked) {
					return true;
				}
			}
			return false;
		}

		private void SetSelectAllText() {
			// Each caption names the action the next toggle will perform, using the same
			// AreAnyChecked test.
			InstalledProductsSelectAllText = AreAnyChecked(InstalledProducts) ? "ClearSelection_LT" : "SelectAll_LT";
			OtherProductsSelectAllText = AreAnyChecked(OtherProducts) ? "ClearSelection_LT" : "SelectAll_LT";
			if (App.Current != null) {
				UpdateIsoText();
			}
			OnPropertyChanged("InstalledProductsSelectAllText");
			OnPropertyChanged("OtherProductsSelectAllText");
		}

		private void Init() {
            TitleText = "SelectOneOrMoreProducts_LT";
            CancelText = "Cancel_LT";
			InstalledProductsText = "InstalledProducts_LT";
			// This starting caption is replaced by SetSelectAllText at the end of Init.
			InstalledProductsSelectAllText = "ClearSelection_LT";
			OtherProductsText = "OtherProducts_LT";
			OtherProductsSelectAllText = "SelectAll_LT";
            Loaded += SelectProductPageViewModel_Loaded;

			List<string> shortNames = new List<string>();
			string productList;
			// The ProdName option is a comma-separated list of short names; for example "a,b"
			// gives two names.
			if (App.Current != null && App.Current.CmdLine.IsCmdLineOption(CmdLineOption.ProdName)) {
				productList = App.Current.CmdLine.GetCmdOption<string>(CmdLineOption.ProdName);
				if (!String.IsNullOrEmpty(productList)) {
					shortNames.AddRange(productList.Split(new char[] { ',' }));
				}
			}

			List<Product> installedProducts = new List<Product>();
			List<Product> otherProducts = new List<Product>();
			if (App.Current != null) {
				using (Db db = App.Current.Sdb.OpenDb()) {
					using ( DbLang dbLang = App.Current.OpenDbLang(TranslationContext.LocalizedText) ) {
						foreach (Tables.SdProd prod in Tables.SdProd.LookupDisplayedProducts(db)) {
							Product prodObj = new Product(prod);
                            IProductPlugin pluginCheck;
                            // Products with no registered plugin are kept; only those whose plugin
                            // brand the UI hides are skipped.
                            if (App.Current.ProductPlugins.TryGetValue(prodObj.ShortName,out pluginCheck)) {
                                if (!UiProperties.Current.IsUiProductDisplayed(pluginCheck.Brand)) {
                                    continue;
                                }
                            }
							prodObj.SetTranslation(dbLang, App.Current.Iso);
							// Matching ignores case under the current culture.
							if (shortNames.Exists(s => s.Equals(prod.ShortName, StringComparison.CurrentCultureIgnoreCase))) {
								prodObj.IsChecked = true;
							}
							Products.Add(prodObj);
							if (prodObj.Status == Database.ProductStatus.Latest) {
								installedProducts.Add(prodObj);
							} else {
								// Other products are unchecked only when the full list is hidden,
								// so hidden products cannot stay selected.
								if (!ShowAllProducts) {
									prodObj.IsChecked = false;
								}
								otherProducts.Add(prodObj);
							}
						}
					}
				}
			}

			// Both lists are sorted by display name, ignoring case.
			installedProducts.Sort((a, b) => { return String.Compare(a.DisplayName, b.DisplayName, true); });
			otherProducts.Sort((a, b) => { return String.Compare(a.DisplayName, b.DisplayName, true); });
			InstalledProducts = new ObservableCollection<Product>(installedProducts);
			OtherProducts = new ObservableCollection<Product>(otherProducts);

			SetSelectAllText();
			if (App.Current != null) {
				UpdateIsoText();
			}
        }

        private void SelectProductPageViewModel_Loaded(object sender, Object eventArgs) {
            // Host is attached after construction, so the button label is first fetched here.
            UpdateButtonLabel();
        }
	}
}
