/*
 * Holds the values of one user-interface action as plain settable properties. UiAction stores a
 * mode, an activity and a category whose type is aliased from ProdScan. UiActionProducts2 adds two
 * data strings, a data version and a product list. No property checks or copies its input, so each
 * getter returns exactly what was last assigned, or the type's default.
 */
using System.Collections.Generic;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Diag.Reporting
{
    public class UiAction : IUiAction
    {
        private UiModeType _mode;
        private UiActivityType _activity;
        private CategoryType _category;

        public UiModeType Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public UiActivityType Activity
        {
            get { return _activity; }
            set { _activity = value; }
        }

        public CategoryType Category
        {
            get { return _category; }
            set { _category = value; }
        }
    }

    /// <summary>
    /// UiAction class that stores a string data and dataversion and list of products
    /// </summary>
    public class UiActionProducts2 : UiAction
    {
        private string _data;
        private string _data2;
        private string _dataVersion;
        /// <summary>
        /// Stays null until Products is assigned. The property returns the same list reference it
        /// was given, so changes made through either reference are seen by both.
        /// </summary>
        private List<ProductShortName> _products;

        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public string Data2
        {
            get { return _data2; }
            set { _data2 = value; }
        }

        public string DataVersion
        {
            get { return _dataVersion; }
            set { _dataVersion = value; }
        }

        public List<ProductShortName> Products
        {
            get { return _products; }
            set { _products = value; }
        }
    }
}
