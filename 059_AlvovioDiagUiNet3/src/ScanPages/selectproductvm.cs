/*
 * Drives the product-selection page. FillProducts builds the tree from the displayed plugins: it
 * splits them into installed and other groups, merges plugins that share a family name into family
 * nodes, and sorts everything. It also registers every item in ScanDialog.ScanProducts and
 * pre-checks products named on the command line or chosen by scan-mode defaults. The constructor
 * fills the tree and decides whether the page starts hidden, and a display-mode change fills it
 * again. Check-state changes on the two groups re-raise IsNextEnabled, and on unload or a silent
 * run the dialog's data type is worked out from the selection.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework;
using System.ComponentModel;
using Alvovio.Help;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Help.UI;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;
using System.IO;
using System.Net;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    [Localize]
    public class SelectProductVM : ScanStepPageVM<SelectProduct>
    {
        /// <summary>
        /// Base location that DownloadDynamicCollectionScript appends the script file name to.
        /// </summary>
        const String DownloadLocation = "https://downloads.example/premium_services/files/";

        /// <summary>
        /// Set by AutocheckProducts when the command line names products, and cleared again if
        /// nothing ends up checked; RunSilent and SetInitialVisibility read it.
        /// </summary>
        private bool ProductsAreSelectedOnCmdLine;

        /// <summary>
        /// Starts true; SetInitialVisibility may hide the page, and only Show makes it visible
        /// again.
        /// </summary>
        private bool _IsVisible = true;
        private List<ProductFamily> _AddedFamilies = new List<ProductFamily>();
        private List<ProductItem> _AddedProducts = new List<ProductItem>();
        private List<ProductGroup> _ProductGroups = new List<ProductGroup>();
        /// <summary>
        /// The two fixed top-level groups. FillProducts empties and refills them, and ProductGroups
        /// lists only the ones that are not empty.
        /// </summary>
        private ProductGroup _InstalledProducts = new ProductGroup() { Name = "InstalledProducts_LT" };
        private ProductGroup _OtherProducts = new ProductGroup() { Name = "OtherProducts_LT" };

        public SelectProductVM(ScanStep step)
        {
            Step = step;

            // FillProducts must run first, because SetInitialVisibility reads the check state and
            // the command-line flag that it sets.
            FillProducts();
            SetInitialVisibility();
            // track changes in the category setting
            if (UiProperties.Current != null)
            {
                UiProperties.Current.PropertyChanged += Current_PropertyChanged;
            }
        }

        void Current_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UiProductDisplayMode")
            {
                // refresh the display
                FillProducts();
                View.SelectFirstItem();
            }
        }


        public override void RunSilent()
        {
            if (!ProductsAreSelectedOnCmdLine)
            {
                // With no products named on the command line, a silent run checks the installed
                // group. It also checks the other group when the state still reads as nothing
                // checked, or when one of the listed command-line options is given.
                _InstalledProducts.IsChecked = true;
                if (!ProductsAreChecked)
                {
                    _OtherProducts.IsChecked = true;
                }
                else if (App.Current.CmdLine.IsAnyCmdLineOption(CmdLineOption.ConsumerCritical, CmdLineOption.MotWorkSafe, CmdLineOption.ServerHealthCheck, CmdLineOption.VirusDefinitions))
                {
                    _OtherProducts.IsChecked = true;
                }
            }

            // In every case the data collection type is then taken from the final selection.
            ScanDialog.DetectDataTypeFromSelectedProducts();
        }

        protected override void OnCreated()
        {
            View.SelectFirstItem();
            base.OnCreated();

            // track changes in the selected products
            _InstalledProducts.PropertyChanged += _Products_PropertyChanged;
            _OtherProducts.PropertyChanged += _Products_PropertyChanged;

            // The collection script is fetched when the page is created, and only in the display
            // mode for that one brand.
            if (UiProperties.Current.UiProductDisplayMode == ProductBrand.Selsarex)
            {
                DownloadDynamicCollectionScript();
            }

        }

        protected override void OnUnloaded()
        {
            ScanDialog.DetectDataTypeFromSelectedProducts();
            base.OnUnloaded();
        }

        void _Products_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only check-state changes matter, because IsNextEnabled depends only on
            // ProductsAreChecked.
            if (e.PropertyName == "IsChecked")
            {
                OnPropertyChanged("IsNextEnabled");
            }
        }

        public override bool IsNextEnabled
        {
            get
            {
                return ProductsAreChecked;
            }
        }

        public override bool IsVisible { get { return _IsVisible; } }

        public override void Show()
        {
            _IsVisible = true;
            OnPropertyChanged("IsVisible");
        }

        private void SetInitialVisibility()
        {
            // runQuick uses the same test as the auto-advance in SelectDataVM.OnLoaded: the mode
            // was detected automatically and the quick-dialog option is given.
            bool runQuick = (ScanDialog.IsModeAutoDetected &&
                            BrileRoProperties.Current != null &&
                            BrileRoProperties.Current.CmdLine.IsCmdLineOption(CmdLineOption.QuickDialog)) ? true : false;
            // The page hides only when something is checked and either quick mode applies, or
            // products came from the command line and the next page is not the scan. Example:
            // products named in CommonIssues mode with no extra files mean the next page is the
            // scan, so the page stays shown.
            bool hideSelectProd = (ProductsAreChecked && (runQuick || (ProductsAreSelectedOnCmdLine && !NextPageIsScanning()))) ? true : false;

            // Automatic run mode always keeps the page visible; in other modes a page that is
            // already hidden stays hidden.
            if (BrileRoUi3.Current.Startup.RunMode == RunMode.Automatic)
            {
                _IsVisible = true;
            }
            else
            {
                _IsVisible = _IsVisible && !hideSelectProd;
            }
        }

        private bool ProductsAreChecked
        {
            get
            {
                // A null group state, meaning some children are checked, counts as checked, so a
                // partial selection still enables Next.
                return (_InstalledProducts.IsChecked ?? true) || (_OtherProducts.IsChecked ?? true);
            }
        }

        private bool NextPageIsScanning()
        {
            // True only in CommonIssues mode when no additional files are to be chosen.
            if (this.ScanDialog.ScanMode != ScanOverlayVM.Mode.CommonIssues)
                return false;
            if (this.ScanDialog.ChooseAdditionalFiles)
                return false;
            return true;
        }

        public String Label
        {
            get
            {
                // CommonIssues gets the scan wording, and every other mode gets the collection
                // wording.
                switch (ScanDialog.ScanMode)
                {
                    case ScanOverlayVM.Mode.CommonIssues: return "SelectProductsForScan_LT";
                    default: return "SelectProductsForCollect_LT";
                }
            }
        }

        [Localize]
        public List<ProductFamily> AddedFamilies { get { return _AddedFamilies; } }

        [Localize]
        public List<ProductItem> AddedProducts { get { return _AddedProducts; } }

        public List<ProductGroup> ProductGroups
        {
            get
            {
                return _ProductGroups;
            }
        }

        private void FillProducts()
        {
            // Everything is cleared first, including the dialog's ScanProducts, so a refill after
            // a display-mode change drops earlier check marks.
            _InstalledProducts.Clear();
            _OtherProducts.Clear();
            _AddedProducts.Clear();
            _AddedFamilies.Clear();
            ScanDialog.ScanProducts.Clear();

            // Keys are family names, and each key holds a list of items, which AddProductFamilies
            // reads through Count and indexing.
            DictionaryList<string, ProductItem> installedFamilies = new DictionaryList<string, ProductItem>();
            DictionaryList<string, ProductItem> otherFamilies = new DictionaryList<string, ProductItem>();

            // If the settings or the plugin registry is missing, no products are added and both
            // groups stay empty.
            if (UiProperties.Current != null && PelnoFenucts.Current != null && PelnoFenucts.Current.Plugins != null)
            {
                foreach (var plugin in PelnoFenucts.Current.Plugins.Values)
                {
                    //Do not add product in the scan browser, when the scan scope is set to our competitors.
                    if (plugin.IsDisplayed == false || UiProperties.Current.IsUiProductDisplayed(plugin.Brand) == false)
                        continue;

                    ProductItem product = new ProductItem(plugin);
                    // Every displayed plugin goes into ScanProducts, whether or not it ends up in
                    // a family.
                    ScanDialog.ScanProducts.Add(product);
                    if (plugin.IsInstalled)
                    {
                        installedFamilies.Add(plugin.FamilyName, product);
                    }
                    else
                    {
                        otherFamilies.Add(plugin.FamilyName, product);
                    }
                }
            }

            AddProductFamilies(_InstalledProducts, installedFamilies, true);
            AddProductFamilies(_OtherProducts, otherFamilies, false);

            UpdateIsoText();

            foreach (var family in AddedFamilies)
            {
                family.Sort();
            }
            _InstalledProducts.Sort();
            _OtherProducts.Sort();

            // ProductGroups is rebuilt after auto-checking, and empty groups are left out of the
            // tree.
            ProductGroups.Clear();

            AutocheckProducts();

            if (_InstalledProducts.Count > 0)
            {
                ProductGroups.Add(_InstalledProducts);
            }
            if (_OtherProducts.Count > 0)
            {
                ProductGroups.Add(_OtherProducts);
            }

            OnPropertyChanged("ProductGroups");
            View.SelectFirstItem();
        }

        private void AddProductFamilies(ProductGroup group, DictionaryList<String, ProductItem> families, bool expanded)
        {
            foreach (var kvp in families)
            {
                // A family name shared by two or more products becomes a family node whose members
                // use short names; a name with one product puts that product directly in the
                // group. Example: three plugins in family A and one in family B give one family of
                // three and one single item.
                if (kvp.Value.Count > 1)
                {
                    ProductFamily family = new ProductFamily()
                    {
                        Name = kvp.Key
                    };
                    foreach (ProductItem item in kvp.Value)
                    {
                        item.UseShortName = true;
                        // The expansion flag is set on the family inside the loop, with the same
                        // value on every pass.
                        family.IsInitiallyExpanded = expanded;
                        family.Add(item);
                        AddedProducts.Add(item);
                    }
                    group.Add(family);
                    AddedFamilies.Add(family);
                }
                else if (kvp.Value.Count == 1)
                {
                    group.Add(kvp.Value[0]);
                    AddedProducts.Add(kvp.Value[0]);
                }
            }
        }

        private void AutocheckProducts()
        {
            // Products are matched against this command-line list by each item's ShortName.
            CmdLineProducts CmdLineP = new CmdLineProducts();

            if (CmdLineP.Count > 0)
            {
                ProductsAreSelectedOnCmdLine = true;

                CheckMatchingProducts(_InstalledProducts, CmdLineP);
                CheckMatchingProducts(_OtherProducts, CmdLineP);
            }

            // This fallback also runs when products were named but none matched, and in that case
            // it clears the command-line flag.
            if (!ProductsAreChecked)
            {
                ProductsAreSelectedOnCmdLine = false;

                switch (this.ScanDialog.ScanMode)
                {
                    // Custom-files and threat scans leave nothing checked.
                    case ScanOverlayVM.Mode.CustomFilesOnly:
                    case ScanOverlayVM.Mode.ThreatScan:
                        break;
                    case ScanOverlayVM.Mode.CommonIssues:
                        _InstalledProducts.IsChecked = true;
                        break;
                    case ScanOverlayVM.Mode.DataCollection:
                    case ScanOverlayVM.Mode.WizProd:
                        // In collection modes a single installed product is pre-checked. The
                        // bitwise test then checks both groups whenever the display mode includes
                        // that brand.
                        if (_InstalledProducts.ProductCount == 1)
                        {
                            _InstalledProducts.IsChecked = true;
                        }
                        // no product info for Selsarex, default them to checked 
                        if ((UiProperties.Current.UiProductDisplayMode & ProductBrand.Selsarex) == ProductBrand.Selsarex)
                        {
                            _InstalledProducts.IsChecked = true;
                            _OtherProducts.IsChecked = true;
                        }

                        break;
                }
            }

        }

        private bool CheckMatchingProducts(IEnumerable<IProductListEntry> list, CmdLineProducts cmdlineproducts)
        {
            bool found = false;
            foreach (var item in list)
            {
                // Families are searched through their items and expanded when any child matches;
                // single items match by ShortName. A family's own ShortName is empty, so a family
                // is never matched by name.
                ProductFamily family = item as ProductFamily;
                if (family != null)
                {
                    if (CheckMatchingProducts(family, cmdlineproducts))
                    {
                        family.IsInitiallyExpanded = true;
                        found = true;
                    }
                }
                else
                {
                    if (cmdlineproducts.Contains(item.ShortName))
                    {
                        item.IsChecked = true;
                        found = true;
                    }
                }
            }
            // Only the recursive call uses the result; the top-level calls ignore it.
            return found;
        }

        void DownloadDynamicCollectionScript()
        {
            string dyncollscript = "SelsarexDynamicCollectionScript.xaml";
            string filename = DownloadLocation + dyncollscript;
            // The script is saved in the process's current directory, and an existing file of that
            // name is overwritten.
            string localfilename = System.IO.Path.Combine(Environment.CurrentDirectory, dyncollscript);
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFile(filename, localfilename);
                }
            }
            catch (Exception ex)
            {

                // Any download error is written to the database log with the source path and
                // message, and the page continues without the script.
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    new SdCmdLog(new ObjectName(), SdCmdLogTbl.EntryType.Error, String.Format("Could not download dynamic collection script '{0}': {1}", filename, ex.Message)).Write(db);
                }
            }
        }

    }
}
