/*
 * Backs a read-only home widget that lists products and the scans recorded for each one. On load,
 * Update reads the product list into the private _AllProducts and wraps each entry in a nested
 * Product, which queries the database for its scan categories and protection score. It then reads
 * the threat-scan settings into ThreatScan, sorts the full list by display name and copies it,
 * whole or filtered, into the bound Products collection. Toggling ShowAllProducts reruns only the
 * filtering, and a language change reruns only the sorting, both on the list already loaded.
 * Column headers are text keys set in the constructor and exposed as two-line strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Help.UI;
using DbProduct = Alvovio.Diag.Product;

namespace Alvovio.Diag.Ui.Net3.HomeWidgets
{
#pragma warning disable 649 // Field .* is never assigned to, and will always have its default value .*

    [Localize]
    public class InstalledProductsReadOnlyVM : UserControlViewModel<InstalledProductsReadOnly>
    {
        /// <summary>
        /// Each *Str property holds a text key, and the header property beside it returns that key
        /// passed through BreakIntoTwoLines; DependsOn declares each header as depending on its own
        /// key property.
        /// </summary>
        public LtString ProtectionScoreStr { get; set; }
        
        [DependsOn("ProtectionScoreStr")]
        public string ProtectionScoreHeader { get { return LtString.BreakIntoTwoLines(ProtectionScoreStr); } }

        public LtString LicensesStr { get; set; }
        
        [DependsOn("LicensesStr")]
        public string LicensesHeader { get { return LtString.BreakIntoTwoLines(LicensesStr); } }

        public LtString MaintenanceStr { get; set; }
        
        [DependsOn("MaintenanceStr")]
        public string MaintenanceHeader { get { return LtString.BreakIntoTwoLines(MaintenanceStr); } }

        public LtString InstallReqStr { get; set; }
        
        [DependsOn("InstallReqStr")]
        public string InstallReqHeader { get { return LtString.BreakIntoTwoLines(InstallReqStr); } }

        public LtString CommonIssuesStr { get; set; }
        
        [DependsOn("CommonIssuesStr")]
        public string CommonIssuesHeader { get { return LtString.BreakIntoTwoLines(CommonIssuesStr); } }

        public LtString LogsStr { get; set; }
        
        [DependsOn("LogsStr")]
        public string LogsHeader { get { return LtString.BreakIntoTwoLines(LogsStr); } }

        public LtString StandardDataStr { get; set; }
        
        [DependsOn("StandardDataStr")]
        public string StandardDataHeader { get { return LtString.BreakIntoTwoLines(StandardDataStr); } }

        public LtString AllDataStr { get; set; }
        
        [DependsOn("AllDataStr")]
        public string AllDataHeader { get { return LtString.BreakIntoTwoLines(AllDataStr); } }

        public LtString OtherScansStr { get; set; }
        
        [DependsOn("OtherScansStr")]
        public string OtherScansHeader { get { return LtString.BreakIntoTwoLines(OtherScansStr); } }

        public LtString LPStr { get; set; }
        
        [DependsOn("LPStr")]
        public string LPHeader { get { return LtString.BreakIntoTwoLines(LPStr); } }

        public LtString SystemFilesStr { get; set; }
        
        [DependsOn("SystemFilesStr")]
        public string SystemFilesHeader { get { return LtString.BreakIntoTwoLines(SystemFilesStr); } }

        public LtString RootkitScanStr { get; set; }

        [DependsOn("RootkitScanStr")]
        public string RootkitScanHeader { get { return LtString.BreakIntoTwoLines(RootkitScanStr); } }

        public LtString ProgramFilesStr { get; set; }
        
        /// <summary>
        /// The header built from ProgramFilesStr is exposed under the plain name Header, so
        /// bindings for the program-files column must use that name.
        /// </summary>
        [DependsOn("ProgramFilesStr")]
        public string Header { get { return LtString.BreakIntoTwoLines(ProgramFilesStr); } }

        public LtString CustomFilesStr { get; set; }
        
        [DependsOn("CustomFilesStr")]
        public string CustomFilesHeader { get { return LtString.BreakIntoTwoLines(CustomFilesStr); } }

        public LtString OtherUserProfilesStr { get; set; }
        
        [DependsOn("OtherUserProfilesStr")]
        public string OtherUserProfilesHeader { get { return LtString.BreakIntoTwoLines(OtherUserProfilesStr); } }

        /// <summary>
        /// True exactly when FillThreatScan stored a list, which happens only when the load-point
        /// scan had completed and the settings were read without an exception.
        /// </summary>
        [DependsOn("ThreatScan")]
        public bool HasThreatScan { get { return ThreatScan != null; } }

        private List<ThreatScanType> _ThreatScan;
        /// <summary>
        /// The setter raises the change for ThreatScan itself; HasThreatScan is tied to it only
        /// through its DependsOn attribute.
        /// </summary>
        public List<ThreatScanType> ThreatScan
        {
            get { return _ThreatScan; }
            set
            {
                _ThreatScan = value;
                OnPropertyChanged("ThreatScan");
            }
        }

        /// <summary>
        /// Keys are assigned from plain strings, and each header reads its key through
        /// BreakIntoTwoLines, so changing a key here changes the displayed column title.
        /// </summary>
        public InstalledProductsReadOnlyVM(InstalledProductsReadOnly control)
            : base(control)
        {
            ProtectionScoreStr = "ProtectionScore_LT";
            LicensesStr        = "SoftwareLicenses_LT";
            MaintenanceStr     = "MaintenanceContracts_LT";
            InstallReqStr      = "Preinstall_LT";
            CommonIssuesStr    = "CommonIssues_LT";
            LogsStr            = "Logs_LT";
            StandardDataStr    = "LimitedData_LT";
            AllDataStr         = "AllData_LT";
            OtherScansStr      = "OtherScans_LT";
            LPStr              = "CommonLoadPoints_LT";
            SystemFilesStr     = "SystemFiles_LT";
            RootkitScanStr     = "RootkitsHeader_LT";
            ProgramFilesStr    = "ProgramFiles_LT";
            CustomFilesStr     = "CustomFiles_LT";
            OtherUserProfilesStr = "OtherUserProfiles_LT";
        }

        /// <summary>
        /// Full, unfiltered list kept by this view model; Products is built from it by
        /// FilterProducts, and both are reordered together by SortProducts.
        /// </summary>
        List<Product> _AllProducts = new List<Product>();

        bool _ShowAllProducts;

        /// <summary>
        /// The setter refilters only when the value actually changes; it raises no change for
        /// ShowAllProducts itself, only the Products change that comes from FilterProducts.
        /// </summary>
        public bool ShowAllProducts {
            get { return _ShowAllProducts; }
            set {
                if (_ShowAllProducts != value)
                {
                    _ShowAllProducts = value;
                    FilterProducts();
                }
            }
        }

        /// <summary>
        /// Shows the licenses column when at least one displayed product is licensed; it is false
        /// while Products is null, which is the case before the first FilterProducts.
        /// </summary>
        [DependsOn("Products")]
        public bool IsLicensedProductsVisible
        {
            get
            {
                if (Products != null)
                {
                    return Products.TrueForAny(p => p.IsLicensedProduct);
                }
                return false;
            }
        }


        /// <summary>
        /// Same rule for the protection-score column, using each product's HasProtectionScore flag.
        /// </summary>
        [DependsOn("Products")]
        public bool IsProtectionScoreVisible
        {
            get
            {
                if (Products != null)
                {
                    return Products.TrueForAny(p => p.HasProtectionScore);
                }
                return false;
            }
        }

        private ObservableCollection<Product> _Products;

        /// <summary>
        /// Products is replaced as a whole rather than edited item by item, so each assignment
        /// raises one Products change, which the two visibility properties depend on.
        /// </summary>
        [Localize]
        public ObservableCollection<Product> Products
        {
            get { return _Products; }
            set
            {
                _Products = value;
                OnPropertyChanged("Products");
            }
        }

        /// <summary>
        /// Every Loaded event reruns the full Update, which rereads the products and the
        /// threat-scan settings from storage.
        /// </summary>
        protected override void OnLoaded()
        {
            Update();
        }

        /// <summary>
        /// Order matters here: products must be filled before they are sorted, and sorting runs
        /// before FilterProducts so that the copied Products keeps the alphabetical order of
        /// _AllProducts.
        /// </summary>
        void Update()
        {
            _AllProducts.Clear();
            DebugTimer timer = new DebugTimer();

            FillProducts();
            FillThreatScan();
            UpdateIsoText();
            SortProducts();
            FilterProducts();
        }

        /// <summary>
        /// Example: with three products, one of which has neither an Ok status nor any counted
        /// scan, the filtered view shows two products and ShowAllProducts = true shows all three.
        /// </summary>
        void FilterProducts()
        {
            if (ShowAllProducts)
            {
                Products = new ObservableCollection<Product>(_AllProducts);
            }
            else
            {
                Products = new ObservableCollection<Product>(_AllProducts.FindAll(
                    p => p.IsInstalledOrScanned));
            }
        }

        /// <summary>
        /// Only sorting is redone on a language change, because the order is keyed on each
        /// product's current ProductDisplayName.Text; no data is reread.
        /// </summary>
        protected override void OnIsoChanged()
        {
            SortProducts();
        }

        /// <summary>
        /// Both lists are sorted so that the visible order matches the order a later FilterProducts
        /// copies. String.CompareTo compares using the current culture.
        /// </summary>
        void SortProducts()
        {
            if (_AllProducts != null)
            {
                _AllProducts.Sort((a, b) =>
                {
                    return a.ProductDisplayName.Text.CompareTo(b.ProductDisplayName.Text);
                });
            }
            if (Products != null)
            {
                Products.Sort((a, b) =>
                {
                    return a.ProductDisplayName.Text.CompareTo(b.ProductDisplayName.Text);
                });
            }
        }

        /// <summary>
        /// An exception while reading the list, or while building any Product (each one queries the
        /// database), empties the list, so the widget shows no products rather than a partial set.
        /// </summary>
        void FillProducts()
        {
            _AllProducts.Clear();
            try
            {
                List<DbProduct> products = AppUi.Current.ReadProductList();
                foreach (DbProduct product in products)
                {
                    _AllProducts.Add(new Product(product));
                }
            }
            catch
            {
                _AllProducts.Clear();
            }
        }

        /// <summary>
        /// ThreatScan is non-null only when the load-point scan has completed, and then it is a
        /// one-element list built from the same settings object; a failure to read the settings
        /// also leaves it null.
        /// </summary>
        void FillThreatScan()
        {
            try
            {
                ThreatScanSettings settings = ThreatScanSettings.Current;
                if (settings.ScanLPCompleted)
                {
                    ThreatScan = new List<ThreatScanType>() { new ThreatScanType(settings) };
                }
                else
                {
                    ThreatScan = null;
                }
            }
            catch
            {
                ThreatScan = null;
            }
        }

        [Localize]
        public class Product
        {
            DbProduct _Product;

            public Product(DbProduct product)
            {
                _Product = product;
                // Both statuses start as None, so HasLicenseStatus is false; nothing in this class
                // sets them to anything else later.
                LicenseStatus = MaintenanceStatus = SdRptTbl.StatusType.None;
                ProductDisplayName = product.DisplayNameLTID;
                // A product without Ok status shows the not-installed key as its version, but it
                // can still become IsInstalledOrScanned if SetScans finds a scan that has run.
                if (product.Status == Database.ProductStatus.Ok)
                {
                    IsInstalledOrScanned = true;
                    ProductDisplayVersion = product.Version;
                }
                else
                {
                    ProductDisplayVersion = "NotInstalled_LT";
                }

                using (Db db = App.Current.Sdb.OpenDb())
                {
                    SetScans(db);
                    SetProtectionScores(db);
                } 
            }

            void SetScans(Db db)
            {
                Sql<Tables.SdProdScanTbl> sql = new Sql<SdProdScanTbl>(db);
                // Only distinct categories of scans that have run are selected for this product. Column
                // 0 is the category and column 1 is its localized name.
                sql.AddFieldKeyword(Tables.SdProdScanTbl.CategoryI, SqlInst.Keyword.Distinct);
                sql.AddField(Tables.SdProdScanTbl.Category_LTHD);
                sql.Where.And(Tables.SdProdScanTbl.ProdRowIdFK, SqlWhere.Operator.Equal, _Product.RowId);
                sql.Where.And(Tables.SdProdScanTbl.StatusI, SqlWhere.Operator.Equal, (int)Tables.SdProdScanTbl.StatusType.HasRun);

                List<string> names = new List<string>();
                // Each returned row is one distinct category whose scan has run for this product.
                foreach (System.Data.DataRow row in sql.ExecuteRows().Rows)
                {
                    Database.ProdScan.CategoryType category = (Database.ProdScan.CategoryType)row.ItemArray[0];
                    // Six categories set their own flags. The Config, Warranty, Security and
                    // Uninstall rows hit continue, which skips the rest of the loop body, so they
                    // neither mark the product as scanned nor refresh OtherScans. Any other
                    // category contributes its localized name from column 1.
                    switch (category)
                    {
                        case Database.ProdScan.CategoryType.BasicLogs:
                            BasicLogs = true;
                            break;

                        case Database.ProdScan.CategoryType.PreInstall:
                            InstallReq = true;
                            break;

                        case Database.ProdScan.CategoryType.CommonIssue:
                            CommonIssues = true;
                            break;

                        case Database.ProdScan.CategoryType.Logs:
                            Logs = true;
                            break;

                        case Database.ProdScan.CategoryType.StandardData:
                            StandardData = true;
                            break;

                        case Database.ProdScan.CategoryType.AllData:
                            AllData = true;
                            break;

                        case Database.ProdScan.CategoryType.Config:
                        case Database.ProdScan.CategoryType.Warranty:
                        case Database.ProdScan.CategoryType.Security:
                        case Database.ProdScan.CategoryType.Uninstall:
                            continue;

                        default:
                            names.Add(row.ItemArray[1].ToString());
                            break;
                    }
                    // Reached for every category except the four skipped ones; this is how a
                    // product that is not installed can still appear in the filtered list.
                    IsInstalledOrScanned = true;
                    // OtherScans is rebuilt after each row from all names collected so far, so
                    // after the last row it reflects every listed name; if no name was ever
                    // collected, it is left unset.
                    SetOtherScans(names);
                }
            }

            void SetOtherScans(List<string> names)
            {
                // Placeholder numbers follow each name's index plus one. Example: names A_LT,
                // LpaData_LT, B_LT give placeholders {1} and {3} with args A_LT, null, B_LT, so
                // the skipped name's slot stays null and is never referenced.
                if (names != null && names.Count > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    object[] args = new object[names.Count];
                    for (int i = 0; i < names.Count; ++i)
                    {
                        switch (names[i])
                        {
                            case "LpaData_LT":
                            case "ProactiveServices_LT":
                                continue;

                            default:
                                builder.AppendDelimited("{" + (i + 1).ToString() + "}", ", ");
                                args[i] = names[i];
                                break;
                        }
                    }
                    OtherScans = LtString.Format(builder.ToString(), args);
                }
            }

            void SetProtectionScores(Db db)
            {
                Alvovio.Diag.POScore score = null;
                try
                {
                    // Scores are read as a list located through the execution directory and
                    // matched by product short name; when several entries match, Find takes the
                    // first.
                    score = Tables.DbVarClass<Alvovio.Diag.POScore>.LookupList(db, Alvovio.Help.Globals.BrileRoProperties.Current.ExecutionDir)
                        .Find(p => p.ProductShortName == _Product.ShortName);
                    // There are three outcomes: no entry or NotScanned hides the score; Ok copies
                    // its value; any other status still sets HasProtectionScore, but with
                    // ProtectionScore left null.
                    if (score == null || 
                        score.Status == Alvovio.Diag.POScore.StatusType.NotScanned)
                    {
                        HasProtectionScore = false;
                        return;
                    }
                    else
                        if (score.Status == Alvovio.Diag.POScore.StatusType.Ok)
                        {
                            ProtectionScore = score.Score;
                        }
                        else 
                        {
                            ProtectionScore = null;
                        }
                    HasProtectionScore = true;
                }
                catch
                {
                    // Any failure in the lookup only hides the score and does not abort the
                    // construction of the product.
                    HasProtectionScore = false;
                }
            }

            public LtString ProductDisplayName { get; set; }
            public string ProductDisplayVersion { get; set; }
            public bool IsInstalledOrScanned { get; set; }
            public string SpecialLicenseText { get; set; }
            public SdRptTbl.StatusType LicenseStatus { get; set; }
            public SdRptTbl.StatusType MaintenanceStatus { get; set; }
            public bool InstallReq { get; set; }
            public bool CommonIssues { get; set; }
            public bool BasicLogs { get; set; }
            public bool Logs { get; set; }
            public bool StandardData { get; set; }
            public bool AllData { get; set; }
            public string OtherScans { get; set; }
            public bool IsLicensedProduct { get; set; }

            public bool HasLicenseStatus { get { return LicenseStatus != SdRptTbl.StatusType.None; } }
            public double? ProtectionScore { get; set; }
            public bool HasProtectionScore { get; set; }

            /// <summary>
            /// A new RelayCommand is created on each read; executing it navigates to the Report_LT
            /// page with a parameter made of the PS| prefix and this product's short name.
            /// </summary>
            public ICommand ProtectionScoreClick {
                get {
                    return new RelayCommand(o => {
                        AppUi3.Current.Navigate("Report_LT", "PS|" + _Product.ShortName);
                    });
                }
            }
        }

        public class ThreatScanType
        {
            public ThreatScanType(ThreatScanSettings settings)
            {
                // SystemFiles and ProgramFiles are true only for State.Yes. CustomFiles needs the
                // flag, a non-null list and at least one entry marked Scanned, so settings with
                // ScanCustomFiles set but no scanned entries give false.
                SystemFiles  = settings.ScanSystemFiles == ThreatScanSettings.State.Yes;
                RootKits     = settings.ScanForRootkits;
                ProgramFiles = settings.ScanProgramFiles == ThreatScanSettings.State.Yes;
                CustomFiles  = settings.ScanCustomFiles && settings.CustomFiles != null
                                                        && SdEnumerable.Count(settings.CustomFiles, f => f.Scanned) > 0;
                UserProfiles = settings.ScanUserProfiles;
            }

            public bool SystemFiles  { get; set; }
            public bool RootKits     { get; set; }
            public bool ProgramFiles { get; set; }
            public bool CustomFiles  { get; set; }
            public bool UserProfiles { get; set; }
        }
    }
#pragma warning restore 649
}
