/*
 * Wraps one plugin's advanced scan options control as a wizard page shared by every product whose
 * plugin reports the same UI key. The page's visibility is recomputed from the products' check
 * state and the dialog's selected scan categories. Product and dialog property changes raise
 * IsVisible, and OnClosed removes both subscriptions. Through IScanPageUi, the plugin control can
 * toggle the Next button, advance the wizard, and add or remove scan filters.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Diag.Database.ProdScan;

using Literal = System.String;
using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    class AdditionalProductOptionsVM : AdditionalOptionsVM<System.Windows.Controls.UserControl> , IScanPageUi
    {
        List<ProductItem> _Products = new List<ProductItem>();
        IAdvancedScanOptionsUi _Ui;
        bool _IsNextEnabled = true;

        public AdditionalProductOptionsVM(ScanStep step, ProductItem p, IAdvancedScanOptionsUi ui)
            : base(ui.Control as System.Windows.Controls.UserControl)
        {
            Step = step;
            // The dialog's event keeps referencing this page until OnClosed detaches the handler.
            ScanDialog.PropertyChanged += ScanDialog_PropertyChanged;

            AddProduct(p);
            _Ui = ui;

            PageTitle = LtString.Format("DataCollectionOptionsFor_LT", new object[] { _Ui.TitleLTID });
        }

        /// <summary>
        /// This property is write-only for the plugin UI. It raises IsNextEnabled so bindings
        /// re-read the getter below.
        /// </summary>
        public bool EnableNextButton
        {
            set
            {
                _IsNextEnabled = value;
                OnPropertyChanged("IsNextEnabled");
            }
        }
        public override bool IsNextEnabled
        {
            get
            {
                return _IsNextEnabled;
            }
        }
        public void MoveNext() 
        {
            ScanDialog.MoveNext();
        }

        internal void AddProduct(ProductItem p)
        {
            p.PropertyChanged += product_PropertyChanged;
            _Products.Add(p);
        }  

        /// <summary>
        /// Holds the visibility last reported, so product changes raise IsVisible only when the
        /// result flips. It starts false, so the first change that makes the page visible raises
        /// it.
        /// </summary>
        bool last_is_visible;

        void product_PropertyChanged(object sender, PropertyChangedEventArgs e) 
        {
            bool visible = IsVisible;
            if (visible != last_is_visible)
            {
                last_is_visible = visible;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Unlike the product handler, this always raises IsVisible and does not update
        /// last_is_visible.
        /// </summary>
        void ScanDialog_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScanMode":
                case "DataCollectionType":
                    _Ui.OnCategorySelectionChanged(ScanDialog.GetScanCategories());
                    OnPropertyChanged("IsVisible");
                    break;
            }
        }

        public override void Apply()
        {
            _Ui.Apply();
        }

        public override bool IsVisible
        {
            get
            {
                Set<CategoryType> categories = new Set<CategoryType>(ScanDialog.GetScanCategories());

                // Needs the plugin UI to be visible and at least one product checked exactly true
                // with advanced options for a selected category.
                return _Ui.IsVisible && _Products.TrueForAny(p => p.IsChecked == true && p.HasAdvancedScanOptions(categories));
            }
        }

        protected override void OnClosed()
        {
            _Products.ForEach(p => { p.PropertyChanged -= product_PropertyChanged; });
            ScanDialog.PropertyChanged -= ScanDialog_PropertyChanged;

            base.OnClosed();
        }

        /// <summary>
        /// Passing true removes the filter for this product and category; passing false adds one.
        /// </summary>
        public void SetScanEnableStatus(bool enable, string product, CategoryType category)
        {
            if (enable)
            {
                ScanDialog.RemoveScanFilter(product, category);
            }
            else
            {
                ScanDialog.FilterOutScan(product, category);
            }
        }
    }
}
