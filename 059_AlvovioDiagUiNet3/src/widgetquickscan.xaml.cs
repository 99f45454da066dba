/*
 * Drives the quick-scan widget on the welcome screen. The control forwards clicks to its view
 * model and raises a height-change event only for height changes. WidgetQuickScanModel builds the
 * scan groups: product scans go into two groups and are also kept in _ProductScans, while tools go
 * into two further groups. The other methods look up scans by category, refresh which scans can be
 * enabled, test whether any item is checked and enabled, and report a scan start.
 * CreateQuickScanList must run first; until then, category lookups return null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// "Widget configured on and for right side of main welcome screen.
    /// See WidgetQuickScanViewModel for content.
    /// </summary>
    public partial class WidgetQuickScan : UserControl
    {
        /// <summary>
        /// Backing delegate for the custom WidgetHeightChanged accessors, so GroupBox_SizeChanged
        /// can check for subscribers before raising.
        /// </summary>
        private EventHandler eh;

        /// <summary>
        /// Every click handler goes through this property and assumes DataContext holds a
        /// WidgetQuickScanViewModel; otherwise it is null.
        /// </summary>
        private WidgetQuickScanViewModel ViewModel { get { return DataContext as WidgetQuickScanViewModel; } }

        /// <summary>
        /// "Constructor.
        /// </summary>
        public WidgetQuickScan()
        {
            this.InitializeComponent();
            new WidgetQuickScanViewModel(this);
        }

        private void Button_ClickScanSelected(object sender, RoutedEventArgs e)
        {
                ViewModel.ScanButtonClicked();
        }

        private void ScanItemClicked(object sender, RoutedEventArgs e)
        {
            ViewModel.ScanItemClicked();
        }

        private void DetailScan_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel.DetailScanButtonClicked();
        }

        private void ReportClick_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked TextBlock's Tag must hold a ScanStatusError; the cast throws if it holds
            // anything else.
            ViewModel.DisplayScanReport((ScanStatusError)((TextBlock)sender).Tag);
        }

        /// <summary>
        /// Calls the registered widget height changing function if appropriate.
        /// </summary>
        private void GroupBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width-only resizes and the case with no subscribers both raise nothing.
            if (eh != null)
            {
                if (e.HeightChanged)
                {
                    eh(sender, e);
                }
            }
        }

        public event EventHandler WidgetHeightChanged
        {
            add { eh += value; }
            remove { eh -= value; }
        }
    }

    /// <summary>
    /// Class for holding the data which is displayed in WidgetQuickScan (see WidgetQuickScanViewModel)
    /// </summary>
    [Localize]
    class WidgetQuickScanModel : NotifyPropertyChanged
    {
        private static ToolModel.BoolFn ei = null;

        [Localize]
        public ObservableCollection<UiScanGroup> ScanGroupsList { get; set; }

        [Localize]
        public ObservableCollection<ToolModel> ToolsList {get; private set;}

        /// <summary>
        /// Holds only the product scans, not the tools. GetProductQuickScan and
        /// SetScanIsEnabledFromProducts search this list.
        /// </summary>
        private List<UiProductScan> _ProductScans = new List<UiProductScan>();

        /// <summary>
        /// "Constructor.
        /// </summary>
        public WidgetQuickScanModel()
        {
                ScanGroupsList = new ObservableCollection<UiScanGroup>();
                ToolsList = new ObservableCollection<ToolModel>();
        }

        /// <summary>
        /// "Adds things to ScanGroupsList
        /// </summary>
        public void CreateQuickScanList()
        {
            //Quick scans
            UiScanGroup quickScansGroup = new UiScanGroup("ProductScans_LT", ScanGroupsList)
            {
                UncheckOnDeselect = false
            };

            // Each scan receives the group it belongs to and is also kept in _ProductScans for
            // category lookups.
            _ProductScans.Add(new UiProductScan(false, "HealthCheck_LT", "HealthCheckDescription_LT", Alvovio.Help.Database.ProdScan.CategoryType.HealthScan, quickScansGroup));

            _ProductScans.Add(new UiProductScan(false, "BestPracticesInstalled_LT", "BestPracticesInstalledDescription_LT", Alvovio.Help.Database.ProdScan.CategoryType.ChecksInstalledScan, quickScansGroup));

            _ProductScans.Add(new UiProductScan(false, "PreinstallCheck_LT", "PreinstallCheckDescription_LT", Alvovio.Help.Database.ProdScan.CategoryType.PreInstallationScan, quickScansGroup));

            //For support scans
            UiScanGroup forSupportScansGroup = new UiScanGroup("ForSupportScans_LT", ScanGroupsList)
            {
                UncheckOnDeselect = false
            };

            _ProductScans.Add(new UiProductScan(false, "LogsOnlyScan_LT", "LogsOnlyScanDescription_LT", Alvovio.Help.Database.ProdScan.CategoryType.LogsOnlyScanDlg, forSupportScansGroup)
            {
                IsItemExclusive = true
            });

            _ProductScans.Add(new UiProductScan(false, "StandardForSupportScan_LT", "StandardForSupportScanDescription_LT", Alvovio.Help.Database.ProdScan.CategoryType.StandardForSupportScan, forSupportScansGroup)
            {
                IsItemExclusive = true, //so when this in selected it deselects all other items in the group
                MastersGroup = quickScansGroup    //so when this is selected, it will deselect the group item it mirrors in MastersGroup
            });

            _ProductScans.Add(new UiProductScan(false, "ExtendedForSupportScan_LT", "ExtendedForSupportScanDescription_LT", Alvovio.Help.Database.ProdScan.CategoryType.ExtendedForSupportScan, forSupportScansGroup)
            {
                IsItemExclusive = true, //so when this in selected it deselects all other items in the group
                MastersGroup = quickScansGroup    //so when this is selected, it will deselect the group item it mirrors in MastersGroup
            });

            _ProductScans.Add(new UiProductScan(false, "CustomFileCollection_LT", "CustomFileCollectionDescription_LT", Alvovio.Help.Database.ProdScan.CategoryType.CustomFileCollectionScan, forSupportScansGroup)
            {
                IsItemExclusive = true, //so when this in selected it deselects all other items in the group
                IsChecked = false,
                IsGroupExclusive = true
            });

            // The tool objects below are not stored anywhere here and are not in _ProductScans, so
            // category lookups and the enabling logic do not see them.
            UiScanGroup toolsGroup = new UiScanGroup("ThreatAnalysisTools_LT", ScanGroupsList);
            //Tools
            new ToolModel("LoadPointAnalysis_LT", "LoadPointAnalysisDescription_LT", typeof(LPAUiViewModel), () => App.HasLpaRun != null && App.HasLpaRun(), toolsGroup);

            new SPEToolModel(toolsGroup);


            UiScanGroup miscTools = new UiScanGroup("MiscTools_LT", ScanGroupsList);
            new ProductTool("ValmebexCertTest_LT", "ValmebexCertTestDescription_LT", "ValmebexUi3.dll", "Alvovio.Diag.Products.TestCertUi3VM", miscTools);

            // SendUpdate is called at most once: at the first selected scan. If no scan is
            // selected, it is not called at all.
            foreach (UiProductScan prodScan in _ProductScans)
            {
                if (prodScan.IsSelected)
                {
                    BrileRoUi3.Current.ProductsViewUi.SendUpdate();
                    break;
                }
            }
        }

        /// <summary>
        /// Linear search returning the first scan with the category. Returns null if none matches
        /// or the list has not been built.
        /// </summary>
        public UiProductScan GetProductQuickScan(Alvovio.Help.Database.ProdScan.CategoryType category)
        {
            foreach (UiProductScan scan in _ProductScans)
            {
                if (scan.Category == category)
                {
                    return scan;
                }
            }

            return null;
        }

        public void SetScanIsEnabledFromProducts()
        {
            // This flag reflects CanEnable as it was before the loop refreshes it, since it is
            // read before the reassignment on each item.
            bool allAreNotEnabled = true;

            bool atLeast1Enabled = false;
            bool atLeast1Disabled = false;

            foreach (UiProductScan prodScan in _ProductScans)
            {
                if (prodScan.CanEnable)
                {
                    allAreNotEnabled = false;
                }

                prodScan.CanEnable = AppUi.Current.IsScanEnabled(prodScan.Category);
                if (!prodScan.CanEnable)
                {
                    atLeast1Disabled = true;
                }
                else
                {
                    atLeast1Enabled = true;
                }

            }

            // Deselection happens only if no scan could be enabled before the refresh and the
            // refresh now gives a mix. For example, if all 7 scans were false and now 2 are true
            // and 5 false, the 5 disabled ones are deselected. If the refresh leaves all of them
            // enabled or all disabled, nothing changes.
            if (allAreNotEnabled == true)
            {
                if (atLeast1Disabled == true)
                {
                    if (atLeast1Enabled == true)
                    {
                        foreach (UiProductScan prodScan in _ProductScans)
                        {
                            if (!prodScan.CanEnable)
                            {
                                prodScan.IsSelected = false;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Scans every group, tool groups included, and returns true at the first item that is both
        /// checked and enabled.
        /// </summary>
        public bool AreAnyScansEnabledAndChecked()
        {
            foreach (UiScanGroup scanGroup in ScanGroupsList)
            {
                foreach (UiScanItem scanItem in scanGroup)
                {
                    if (scanItem.IsCheckedAndEnabled)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Dereferences GetProductQuickScan results directly, so it needs CreateQuickScanList to
        /// have run. A null result would throw a NullReferenceException, which the DbException
        /// handler does not catch.
        /// </summary>
        public void SetScanItems1(ObservableCollection<Product> productList)
        {
            int numInstalledProds = 0;
            int numDisabledSoUncertain = 0;

            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    Sql.TransactionBegin(db);

                    foreach (Product prod in productList)
                    {
                        if (prod.Status == Alvovio.Help.Database.ProductStatus.Installed && prod.IsChecked)
                        {
                            GetProductQuickScan(Alvovio.Help.Database.ProdScan.CategoryType.HealthScan);
                            if (GetProductQuickScan(Alvovio.Help.Database.ProdScan.CategoryType.ChecksInstalledScan).IsCheckedAndEnabled)
                            {
                            }
                        }
                        else if (prod.Status == Alvovio.Help.Database.ProductStatus.NotInstalled && prod.IsChecked)
                        {
                            GetProductQuickScan(Alvovio.Help.Database.ProdScan.CategoryType.PreInstallationScan);
                            if (GetProductQuickScan(Alvovio.Help.Database.ProdScan.CategoryType.PreInstallationScan).IsCheckedAndEnabled)
                            {
                            }
                        }

                        if (GetProductQuickScan(Alvovio.Help.Database.ProdScan.CategoryType.StandardForSupportScan).IsCheckedAndEnabled)
                        {
                            if (prod.IsChecked)
                            {
                            }
                        }

                    }//end foreach

                    // Reached only if nothing in the loop throws. After a DbException the
                    // transaction is not ended here.
                    Sql.TransactionEnd(db);
                }
                catch (DbException)
                {
                }
            }

            // The ping is sent after the Db is disposed, whether or not the transaction completed.
            ScanUserClickStart sus = new ScanUserClickStart();
            sus.Ping("Quick_Scan_Button", numInstalledProds, numDisabledSoUncertain);
        }
    }
}
