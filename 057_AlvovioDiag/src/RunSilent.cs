/*
 * Runs a data collection with no UI. The constructor takes the first command-line scan option in a
 * fixed precedence order. ConfigureScans then enables the matching scan categories in the database
 * for the chosen products and fills _ProductList. After that a usage ping is sent for that option,
 * and the thread blocks until the script engine signals completion. The ping payload is built from
 * _ProductList, so configuration must come before the ping. When no scan option is given, a
 * default full collection runs, unless a no-scan option such as HealthCheckOnly is set.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Alvovio.Diag.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using ProductStatus = Alvovio.Diag.Database.ProductStatus;

// RunSilent runs a data collection silently.
namespace Alvovio.Diag {

    public class RunSilent {

        private enum ScanDataType {
            HealthCheck,
            ForSupport,
            ForSupportAllData,
            ForSupportLogsOnly
        }

        private bool _IsWindows;
        private bool _IsScriptRunning;
        private List<Product> _ProductList = new List<Product>();
        /// <summary>
        /// Maps each silent scan option to the category it enables. ExportRegistry and
        /// ExportRegistrySafe both map to ExportRegistrySafe, and Hc maps to Scan.
        /// </summary>
        private Dictionary<CmdLineOption, CategoryType> cmdLineMap = new Dictionary<CmdLineOption, CategoryType> {
            { CmdLineOption.ExportRegistrySafe, CategoryType.ExportRegistrySafe },
            { CmdLineOption.RebootData, CategoryType.RebootData },
            { CmdLineOption.Hc, CategoryType.Scan },
            { CmdLineOption.Install, CategoryType.Logs },
            { CmdLineOption.AllData, CategoryType.All },
            { CmdLineOption.Support, CategoryType.Support },
            { CmdLineOption.ExportRegistry, CategoryType.ExportRegistrySafe },
            { CmdLineOption.Perf, CategoryType.Perf }
        };

        /// <summary>
        /// Decides which single option is pinged when several are given. Every entry is also a key
        /// of cmdLineMap, and ConfigureScans enables categories for all given options whatever this
        /// order says.
        /// </summary>
        private List<CmdLineOption> cmdLinePrecedence = new List<CmdLineOption> { CmdLineOption.AllData, CmdLineOption.Install, CmdLineOption.Support, CmdLineOption.ExportRegistrySafe, CmdLineOption.ExportRegistry, CmdLineOption.Hc, CmdLineOption.RebootData, CmdLineOption.Perf };

        /// <summary>
        /// isWindows also decides whether the message loop is pumped while waiting and whether
        /// custom file collection is loaded.
        /// </summary>
        public RunSilent(bool isWindows) {
            _IsWindows = isWindows;
            bool didRunWithCmdLine = false;
            foreach (var option in cmdLinePrecedence) {
                // Each listed option is a cmdLineMap key, so ConfigureScans returns true whenever
                // the option is present and the first present option wins. For example, with both
                // Perf and Support given, Support is pinged.
                if (App.Current.CmdLine.IsCmdLineOption(option) && ConfigureScans()) {
                    didRunWithCmdLine = true;
                    SendScanPing(option); //Get the session stat
                    RunScriptEngine();
                    break;
                }
            }

            // Reached only when no listed option was given. ConfigureScans then enables All and
            // Perf, or returns false when a no-scan option is set, in which case nothing runs.
            if (!didRunWithCmdLine && ConfigureScans()) {
                // Ping scan type as default Allscan when config.sdc file was corrupted.
                SendScanPing(CmdLineOption.AllData);
                RunScriptEngine();
            }
        }

        /// <summary>
        /// Returns false only when no mapped option is given and one of AutomaticallyFixRegistry,
        /// HealthCheckOnly or IsAbnormalShutdown is set. Each call appends the selected products to
        /// _ProductList.
        /// </summary>
        private bool ConfigureScans() {
            bool isScanSelected = true;
            bool isExplicitCommand = false;
            bool hasNonCrashDumpData = false;
            using (Db db = App.Current.Sdb.OpenDb()) {
                List<SdProd> products = SdProd.LookupDisplayedProducts(db);
                List<string> cmdlineproducts = new List<string>();
                if (App.Current.CmdLine.IsCmdLineOption(CmdLineOption.Prods)) {
                    var prodsOption = App.Current.CmdLine.GetCmdOption<string>(CmdLineOption.Prods);
                    if (!string.IsNullOrEmpty(prodsOption)) {
                        cmdlineproducts.AddRange(prodsOption.Split(','));
                    }
                }
                // Drops Prods entries that match no displayed product's short name, compared
                // case-insensitively under the current culture. Entries are compared as split,
                // without trimming. A Prods list that names only unknown products therefore
                // behaves as if the option were absent.
                cmdlineproducts.RemoveAll(cprod => {
                    return !products.Exists(prod => {
                        return prod.ShortName.Equals(cprod, System.StringComparison.CurrentCultureIgnoreCase); } ); });
                // With recognised Prods entries, only those products are scanned, even if they are
                // unavailable. Otherwise every displayed product except the unavailable ones is
                // scanned.
                if (cmdlineproducts.Count > 0) {
                    products.RemoveAll(prod => {
                        return !cmdlineproducts.Exists(cprod => {
                            return prod.ShortName.Equals(cprod, System.StringComparison.CurrentCultureIgnoreCase); }); });
                } else {
                    products.RemoveAll(prod => {
                        return prod.Status == ProductStatus.Unavailable;
                    });
                }

                // Pull out the products into a list to use in the queries.
                List<string> scanProds = products.ConvertAll<string>(p => { return p.ShortName; });

                 List<CategoryType> enabledScanList = new List<CategoryType>();

                // First, only do explicitly selected commands.
                foreach (KeyValuePair<CmdLineOption, CategoryType> item in cmdLineMap) {
                    if (App.Current.CmdLine.IsCmdLineOption(item.Key)) {
                        isExplicitCommand = true;
                        SdProdScan.EnableProductScans(db, item.Value, scanProds);
                        enabledScanList.Add(item.Value);
                        // Perf also enables ExportRegistrySafe and RebootData in the database.
                        // Only ExportRegistrySafe is added to enabledScanList, which feeds the
                        // plugin silent-scan options.
                        if (item.Key == CmdLineOption.Perf) {
                            SdProdScan.EnableProductScans(db, CategoryType.ExportRegistrySafe, scanProds);
                            SdProdScan.EnableProductScans(db, CategoryType.RebootData, scanProds);
                            if (!enabledScanList.Contains(CategoryType.ExportRegistrySafe)) {
                                enabledScanList.Add(CategoryType.ExportRegistrySafe); // only used with command line.  Not added to real scan list.
                            }
                        }
                        // Only registry export, reboot data and Scan count as crash-dump data; any other
                        // selected category lets non-installed products into _ProductList.
                        if (item.Value != CategoryType.ExportRegistrySafe && item.Value != CategoryType.Scan && item.Value != CategoryType.RebootData) {
                            hasNonCrashDumpData = true;
                        }
                    }
                }

                SetProductExtendedScanOptions(enabledScanList, scanProds);

                // With no mapped option and no no-scan option, the default full collection enables
                // All and Perf and keeps every remaining product.
                if (!isExplicitCommand) {
                    // check to see if we need to scan
                    if (App.Current.CmdLine.IsAnyCmdLineOption(CmdLineOption.AutomaticallyFixRegistry, CmdLineOption.HealthCheckOnly, CmdLineOption.IsAbnormalShutdown)) {
                        // in this case, there is no additional scans needed
                        isScanSelected = false;
                    } else {
                        SdProdScan.EnableProductScans(db, CategoryType.All, scanProds);
                        SdProdScan.EnableProductScans(db, CategoryType.Perf, scanProds);
                        hasNonCrashDumpData = true;
                    }
                }

                foreach (SdProd prod in products) {
                    // Installed products are always kept. Other products are kept only when a
                    // non-crash-dump category was chosen or the default scan applies. For example,
                    // with only Hc given, a displayed but uninstalled product is left out.
                    if (hasNonCrashDumpData || prod.Status == ProductStatus.Installed) {
                        _ProductList.Add(new Product(prod));
                    }
                }
            }

            // Custom file collection is considered only on Windows runs, and only when its script
            // loads.
            if (_IsWindows && CustomFileItem.LoadCustomFileScript()) {
                CustomFileItem.EnableCollector();
            }

            return isScanSelected;
        }

        /// <summary>
        /// Lets each product plugin that offers advanced options for a selected category set up its
        /// own silent scan. Each such plugin receives the full product list and the selected
        /// categories.
        /// </summary>
        private void SetProductExtendedScanOptions(List<CategoryType> enabledScans, List<string> productShortNames) {
            IProductPlugin plugin;
            foreach (var product in productShortNames) {
                if (App.Current.ProductPlugins.TryGetValue(product, out plugin) && IsScanUiDisplayed(plugin, enabledScans)) {
                    var silentScan = plugin.GetExtension<ISilentScan>();
                    if (silentScan != null) {
                        silentScan.SilentScan(productShortNames, enabledScans);
                    }
                }
            }
        }

        private static bool IsScanUiDisplayed(IProductPlugin plugin, ICollection<CategoryType> selectedCategories) {
            foreach (CategoryType category in plugin.CategoriesWithAdvancedScanOptions) {
                // HTML never counts as a reason to apply a plugin's advanced options.
                if (selectedCategories.Contains(category) && category != CategoryType.HTML) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Blocks the caller, polling once per second, until ScriptEngineDone clears the flag. On
        /// Windows, pumping the message loop keeps window events processed while waiting. The
        /// handler is subscribed before Start so a quick completion still clears the flag.
        /// </summary>
        private void RunScriptEngine() {
            _IsScriptRunning = true;
            ScriptEngine.Current.Done += ScriptEngineDone;
            ScriptEngine.Current.Start();
            while (_IsScriptRunning) {
                Thread.Sleep(1000);
                if (_IsWindows) {
                    Application.DoEvents();
                }
            }
        }

        private void ScriptEngineDone() {
            // Unsubscribing keeps a later run of the shared engine from calling back into this
            // instance.
            ScriptEngine.Current.Done -= ScriptEngineDone;
            _IsScriptRunning = false;
        }

        /// <summary>
        /// Maps CmdLine option values to JSON enum strings
        /// </summary>
        private void SendScanPing(CmdLineOption cmd)
        {
            // Default ScanType to None
            UiActivityType scanType = UiActivityType.None;

            // ExportRegistry and ExportRegistrySafe are reported as a health scan, the same as Hc.
            if (cmd == CmdLineOption.Hc || cmd == CmdLineOption.ExportRegistry || cmd == CmdLineOption.ExportRegistrySafe)
            {
                scanType = UiActivityType.HealthScan;
            }
            else if (cmd == CmdLineOption.Perf)
            {
                scanType = UiActivityType.PerformanceScan;
            }
            else if (cmd == CmdLineOption.Install)
            {
                scanType = UiActivityType.InstallScan;
            }
            else if (cmd == CmdLineOption.Support)
            {
                scanType = UiActivityType.SupportScan;
            }
            else if (cmd == CmdLineOption.RebootData)
            {
                scanType = UiActivityType.CrashdumpScan;
            }
            else if (cmd == CmdLineOption.AllData)
            {
                scanType = UiActivityType.AdvancedScan;
            }

            // Only options with a mapped activity send a ping. The payload lists the products in
            // _ProductList in Silent mode.
            if (scanType != UiActivityType.None)
            {
                UiActionProducts uiProduct = new UiActionProducts();
                uiProduct.Activity = scanType;
                uiProduct.Mode = UiModeType.Silent;

                // Convert _ProductList
                uiProduct.Products = ConvertProductList();

                Help.Pings.JsonPing.Send(uiProduct);
            }
        }

        private List<ProductShortName> ConvertProductList()
        {
            List<ProductShortName> uiProduct = new List<ProductShortName>();
            foreach (var p in this._ProductList)
            {
                // Every entry carries the same session id, taken from the current user database
                // settings.
                uiProduct.Add(new ProductShortName() { ShortName = p.ShortName, SessionId = Alvovio.Help.Globals.UserSdb.Current.Sdb.Settings.SessionId });
            }
            return uiProduct;
        }
    }
}
