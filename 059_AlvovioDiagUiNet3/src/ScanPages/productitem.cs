/*
 * Wraps one product plugin as a checkable, sortable tree entry. The constructor takes the plugin's
 * display name and, for plugins with debug logging, its current debug settings with defaults
 * enabled, which the item keeps for later use. UseShortName swaps the label between the plugin's
 * short and full display names. HasAdvancedScanOptions tests the plugin's categories against a
 * selected set.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Help;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    [Localize]
    public class ProductItem : CheckableItem, IProductListEntry, IComparable<ProductItem>
    {
        private IProductPlugin _Product;
        private bool _UseShortName;
        private bool _EnableDebug;

        public ProductItem(IProductPlugin product)
        {
            _Product = product;
            Name = _Product.DisplayName;

            // if the product has a new default debug log settings, save it to the product item instant so we'll be using it later to save to the registry
            // we should not be reaching the scan page without having the logging enabled so this should always be here.
            if (_Product.HasDebugLogging)
            {
                EnabledDebugSettings = _Product.CurrentDebugSettings;
                EnabledDebugSettings.EnableDefaultDebug();
            }
        }

        public int ProductCount
        {
            get
            {
                // Each item counts as one product, and family and group totals are built from
                // these ones.
                return 1;
            }
        }

        public IProductPlugin Plugin { get { return _Product; } }

        public int CompareTo(IProductListEntry that)
        {
            // The sort uses the current label, so switching UseShortName can change where an item
            // sorts.
            return String.Compare(this.Name.Text, that.Name.Text, StringComparison.CurrentCultureIgnoreCase);
        }  

        public int CompareTo(ProductItem that)
        {
            return CompareTo((IProductListEntry)that);
        }

        public LtString Name { get; set; }

        public string ShortName { get { return Plugin.ShortName; } }

        public bool UseShortName
        {
            get
            {
                return _UseShortName;
            }
            set
            {
                // Setting the same value again does nothing; the name is replaced only when its Id
                // differs from the chosen string.
                if (value != _UseShortName)
                {
                    _UseShortName = value;
                    String name = value ? _Product.ShortDisplayName : _Product.DisplayName;
                    if (Name.Id != name)
                    {
                        Name = name;
                    }
                }
            }
        }

        public DebugModel EnabledDebugSettings { get; set; }
        public DebugModel PreviousDebugSettings { get; set; }

        public bool EnableDebug
        {
            get
            {
                return _EnableDebug;
            }
            set
            {
                _EnableDebug = value;
                OnPropertyChanged("EnableDebug");
            }
        }

	    public bool HasAdvancedScanOptions(Set<CategoryType> selected_categories)
	    {
	        // Returns false when there is no plugin or it lists no categories; otherwise returns
	        // true at the first category that is in selected_categories.
	        var iplugin = Plugin;
	        if (iplugin != null)
	        {
	            var categories = iplugin.CategoriesWithAdvancedScanOptions;
	            if (categories != null)
	            {
	                foreach (CategoryType cat in categories)
	                {
	                    if (selected_categories.Contains(cat))
	                        return true;
	                }
	            }
	        }
	        return false;
	    }
    }
}
