using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3.ScanPages;
using Alvovio.Help;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The scan wizard over the main window: which products, which data, extra options, the
    /// reproduce-with-debug step, the scan and the save. The mode decides which steps it has and
    /// which scan categories it enables.
    /// </summary>
    public class ScanOverlayVM : WizardOverlayVM
    {
        public enum Mode { Default, AutoDetect, CommonIssues, CustomFilesOnly, DataCollection, ThreatScan, WizProd, ProactiveService }

        private readonly List<ProductItem> _ScanProducts = new List<ProductItem>();
        private readonly CheckableCollection<ProductItem> _DebuggableProducts = new CheckableCollection<ProductItem>();
        private readonly Dictionary<string, Set<CategoryType>> _Filters = new Dictionary<string, Set<CategoryType>>();
        private SelectProductStep _SelectProductStep;
        private AdditionalOptionsStep _AdditionalOptionsStep;
        private ProductDataCollectionType _DataCollectionType;
        private bool _ChooseAdditionalFiles;
        private bool _EnableNextButton = true;

        public ScanOverlayVM(Mode mode) : this(mode, false)
        {
        }

        public ScanOverlayVM(Mode mode, bool isCancelExit) : base(isCancelExit)
        {
            IsModeAutoDetected = (mode == Mode.AutoDetect);
            ScanMode = IsModeAutoDetected ? DetectMode(App.Current.CmdLine) : mode;
            _DebuggableProducts.ItemChanged += (s, e) => OnPropertyChanged("IsDebugConfigured");
            AddPages();
            MoveFirst();
        }

        /// <summary>The mode a command line asks for: a threat scan, a common-issues scan or a data collection.</summary>
        internal static Mode DetectMode(Alvovio.Help.CmdLine cmdLine)
        {
            if (cmdLine.IsCmdLineOption(CmdLineOption.ThreatScan))
                return Mode.ThreatScan;
            if (cmdLine.IsAnyCmdLineOption(CmdLineOption.Scan, CmdLineOption.AutoScan, CmdLineOption.Hc))
                return Mode.CommonIssues;
            return Mode.DataCollection;
        }

        public Mode ScanMode { get; private set; }

        /// <summary>The mode came from the command line (AutoDetect), so pages may move on by themselves.</summary>
        public bool IsModeAutoDetected { get; private set; }

        /// <summary>The products the select-product page lists; the checked ones are scanned.</summary>
        public List<ProductItem> ScanProducts { get { return _ScanProducts; } }

        /// <summary>The checked products that have debug logging, for the reproduce step.</summary>
        public CheckableCollection<ProductItem> DebuggableProducts { get { return _DebuggableProducts; } }

        public ProductDataCollectionType DataCollectionType
        {
            get { return _DataCollectionType; }
            set
            {
                _DataCollectionType = value;
                OnPropertyChanged("DataCollectionType");
            }
        }

        public bool IsProactive180Scan { get; set; }

        public bool IsProactiveFullScan
        {
            get { return !IsProactive180Scan; }
            set { IsProactive180Scan = !value; }
        }

        public bool ChooseAdditionalFiles
        {
            get { return _ChooseAdditionalFiles; }
            set
            {
                _ChooseAdditionalFiles = value;
                OnPropertyChanged("ChooseAdditionalFiles");
            }
        }

        public bool EnableNextButton
        {
            get { return _EnableNextButton; }
            set
            {
                _EnableNextButton = value;
                OnPropertyChanged("EnableNextButton");
                RefreshUi();
            }
        }

        /// <summary>The tool came back from the reboot that the debug logging asked for.</summary>
        public bool IsRebootedForDebug
        {
            get { return AppUi.Current.RebootState == AppUi.RebootType.Debug || AppUi.Current.RebootState == AppUi.RebootType.DebugMode; }
        }

        /// <summary>A checked product has debug settings to turn on.</summary>
        public bool IsDebugConfigured
        {
            get { return _DebuggableProducts.TrueForAny(p => p.IsChecked == true && p.EnabledDebugSettings != null); }
        }

        /// <summary>A page ends the wizard: the overlay closes.</summary>
        public void Close(ViewModel page)
        {
            base.Close(this);
        }

        public new void RefreshUi()
        {
            base.RefreshUi();
        }

        /// <summary>The steps of the mode; a product's wizard gives its own.</summary>
        protected virtual void AddPages()
        {
            switch (ScanMode)
            {
                case Mode.ThreatScan:
                    Steps.Add(new ThreatAnalysisConfigurationStep(this));
                    break;
                case Mode.CustomFilesOnly:
                    ChooseAdditionalFiles = true;
                    Steps.Add(_AdditionalOptionsStep = new AdditionalOptionsStep(this));
                    break;
                case Mode.CommonIssues:
                    Steps.Add(_SelectProductStep = new SelectProductStep(this));
                    Steps.Add(_AdditionalOptionsStep = new AdditionalOptionsStep(this));
                    break;
                default:
                    Steps.Add(_SelectProductStep = new SelectProductStep(this));
                    Steps.Add(new SelectDataStep(this));
                    Steps.Add(_AdditionalOptionsStep = new AdditionalOptionsStep(this));
                    Steps.Add(new ReproduceStep(this));
                    break;
            }
            Steps.Add(new ScanningStep(this));
            Steps.Add(new SaveStep(this));
        }

        /// <summary>Shows the select-product page again (the user wants other products).</summary>
        public void ShowSelectProducts()
        {
            if (_SelectProductStep != null) _SelectProductStep.Show();
        }

        /// <summary>An Alvovio product's data when a checked product is of that brand, else general data.</summary>
        public void DetectDataTypeFromSelectedProducts()
        {
            if (IsProactiveDataType()) return;
            bool alvovio = _ScanProducts.TrueForAny(p => p.IsChecked == true && (p.Plugin.Brand & ProductBrand.Alvovio) == ProductBrand.Alvovio);
            DataCollectionType = alvovio ? ProductDataCollectionType.AlvovioProductData : ProductDataCollectionType.GeneralProductData;
        }

        private bool IsProactiveDataType()
        {
            return _DataCollectionType == ProductDataCollectionType.Proactive180 || _DataCollectionType == ProductDataCollectionType.ProactiveFull;
        }

        /// <summary>The scan categories the mode and the chosen data run.</summary>
        public IEnumerable<CategoryType> GetScanCategories()
        {
            var categories = new List<CategoryType>();
            switch (ScanMode)
            {
                case Mode.ThreatScan:
                    categories.Add(CategoryType.ThreatScanReports);
                    break;
                case Mode.CustomFilesOnly:
                    categories.Add(CategoryType.CustomFile);
                    break;
                case Mode.CommonIssues:
                    categories.Add(CategoryType.HealthCheck);
                    categories.Add(CategoryType.BestPractice);
                    break;
                default:
                    if (IsProactiveDataType())
                    {
                        categories.Add(CategoryType.ProactiveServices);
                        categories.Add(CategoryType.HealthCheck);
                        break;
                    }
                    // the basic logs in every data collection; logs only is no more than them
                    categories.Add(CategoryType.BasicLogs);
                    if (_DataCollectionType != ProductDataCollectionType.LogsOnly)
                        categories.Add(CategoryType.ForSupport);
                    if (_DataCollectionType == ProductDataCollectionType.AllData)
                        categories.Add(CategoryType.ExtendedForSupport);
                    if (IsDebugConfigured)
                        categories.Add(CategoryType.DebugLogs);
                    break;
            }
            if (ChooseAdditionalFiles && !categories.Contains(CategoryType.CustomFile))
                categories.Add(CategoryType.CustomFile);
            return categories;
        }

        /// <summary>Leaves the product's scans of that category out of the scan.</summary>
        public void FilterOutScan(string product, CategoryType category)
        {
            Set<CategoryType> filtered;
            if (!_Filters.TryGetValue(product, out filtered))
                _Filters[product] = filtered = new Set<CategoryType>();
            filtered.Add(category);
        }

        public void RemoveScanFilter(string product, CategoryType category)
        {
            Set<CategoryType> filtered;
            if (_Filters.TryGetValue(product, out filtered))
                filtered.Remove(category);
        }

        public void SetScanEnableStatus(bool enable, string product, CategoryType category)
        {
            if (enable)
                RemoveScanFilter(product, category);
            else
                FilterOutScan(product, category);
        }

        /// <summary>
        /// Applies the options pages' choices (products' options, additional files), then enables in
        /// the session the checked products' scans of the chosen categories, less the filtered ones;
        /// true once done.
        /// </summary>
        public bool ConfigureScan(BackgroundWorker bw)
        {
            if (_AdditionalOptionsStep != null)
                _AdditionalOptionsStep.Apply();
            var products = new List<string>();
            foreach (var product in _ScanProducts)
            {
                if (product.IsChecked == true)
                    products.Add(product.ShortName);
            }
            // the OS product is not listed: its scans run with the chosen products'
            products.Add("MsftOs");
            using (Db db = App.Current.Sdb.OpenDb())
            {
                foreach (var category in GetScanCategories())
                {
                    if (bw != null) bw.CheckForCancel();
                    // a wizard that lists no products (threat scan, custom files) runs every product's scans of the category
                    SdProdScan.EnableProductScans(db, category, _ScanProducts.Count == 0 ? null : products, _Filters);
                }
            }
            return true;
        }

        /// <summary>After the scan: the report can be saved and is shown; a threat scan adds its threat analysis.</summary>
        public void OnScanComplete()
        {
            BrileRoUi3.Current.OpenReportFileStatus = OpenReportFileStatus.Done;
            FileMenu.EnableSaveMenu();
            if (ScanMode == Mode.ThreatScan)
                BrileRoUi3.Current.AddThreatAnalysisPage();
            BrileRoUi3.Current.AddSavePage();
            BrileRoUi3.Current.AddPage(new ReportPage());
            ProactiveServiceTabs.Add(BrileRoUi3.Current, false);
            BrileRoUi3.Current.Navigate(ReportPage.Name);
        }
    }
}
