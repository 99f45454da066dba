/*
 * Lists products with the kinds of scans run for each one. On creation, the view model wraps every
 * product in AppUi.Current.ProductList in a ProductScanStatus. Each status reads the product's
 * installed version and queries the scan table for distinct categories with status HasRun. It sets
 * flags for groups of categories and collects the names of any others. ProductList shows only
 * installed or scanned products unless ShowAllProducts is on, and it is re-sorted by display name
 * when the language changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help.Database;
using Alvovio.Diag.Ui;
using System.Windows.Controls;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Interaction logic for WidgetProduct.xaml
    /// </summary>
    public partial class WidgetProduct : UserControl
    {
        public WidgetProduct()
        {
            InitializeComponent();

            DataContext = new WidgetProductViewModel(this);
        }
    }

    [Localize]
    class WidgetProductViewModel : UserControlViewModel<WidgetProduct>
    {
        /// <summary>
        /// Replaced as a whole on each filter change, and only sorted in place when the language
        /// changes.
        /// </summary>
        [Localize]
        public ObservableCollection<ProductScanStatus> ProductList { get; private set; }
        /// <summary>
        /// Holds every product's status; it is built in Created and serves as the source for each
        /// filter.
        /// </summary>
        public List<ProductScanStatus> AllProducts { get; private set; }
        public LtString HeaderStr { get; set; }
        public LtString ShowAllProductsStr { get; set; }
        public LtString ProductStr { get; set; }
        public LtString InstalledVersionStr { get; set; }
        public LtString PreinstallStr { get; set; }
        public LtString HealthStr { get; set; }
        public LtString AllLogsStr { get; set; }
        public LtString StandardStr { get; set; }
        public LtString AllDataStr { get; set; }
        public LtString OtherScansStr { get; set; }

        /// <summary>
        /// Starts false, which matches the filtered list built in Created.
        /// </summary>
        bool _ShowAllProducts;

        internal WidgetProductViewModel(WidgetProduct widgetProduct)
            :base(widgetProduct)
        {
            HeaderStr = "ProductInformation_LT";
            ShowAllProductsStr = "ShowAllProducts_LT";
            ProductStr = "Product_LT";
            InstalledVersionStr = "InstalledVersion_LT";
            PreinstallStr = "Preinstall_LT";
            HealthStr = "Health_LT";
            AllLogsStr = "AllLogs_LT";
            StandardStr = "StandardData_LT";
            AllDataStr = "AllData_LT";
            OtherScansStr = "OtherScans_LT";

            Created += new Ui.ViewModel.ViewModelEventHandler(WidgetProductViewModel_Created);
        }

        public bool ShowAllProducts
        {
            get
            {
                return _ShowAllProducts;
            }
            set
            {
                // Setting the same value does nothing. A change rebuilds ProductList from
                // AllProducts, so Created must already have run.
                if (value != _ShowAllProducts)
                {
                    _ShowAllProducts = value;

                    if (value)
                    {
                        ProductList = new ObservableCollection<ProductScanStatus>(AllProducts);
                    }
                    else
                    {
                        // Uses the same filter as Created: installed products, plus any product
                        // with at least one scan of status HasRun.
                        ProductList = new ObservableCollection<ProductScanStatus>(AllProducts.FindAll(p => p.IsInstalledOrScanned));
                    }

                    // Called after each rebuild, just as Created does.
                    UpdateIsoText();
                }
            }
        }

        protected override void OnIsoChanged()
        {
            if (ProductList != null)
            {
                // Compares the translated DisplayName text with String.CompareTo, which is
                // culture-sensitive.
                ProductList.Sort((a, b) => a.DisplayName.Text.CompareTo(b.DisplayName.Text));
                OnPropertyChanged("ProductList");
            }
        }

        void WidgetProductViewModel_Created(object sender, object eventArgs)
        {
            using (var dblang = App.Current.Sdb.OpenDbLang())
            {
                AllProducts = new List<ProductScanStatus>();
                // Each ProductScanStatus constructor opens its own database and runs one query, so
                // there is one query per product.
                foreach (Product product in AppUi.Current.ProductList)
                {
                    AllProducts.Add(new ProductScanStatus(product));
                }
            }

            ProductList = new ObservableCollection<ProductScanStatus>(AllProducts.FindAll(p => p.IsInstalledOrScanned));
            UpdateIsoText();
        }
    }

    /// <summary>
    /// A per-product summary; its flags have private setters and are assigned only during
    /// construction.
    /// </summary>
    [Localize]
    public class ProductScanStatus : NotifyPropertyChanged
    {
        Product _Product;
        public LtString DisplayName { get; private set; }
        [LocalizeFromCollected]
        public LtString InstalledVersion { get; private set; }
        public bool IsPreinstScanned { get; private set; }
        public bool IsHealthScanned { get; private set; }
        public bool IsLogsScanned { get; private set; }
        public bool IsStandardScanned { get; private set; }
        public bool IsLPAScanned { get; private set; }
        public bool IsAllDataScanned { get; private set; }
        /// <summary>
        /// True when the product is installed or when at least one scan row with status HasRun
        /// exists.
        /// </summary>
        public bool IsInstalledOrScanned { get; private set; }

        /// <summary>
        /// Label keys of scan categories that map to no flag, kept in the order the query returns
        /// the rows.
        /// </summary>
        List<LtString> _OtherScans = new List<LtString>();
        [LocalizeFromCollected]
        public List<LtString> OtherScansList
        {
            get
            {
                return _OtherScans;
            }
        }
        /// <summary>
        /// Ties change notification for OtherScans to OtherScansList.
        /// </summary>
        [DependsOn("OtherScansList")]
        public string OtherScans
        {
            get
            {
                // For example, two entries whose texts are "A" and "B" give "A, B", and an empty
                // list gives "".
                if (OtherScansList.Count == 0)
                {
                    return "";
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (LtString os in _OtherScans)
                    {
                        sb.AppendDelimited(os.Text, ", ");
                    }
                    return sb.ToString();
                }
            }
        }

        public ProductScanStatus(Product product)
        {
            _Product = product;
            DisplayName = _Product.DisplayNameLTID;

            // Any status other than Installed shows the "not installed" key, although scan rows
            // can still set IsInstalledOrScanned.
            if (_Product.Status == Alvovio.Diag.Database.ProductStatus.Installed)
            {
                IsInstalledOrScanned = true;
                InstalledVersion = _Product.Version;
            }
            else
            {
                InstalledVersion = "NotInstalled_LT";
            }

            using (var db = App.Current.Sdb.OpenDb())
            {
                SetScans(db);
            }
        }

        void SetScans(Db db)
        {
            // FB:626001 Optimization:
            // Replace the SdProdScanTbl.GetForProduct by implementing a targeted DB query
            // that avoids the expensive construction of objects from the rows.
            Sql<SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
            sql.AddFieldKeyword(SdProdScanTbl.CategoryI, SqlInst.Keyword.Distinct);
            sql.AddField(SdProdScanTbl.Category_LTHD);
            // Selects distinct category numbers, with their label keys, for this product's rows
            // whose status is HasRun.
            sql.Where.And(SdProdScanTbl.ProdRowIdFK, SqlWhere.Operator.Eq, _Product.RowId);
            sql.Where.And(SdProdScanTbl.StatusI, SqlWhere.Operator.Eq, (int)SdProdScanTbl.StatusType.HasRun);
            // Asks the query to throw on a database error, and that error is not caught here.
            DataTable dt = sql.ExecuteRows(DbException.Throw.Yes);

            foreach (DataRow dr in dt.Rows)
            {
                // Column 0 holds the category number, cast to the enum, and column 1 holds its
                // label key.
                ProdScan.CategoryType category = (ProdScan.CategoryType)(int)dr.ItemArray[0];
                switch (category)
                {
                    case ProdScan.CategoryType.Preinstall:
                        IsPreinstScanned = true;
                        break;
                    case ProdScan.CategoryType.Health:
                        IsHealthScanned = true;
                        break;
                    case ProdScan.CategoryType.LastestLogs:
                    // All of these categories count as logs.
                    case ProdScan.CategoryType.StandDiag:
                    case ProdScan.CategoryType.SymBackupLog:
                    case ProdScan.CategoryType.XtndDiag:
                    case ProdScan.CategoryType.SystemState:
                    case ProdScan.CategoryType.Security:
                    case ProdScan.CategoryType.SGasTest:
                    case ProdScan.CategoryType.BackupReport:
                        IsLogsScanned = true;
                        break;
                    case ProdScan.CategoryType.StandDataScan:
                        IsStandardScanned = true;
                        break;
                    case ProdScan.CategoryType.AllData:
                        IsAllDataScanned = true;
                        break;
                    case ProdScan.CategoryType.LiveProduct:
                        IsLPAScanned = true;
                        break;
                    // One category listed below also counts as logs; any other category without a
                    // case here adds its label key to OtherScans.
                    default:
                        {
                            // String 251692 will be a combination of multiple months of logs - example "February/March/April 2008 Logs" 
                            if (category == ProdScan.CategoryType.PCAnywhereLogs)
                                IsLogsScanned = true;
                            else
                                _OtherScans.Add(new LtString(dr.ItemArray[1].ToString()));
                        }
                        break;
                }
                // Set for every row, so any scan with status HasRun lists the product in the
                // filtered view.
                IsInstalledOrScanned = true;
            }
        }
    }   
}
