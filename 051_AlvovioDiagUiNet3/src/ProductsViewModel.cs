/*
 * Holds the products a filter makes displayable and splits them into an installed list and an
 * "other" list for the panel. Init subscribes to AppUi's FilterProductList event, and each event
 * rebuilds all three lists. Product instances are reused from AppUi.Current.ProductList when their
 * ShortName matches. The select toggles and checkbox clicks end in SendUpdate, which refreshes the
 * computed binding properties and tells AppUi the selection changed. SelectedProductList returns
 * the checked products' names to the report tabs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help.Database;
using ProductStatus = Alvovio.Diag.Database.ProductStatus;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    public class ProductsViewModel : UserControlViewModel<Products>
    {
        /// <summary>
        /// Chooses which field SelectedProductList returns for each checked product.
        /// </summary>
        public enum ProductListFieldName
        {
            ShortName,
            ProductName
        }
        /// <summary>
        /// Copied from the most recent FilterProductList event and not read anywhere else in this
        /// class.
        /// </summary>
        public FilterProductEventArgs.ModeType Mode { get; set; }

        [Localize]
        public ObservableCollection<Product> DisplayableList { get; private set; }

        public LtString ProductsStr { get; private set; }
        public LtString ProductOpenExpanderStr { get; private set; }
        public LtString ProductCloseExpanderStr { get; private set; }

        public LtString SelectAllStr { get; private set; }
        public LtString SelectNoneStr { get; private set; }
        public LtString SelectProductHeaderStr { get; private set; }
        public LtString InstalledProductsHeaderStr { get; private set; }
        public LtString NoneStr { get; private set; }
        public LtString OtherProductsHeaderStr { get; private set; }
        public LtString SeeOtherProductsStr { get; private set; }
        
        /// <summary>
        /// Shows select-all while any installed product is unchecked, otherwise clear-selection. An
        /// empty list gives clear-selection because Exists finds nothing.
        /// </summary>
        public LtString InstalledProductsSelectAllStr
        {
            get
            {
                if (InstalledList.Exists(p => p.IsChecked == false))
                {
                    return SelectAllStr;
                }
                else
                {
                    return SelectNoneStr;
                }

            }
        }
        /// <summary>
        /// Same rule as the installed label, applied to the other products currently shown.
        /// </summary>
        public LtString OtherProductsSelectAllStr
        {
            get
            {
                if (OtherDisplayedProductsList.Exists(p => p.IsChecked == false))
                {
                    return SelectAllStr;
                }
                else
                {
                    return SelectNoneStr;
                }

            }
        }


       public bool IsInstalledProductsEmpty
        {
            get
            {
                return InstalledList.Count == 0;
            }
        }
        public bool IsInstalledProductsNonEmpty
        {
            get
            {
                return InstalledList.Count != 0;
            }
        }
        public bool IsOtherProductsNonEmpty
        {
            get
            {
                return OtherDisplayedProductsList.Count != 0;
            }
        }
         

        /// <summary>
        /// True when some displayable products are in neither visible list. For example, 5
        /// displayable, 2 installed and 1 other shown gives 3 &lt; 5.
        /// </summary>
        public bool IsNotAllProductsDisplayed
        {
            get
            {
                return InstalledList.Count + OtherDisplayedProductsList.Count < DisplayableList.Count;
            }
        }

        [Localize]
        public ObservableCollection<Product> InstalledList { get; private set; }

        [Localize]
        public ObservableCollection<Product> OtherDisplayedProductsList { get; private set; }

        internal ProductsViewModel()
        {
            Init();
        }
        /// <summary>
        /// Binds to the Products control, which Open, Close, Hide and Display cast in order to
        /// reach ProductExpander.
        /// </summary>
        internal ProductsViewModel(Products products)
            : base(products)
        {
            Init();
        }
        /// <summary>
        /// InstalledList is created here, and Fill creates the other two lists. Both must exist
        /// before any property getter or filter event runs. AppUi.Current must be non-null, because
        /// the subscription below dereferences it.
        /// </summary>
        void Init()
        {
            InstalledList = new ObservableCollection<Product>();
            // These string keys are assigned to LtString properties through its conversion from
            // string.
            ProductsStr = "Products_LT";
            ProductCloseExpanderStr = "CloseProducts_LT";
            ProductOpenExpanderStr = "OpenProducts_LT";
            SelectProductHeaderStr = "SupportedProducts_LT";
            InstalledProductsHeaderStr = "InstalledProducts_LT";
            SelectAllStr = "SelectAll_LT";
            SelectNoneStr = "ClearSelection_LT";
            NoneStr = "None_LT";
            OtherProductsHeaderStr = "OtherProducts_LT";
            SeeOtherProductsStr = "SeeOtherProducts_LT";
            // The subscription comes before Fill and Open, so a filter raised later rebuilds the
            // lists made here.
            AppUi.Current.FilterProductList += new EventHandler<FilterProductEventArgs>(Current_FilterProductList);
            Fill();
            Open();
        }

        /// <summary>
        /// Clears and rebuilds every list. Each filtered product is swapped for the instance in
        /// AppUi.Current.ProductList with the same ShortName, so that object's IsChecked is shared.
        /// If there is no match, a new Product is built from the database row looked up by
        /// ShortName.
        /// </summary>
        void Current_FilterProductList(object sender, FilterProductEventArgs e)
        {
            DisplayableList.Clear();
            InstalledList.Clear();
            OtherDisplayedProductsList.Clear();
            Mode = e.Mode;
            foreach (Product product in e.FilterList)
            {
                Product mainProduct = AppUi.Current.ProductList.Find(p => p.ShortName.Equals(product.ShortName));
                if (mainProduct != null)
                {
                    DisplayableList.Add(mainProduct);
                }
                else
                {
                    // A database handle is opened for each product that has no match and is
                    // disposed right after its lookup.
                    using (Db db = App.Current.Sdb.OpenDb())
                    {

                        DisplayableList.Add(new Product(Tables.SdProd.Lookup(db, product.ShortName )));
                    }
                }
            }
            // Only Installed status goes to InstalledList. Every other status lands in
            // OtherDisplayedProductsList, so after a filter the two lists together cover
            // DisplayableList.
            foreach (Product item in DisplayableList)
            {
                if (item.Status == ProductStatus.Installed)
                {
                    InstalledList.Add(item);
                }
                else
                {
                    OtherDisplayedProductsList.Add(item);
                }
            }
            // Notifications are raised only after all three lists are rebuilt, so bindings see a
            // consistent state.
            UpdateIsoText();
            OnPropertyChanged("DisplayableList");
            SendUpdate();
        }

        /// <summary>
        /// Translates only the two visible lists, using one shared language database handle and the
        /// current App.Current.Iso.
        /// </summary>
        public void SetTranslation()
        {
            using (DbLang dbLang = App.Current.Sdb.OpenDbLang())
            {
                SetTranslation(dbLang, InstalledList);
                SetTranslation(dbLang, OtherDisplayedProductsList);
            }
        }

        void SetTranslation(DbLang dbLang, ObservableCollection<Product> list)
        {
            foreach (Product product in list)
            {
                product.SetTranslation(dbLang, App.Current.Iso);
            }
        }

        /// <summary>
        /// Open and Close both make the expander visible first and then set its expanded state.
        /// Hide collapses it entirely.
        /// </summary>
        public void Open()
        {
            Display();
            (Control as Products).ProductExpander.IsExpanded = true;
        }
        public void Close()
        {
            Display();
            (Control as Products).ProductExpander.IsExpanded = false;
        }
        public void Hide()
        {
            (Control as Products).ProductExpander.Visibility = System.Windows.Visibility.Collapsed;
        }
        public void Display()
        {
            (Control as Products).ProductExpander.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Creates the other two lists lazily so that getters such as IsNotAllProductsDisplayed
        /// never see null. It returns early when there is no app, no Sdb, or the app is closing.
        /// When a temp file name is set, InstalledList is replaced with an empty collection before
        /// translation and notification.
        /// </summary>
        public void Fill()
        {

            if (OtherDisplayedProductsList == null)
                OtherDisplayedProductsList = new ObservableCollection<Product>();

            if (DisplayableList == null)
                DisplayableList = new ObservableCollection<Product>();

            if (App.Current == null || App.Current.Sdb == null || App.Current.IsClosing)
                return;

            if (String.IsNullOrEmpty(App.Current.Sdb.FileNameInTemp) == false )
            {
                InstalledList = new ObservableCollection<Product>();
                SetTranslation();
                SendUpdate();
            }
        }
        /// <summary>
        /// Toggles the group as a whole. Any unchecked item makes all items checked, otherwise all
        /// become unchecked. For example, [on, off] becomes [on, on], and [on, on] becomes [off,
        /// off].
        /// </summary>
        internal void ToggleSelectInstalledProductsClicked()
        {
            bool check = InstalledList.Exists(item => item.IsChecked == false);
            InstalledList.ForEach(item => item.IsChecked = check);

            SendUpdate();
        }

        internal void ToggleSelectOtherProductsClicked()
        {
            bool check = OtherDisplayedProductsList.Exists(item => item.IsChecked == false);
            OtherDisplayedProductsList.ForEach(item => item.IsChecked = check);
            SendUpdate();
        }
        /// <summary>
        /// Adds every Other-status displayable product that is not already shown. Matching on RowId
        /// means repeated clicks add no duplicates. The added products are then translated and the
        /// flags refreshed.
        /// </summary>
        internal void SeeOtherProductsClicked()
        {
            foreach (Product product in DisplayableList)
            {
                if (product.Status == ProductStatus.Other && !OtherDisplayedProductsList.Exists(p => p.RowId == product.RowId))
                { 
                    OtherDisplayedProductsList.Add(product);
                }
            }
            SetTranslation();
            SendUpdate();
        }

        /// <summary>
        /// Walks DisplayableList rather than the visible lists, so a checked product is counted
        /// even if it is not currently shown. The order follows DisplayableList.
        /// </summary>
        public List<String> SelectedProductList(ProductListFieldName fieldName)
        {
            List<String> selectedProducts = new List<String>();
            String product = "";
          
            foreach (Product item in DisplayableList)
            {
                if (item.IsChecked)
                {
                    switch (fieldName)
                    {
                        case ProductListFieldName.ShortName:
                            product = item.ShortName;
                            break;
                        case ProductListFieldName.ProductName:
                            product = item.DisplayName;
                            break;
                        default:
                            break;
                    }

                    selectedProducts.Add(product);
                }
            }
            return selectedProducts;
        }

        /// <summary>
        /// Raises change notifications for the computed properties, which bindings cannot track on
        /// their own. It then calls AppUi.Current.OnProductSelectionChanged, so every checkbox
        /// click and toggle reaches the rest of the application.
        /// </summary>
        public void SendUpdate()
        {
            OnPropertyChanged("IsInstalledProductsEmpty");
            OnPropertyChanged("IsInstalledProductsNonEmpty");
            OnPropertyChanged("InstalledProductsSelectAllStr");
            OnPropertyChanged("OtherProductsSelectAllStr");
            OnPropertyChanged("IsOtherProductsNonEmpty");
            OnPropertyChanged("IsNotAllProductsDisplayed");
            OnPropertyChanged("InstalledList");
            OnPropertyChanged("ProductList");
            AppUi.Current.OnProductSelectionChanged();
        }
    }
}
