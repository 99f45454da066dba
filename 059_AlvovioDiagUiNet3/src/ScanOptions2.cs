/*
 * Drives a multi-page scan-options wizard. Init builds an ordered page list for the chosen mode,
 * and NextPage and PreviousPage walk that list, skipping pages whose NeedsShown is false. Walking
 * past the end finalizes the shown pages, enables product scans in the database, sends a usage
 * ping and swaps the window content for a scanning control. Debug settings live in two
 * dictionaries keyed by product short name: the previous settings read from plugins, and the
 * working settings that will be applied. When a working setting needs a reboot, the last page
 * offers a reboot instead of a scan and stores the previous settings, which Init reloads after the
 * restart. A second, smaller view model translates the scan UI extension entries and forwards
 * Continue and Cancel to AppUi.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using System.Diagnostics;
using System.ComponentModel;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Smr;
using Alvovio.Help.Database;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database.ProdScan;
using System.Windows.Forms;
using Application = System.Windows.Application;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize()]
    public class ScanOptions2ViewModel : WindowViewModel<ScanOptions2>
    {
        public LtString WindowTitle { get; set; }

        /// <summary>
        /// The values in _ScanTypes are always true, so the dictionary works as a set and only its
        /// keys matter.
        /// </summary>
        public ICollection<CategoryType> SelectedCategories
        {
            get { return _ScanTypes.Keys; }
        }
        public bool AddFiles { get; set; }
        public ScanOptions2.Mode Mode { get; set; }
        public Alvovio.Help.Reporting.UiActivityType ActivityType { get; set; }

        /// <summary>
        /// List order is navigation order, and page_index points at the page on screen, starting at
        /// 0, which is always the product selection page.
        /// </summary>
        private List<IScanOptionsPage> _Pages = new List<IScanOptionsPage>();
        private int page_index;
        static Converter<Product, string> ShortNameConverter = p => p.ShortName;
        Dictionary<CategoryType, bool> _ScanTypes = new Dictionary<CategoryType, bool>();
        /// <summary>
        /// Settings read from product plugins and restored by DisableDebug; after a debug reboot
        /// they hold the settings stored before the reboot.
        /// </summary>
        internal Dictionary<string, DebugModel> _PreviousDebugSettings = new Dictionary<string, DebugModel>();
        /// <summary>
        /// Settings to apply; a product counts as debug-enabled exactly when it has an entry here,
        /// as IsDebugEnabled and EnableScans show.
        /// </summary>
        internal Dictionary<string, DebugModel> _WorkingDebugSettings = new Dictionary<string, DebugModel>();

        public ScanOptions2ViewModel(ScanOptions2.Mode mode)
        {
            Init(mode);
        }

        public ScanOptions2ViewModel(ScanOptions2 window, ScanOptions2.Mode mode)
            :base(window)
        {
            Init(mode);
        }

        public List<IScanOptionsPage> Pages { get { return _Pages; } }

        /// <summary>
        /// Replaces the whole set; a category passed twice ends up as one key.
        /// </summary>
        internal void SetScanTypes(params CategoryType[] categories)
        {
            _ScanTypes.Clear();

            foreach (CategoryType category in categories)
            {
                _ScanTypes[category] = true;
            }
        }

        /// <summary>
        /// Reboot state is handled first and cleared at once, so the next start does not see it
        /// again; the mode switch then appends pages after the product page and may override the
        /// skip decision.
        /// </summary>
        void Init(ScanOptions2.Mode new_mode)
        {
            // After a debug reboot the stored pre-reboot settings are reloaded, the Loaded handler
            // advances past the first page, and EnableDebug skips committing.
            if (AppUi.Current.RebootState == AppUi.RebootType.Debug)
            {
                IsRebootedForDebug = true;
                AppUi.Current.ClearReboot();
                LoadPreviousSettingsFromDb();
            }
            else if (AppUi.Current.RebootState == AppUi.RebootType.ThreatScan)
            {
                IsRebootedForThreatScan = true;
                ThreatScanSettings.Current.UseRootkitResults = true;
                AppUi.Current.ClearReboot();
            }

            ThreatScanSettings.Current.ConfigureFromCmdLine();

            IsScanCanceled = false;
            DebugActionExecuted = false;
            Mode = new_mode;
            WindowTitle = UiNames.ThisApp;

            ScanOptions2 window = Control as ScanOptions2;
            _Pages.Add(window.SelectProduct.ViewModel);

            // The auto-skip request is provisional: HealthCheck and Preinstall clear it,
            // CustomFilesOnly and ThreatScan force it, and the check after the switch can still
            // cancel it.
            if (base.View.SelectProduct.ViewModel.CanAutoSkip)
            {
                IsSkipProductPage = true;
            }

            Loaded += ScanOptions2ViewModel_Loaded;

            switch (Mode)
            {
                // Only installed products are listed; if none is checked, all installed ones are
                // selected, and the product page is never skipped in this mode.
                case ScanOptions2.Mode.HealthCheck:
                    window.SelectProduct.ViewModel.ShowAllProducts = false;
                    if (!window.SelectProduct.ViewModel.IsAnyProductChecked)
                    {
                        window.SelectProduct.ViewModel.SelectAllInstalledProducts();
                    }

                    SetScanTypes(CategoryType.CmdLine, CategoryType.Os);

                    _Pages.Add((new AdvancedScanOpts(window).ViewModel));

                    IsSkipProductPage = false;
                    break;

                case ScanOptions2.Mode.Preinstall:
                    window.SelectProduct.ViewModel.ShowAllProducts = true;
                    SetScanTypes(CategoryType.Preinstall);

                    _Pages.Add(new AdvancedScanOpts(window).ViewModel);
                    IsSkipProductPage = false;
                    break;

                // This branch sets no scan types; the two DebugActionPage instances differ only in
                // their boolean argument, and DebugWaitPage sits between them.
                case ScanOptions2.Mode.DataCollection:
                    _Pages.Add(new SelectDataPage(window).ViewModel);
                    _Pages.Add(new AdvancedScanOpts(window).ViewModel);
                    _Pages.Add(new DebugActionPage(window, true).ViewModel);
                    _Pages.Add(new DebugWaitPage(window).ViewModel);
                    _Pages.Add(new DebugActionPage(window, false).ViewModel);

                    // AddFiles is set only when loading the custom file script reports success.
                    if (CustomFileItem.LoadCustomFileScript())
                    {
                        AddFiles = true;
                    }
                    break;

                case ScanOptions2.Mode.CustomFilesOnly:
                    _Pages.Add(new AdvancedScanOpts(window).ViewModel);
                    AddFiles = true;
                    IsSkipProductPage = true;
                    break;

                // Every installed product is selected, and the product page is skipped.
                case ScanOptions2.Mode.ThreatScan:
                    _Pages.Add(new ThreatAnalysisScanOptions(window).ViewModel);
                    window.SelectProduct.ViewModel.SelectAllInstalledProducts();
                    IsSkipProductPage = true;
                    break;

                default:
                    break;
            }

            // If no page after the product page needs showing, skipping it would make the Loaded
            // handler call Scan straight away, so the product page stays visible.
            if (IsSkipProductPage && IsLastShownPage(window.SelectProduct.ViewModel))
            {
                IsSkipProductPage = false;
            }
        }

        /// <summary>
        /// Advances once past the product page; after a debug reboot IsRebootForDebug is false, so
        /// this cannot prompt for a second reboot.
        /// </summary>
        void ScanOptions2ViewModel_Loaded(object sender, object eventArgs)
        {
            if (IsRebootedForDebug || IsSkipProductPage)
            {
                NextPage();
            }
        }

        internal void NextPage()
        {
            // On the last visible page with a reboot-requiring debug setting, the user is asked to
            // reboot; returning early leaves the page shown and not hidden if they decline.
            if (IsRebootForDebug && IsLastShownPage(_Pages[page_index]))
            {
                OnRebootRequested();
                return;
            }

            // The OnHide result is ignored here; only OnClosing lets it veto.
            _Pages[page_index].OnHide(false);

            // Always moves at least one step. Example: pages [P0, P1 hidden, P2] from index 0 end
            // at index 2.
            do
            {
                page_index++;
            }
            while (page_index < _Pages.Count && !_Pages[page_index].NeedsShown);

            // When the walk runs off the end, page_index is left equal to Count and Scan replaces
            // the page content.
            if (page_index < _Pages.Count)
            {
                _Pages[page_index].OnShow();
                View.Content = _Pages[page_index].Page;
                _Pages[page_index].AfterShow();
            }
            else
            {
                Scan();
            }
        }

        /// <summary>
        /// On Yes, pages are finalized with the reboot flag, which sends a Standard_Reboot ping,
        /// and scans are enabled before settings are stored and the reboot is armed; on No nothing
        /// changes.
        /// </summary>
        void OnRebootRequested()
        {
            DialogResult result = LtMessageBox.Show("DebugRebootConfirmation_LT",
                UiNames.ThisApp, MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                FinalizeForScan(true);
                // Must run before both dictionaries are cleared, because it reads both of them.
                SavePreviousSettingsToDb();
                _PreviousDebugSettings.Clear();
                _WorkingDebugSettings.Clear();

                if (AppUi.Current.EnableReboot(AppUi.RebootType.Debug, true) == true)
                {
                    AppUi.Current.Shutdown();
                }
                else
                {
                    MessageBox.Show("Failed to enable reboot");
                }
            }
        }

        /// <summary>
        /// Stores only the previous settings of products that have a working entry. Example:
        /// previous {A, B, C} and working {B} save just B under "ProdDebug.PreviousSettings".
        /// </summary>
        void SavePreviousSettingsToDb()
        {
            Dictionary<string, DebugModel> previous_settings = new Dictionary<string, DebugModel>();

            foreach (var kv in _PreviousDebugSettings)
            {
                if (_WorkingDebugSettings.ContainsKey(kv.Key))
                {
                    previous_settings[kv.Key] = kv.Value;
                }
            }

            DebugValueCollection debug_values = new DebugValueCollection(previous_settings);
            Db db = App.Current.Sdb.OpenDb();

            using (db)
            {
                debug_values.SaveToDb(db, "ProdDebug.PreviousSettings");
            }
        }

        /// <summary>
        /// After the reboot, the plugins report the debug settings now in effect; for each stored
        /// product, that current model moves into working and the stored model becomes previous.
        /// Example: current D and stored O for product B give working[B] = D and previous[B] = O.
        /// </summary>
        void LoadPreviousSettingsFromDb()
        {
            ReadPreviousDebugConfigurationForAllProducts();

            DebugValueCollection debug_values;
            using (Db db = App.Current.Sdb.OpenDb())
            {
                debug_values = DebugValueCollection.LoadFromDb(db, "ProdDebug.PreviousSettings");
            }

            // If nothing was stored or Load returns null, working stays empty, because
            // ReadPreviousDebugConfigurationForAllProducts already cleared it.
            if (debug_values != null)
            {
                Dictionary<string, DebugModel> working_settings =
                    debug_values.Load(_PreviousDebugSettings);

                if (working_settings != null)
                {
                    _WorkingDebugSettings.Clear();

                    foreach (var kv in working_settings)
                    {
                        DebugModel prev;

                        // A stored product with no current plugin model gets only its previous
                        // entry and stays out of working.
                        if (_PreviousDebugSettings.TryGetValue(kv.Key, out prev))
                        {
                            _WorkingDebugSettings[kv.Key] = prev;
                        }

                        _PreviousDebugSettings[kv.Key] = kv.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Searches backward on a copy of the index, so if no earlier page needs showing nothing
        /// changes and the current page is not hidden.
        /// </summary>
        internal void PreviousPage()
        {
            int prev_page = page_index;

            do
            {
                prev_page--;
            }
            while (prev_page >= 0 && !_Pages[prev_page].NeedsShown);

            if (prev_page >= 0)
            {
                _Pages[page_index].OnHide(false);
                page_index = prev_page;
                _Pages[page_index].OnShow();
                View.Content = _Pages[page_index].Page;
                _Pages[page_index].AfterShow();
            }
        }

        /// <summary>
        /// True when the page is in the list and no later page has NeedsShown; the page's own
        /// NeedsShown is not checked, and a page missing from the list gives false. Example: for
        /// [A, B hidden, C], A gives false and C gives true.
        /// </summary>
        internal bool IsLastShownPage(IScanOptionsPage page)
        {
            bool found = false;

            foreach (IScanOptionsPage p in _Pages)
            {
                // This test runs before the match test, so the matched page itself never clears
                // the flag.
                if (found && p.NeedsShown)
                {
                    found = false;
                    break;
                }

                if (ReferenceEquals(page, p))
                {
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// Only pages that need showing are finalized, and no ping is sent after a reboot for a
        /// threat scan.
        /// </summary>
        void FinalizeForScan(bool is_rebooting)
        {
            foreach (IScanOptionsPage page in _Pages)
            {
                if (page.NeedsShown)
                {
                    page.FinalizeForScan();
                }
            }

            EnableScans();

            if (!IsRebootedForThreatScan)
            {
                SendScanPing(is_rebooting);
            }
        }


    
        /// <summary>
        /// A silent run goes through the same setup and then tells the scanning view model to run
        /// without user input.
        /// </summary>
        void Scan(bool silent = false)
        {
            FinalizeForScan(false);
            bool isOnlyThreatScan = Mode == ScanOptions2.Mode.ThreatScan;
            // A reboot is flagged only in ThreatScan mode when the threat-scan settings say a
            // reboot will follow.
            bool isThreatScanWithRem = isOnlyThreatScan && ThreatScanSettings.Current.WillReboot;
            Scanning2ViewModel vm = new Scanning2ViewModel() {RunThreatScan=isOnlyThreatScan, IsRebooting=isThreatScanWithRem};
            Scanning2 control = vm.View;
            control.Host = Control as ScanOptions2;
            // Switches to manual sizing so the window keeps the size ExpandWindow sets instead of
            // following its content.
            control.Host.SizeToContent = SizeToContent.Manual;
            View.Content = null;
            // The true flag forces exactly 425 by 300 even if the window is currently larger.
            ExpandWindow(425, 300, 425, 300, true);
            View.Content = control;

            if (silent)
            {
                vm.Silent(this, null);
            }
        }

        /// <summary>
        /// One database connection serves every call; each scan type is enabled for the selected
        /// products' short names.
        /// </summary>
        void EnableScans()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                List<string> selected_products = View.SelectProduct.ViewModel.GetSelectedProducts().ConvertAll(ShortNameConverter);

                foreach (CategoryType scan_type in _ScanTypes.Keys)
                {
                    SdProdScan.EnableProductScans(db, scan_type, selected_products);
                }

                // Debug-enabled products get HealthCheck scans whether or not they are selected;
                // with no scan types this is the only call made.
                SdProdScan.EnableProductScans(db, CategoryType.HealthCheck, _WorkingDebugSettings.Keys);
            }
        }

        /// <summary>
        /// Modes other than HealthCheck and Preinstall keep the current ActivityType value, and a
        /// reboot overrides any mode.
        /// </summary>
        void SendScanPing(bool is_rebooting)
        {
            switch (Mode)
            {
                case ScanOptions2.Mode.HealthCheck:
                    ActivityType = Alvovio.Help.Reporting.UiActivityType.Standard;
                    break;

                case ScanOptions2.Mode.Preinstall:
                    ActivityType = Alvovio.Help.Reporting.UiActivityType.Preinstall;
                    break;
            }

            if (is_rebooting)
            {
                ActivityType = Alvovio.Help.Reporting.UiActivityType.Standard_Reboot;
            }

            // Each selected product is copied into a ProductReporting object for the JSON ping.
            Alvovio.Help.Reporting.UiActionProducts activity = new Alvovio.Help.Reporting.UiActionProducts()
            {
                Activity = ActivityType,
                Mode = Alvovio.Help.Reporting.UiModeType.None,
                Products = View.SelectProduct.ViewModel.GetSelectedProducts().ConvertAll<Alvovio.Help.Reporting.IProductReporting>(p => Alvovio.Help.Pings.JsonPing.Copy<Alvovio.Help.Reporting.ProductReporting, Product>(p))
            };

            Alvovio.Help.Pings.JsonPing.Send<Alvovio.Help.Reporting.UiActionProducts>(activity);
        }

        /// <summary>
        /// While scanning, closing is handed to the scanning control; otherwise the current page
        /// may refuse via OnHide(true), and any exception is caught and ignored, leaving e.Cancel
        /// as set so far.
        /// </summary>
        internal void OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (View.Content is Scanning2)
                {
                    (View.Content as Scanning2).Window_Closing(sender, e);
                }
                else if (!_Pages[page_index].OnHide(true))
                {
                    e.Cancel = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only a finished scan notifies plugins and navigates to the result view for the mode; the
        /// window closes either way.
        /// </summary>
        internal void OnScanStop(bool finished)
        {
            if (finished)
            {
                NotifyProducts();

                switch (Mode)
                {
                    case ScanOptions2.Mode.HealthCheck:
                    case ScanOptions2.Mode.Preinstall:
                        AppUi.Current.Navigate(AppUi.Button.Results.ToString());
                        break;

                    case ScanOptions2.Mode.DataCollection:
                    case ScanOptions2.Mode.CustomFilesOnly:
                        AppUi.Current.Navigate(AppUi.Button.Collection.ToString());
                        break;

                    case ScanOptions2.Mode.ThreatScan:
                        AppUi.Current.Navigate(AppUi.Button.ThreatScan.ToString());
                        break;
                }
            }

            CloseWindow();
        }

        /// <summary>
        /// Products without a registered plugin are skipped, and each plugin gets the set of scan
        /// types that ran.
        /// </summary>
        void NotifyProducts()
        {
            foreach (Product p in View.SelectProduct.ViewModel.GetSelectedProducts())
            {
                IProductPlugin plugin;

                if (App.Current.ProductPlugins.TryGetValue(p.ShortName, out plugin))
                {
                    plugin.ScanDone(Alvovio.Help.UiProperties.UiDotNetType.Net3, _ScanTypes.Keys);
                }
            }
        }

        /// <summary>
        /// Acts only on an owned window. Unless forced, the window only grows; the new size is
        /// centred on the old one and then clamped into the screen working area. Example: width 400
        /// and new_width 600 give left_off -100, shifting Left 100 units left.
        /// </summary>
        internal void ExpandWindow(int new_width, int new_height, double min_width = 400, double min_height = 300, bool force = false)
        {
            Window w;
            w = Control as Window;
            if (w.Owner != null)
            {
                // Screens are found and measured in device pixels, the window is placed in WPF units
                // (a window not shown yet has no transform, so its units stay as they are).
                var source = PresentationSource.FromVisual(w);
                var toDevice = source != null ? source.CompositionTarget.TransformToDevice : System.Windows.Media.Matrix.Identity;
                var devTopLeft = toDevice.Transform(new System.Windows.Point(w.Left, w.Top));
                var devSize = toDevice.Transform(new System.Windows.Vector(w.ActualWidth, w.ActualHeight));
                System.Drawing.Rectangle center = new System.Drawing.Rectangle((int)devTopLeft.X, (int)devTopLeft.Y, (int)devSize.X, (int)devSize.Y);
                Screen s = Screen.FromRectangle(center);

                if (s != null)
                {
                    // Inverting turns the device-to-WPF transform around, so the working area
                    // comes back in the window's units.
                    toDevice.Invert();
                    var workingArea = Rect.Transform(new Rect(s.WorkingArea.Left, s.WorkingArea.Top, s.WorkingArea.Width, s.WorkingArea.Height), toDevice);
                    double width = force ? new_width : Math.Max(w.ActualWidth, new_width);
                    double height = force ? new_height : Math.Max(w.ActualHeight, new_height);
                    double left_off = (w.ActualWidth - width) / 2;
                    double top_off = (w.ActualHeight - height) / 2;

                    double left = w.Left + left_off;
                    double top = w.Top + top_off;

                    // Clamping happens after the offsets, so centring uses the requested size.
                    width = Math.Min(width, workingArea.Width);
                    height = Math.Min(height, workingArea.Height);

                    // When the product page is skipped, the window is centred on its owner instead
                    // of on its own old position.
                    if (IsSkipProductPage)
                    {
                        left = w.Owner.Left + ((w.Owner.ActualWidth - width) / 2);
                        top = w.Owner.Top + ((w.Owner.ActualHeight - height) / 2);
                    }

                    // The left and top edges are pushed inside first, then the right and bottom
                    // limits win; width and height never exceed the area, so both fit.
                    left = Math.Max(left, workingArea.Left);
                    top = Math.Max(top, workingArea.Top);

                    w.Left = Math.Min(left, workingArea.Right - width);
                    w.Top = Math.Min(top, workingArea.Bottom - height);

                    w.Width = width;
                    w.Height = height;
                    // Minimums never exceed the size just set.
                    w.MinWidth = Math.Min(width, min_width);
                    w.MinHeight = Math.Min(height, min_height);
                }
            }
        }

        /// <summary>
        /// Returns a resource key, checked in this order: Next unless on the last visible page,
        /// then reboot, then collect for custom files, then scan.
        /// </summary>
        internal string PreferredButtonLabel
        {
            get
            {
                if (!IsLastShownPage(Pages[page_index]))
                {
                    return "Next_LT";
                }

                if (IsRebootForDebug)
                {
                    return "RebootAndScan_LT";
                }

                if (Mode == ScanOptions2.Mode.CustomFilesOnly)
                {
                    return "Collect_LT";
                }

                return "Scan_LT";
            }
        }

        /// <summary>
        /// Resets both dictionaries and the app-wide debug list, then records the current non-null
        /// settings of the selected products that have plugins.
        /// </summary>
        internal void ReadPreviousDebugConfiguration()
        {
            _PreviousDebugSettings.Clear();
            _WorkingDebugSettings.Clear();
            AppUi.Current.DebugEnabledProducts.Clear();

            foreach (Product p in View.SelectProduct.ViewModel.GetSelectedProducts())
            {
                IProductPlugin plugin;

                if (App.Current.ProductPlugins.TryGetValue(p.ShortName, out plugin))
                {
                    DebugModel model = plugin.CurrentDebugSettings;

                    if (model != null)
                    {
                        _PreviousDebugSettings[p.ShortName] = model;
                    }
                }
            }
        }

        /// <summary>
        /// Same as ReadPreviousDebugConfiguration but covers every registered plugin, keyed by the
        /// plugin's own short name.
        /// </summary>
        internal void ReadPreviousDebugConfigurationForAllProducts()
        {
            _PreviousDebugSettings.Clear();
            _WorkingDebugSettings.Clear();
            AppUi.Current.DebugEnabledProducts.Clear();

            foreach (IProductPlugin plugin in App.Current.ProductPlugins.Values)
            {
                DebugModel model = plugin.CurrentDebugSettings;

                if (model != null)
                {
                    _PreviousDebugSettings[plugin.ShortName] = model;
                }
            }
        }

        /// <summary>
        /// Each working model is a separate clone, so previous models stay intact for DisableDebug;
        /// disabling leaves working empty.
        /// </summary>
        internal void SetDebugEnabled(bool bEnabled)
        {
            _WorkingDebugSettings.Clear();

            if (bEnabled)
            {
                foreach (var kv in _PreviousDebugSettings)
                {
                    DebugModel newModel = kv.Value.Clone(); //brand-new clone
                    newModel.DisableDebug();                   //Disable debug
                    newModel.EnableDefaultDebug();             //Enable default debug
                    _WorkingDebugSettings[kv.Key] = newModel;  //Save debug info.
                }
            }
            else
            {
                _WorkingDebugSettings.Clear();
            }

            // AppUi gets a new list, so later dictionary changes do not reach it until it is
            // published again.
            AppUi.Current.DebugEnabledProducts = new List<string>(_WorkingDebugSettings.Keys);
        }

        internal bool IsDebugEnabled
        {
            get
            {
                // True exactly when at least one product has a working entry.
                return _WorkingDebugSettings.Count > 0;
            }
        }

        internal bool DebugActionExecuted { get; set; }
        internal bool IsScanCanceled { get; set; }

        /// <summary>
        /// Offers advanced debug options for products that have previous settings and a plugin with
        /// such options; the plugin adds its entry to the cleared ScanUiExtList, matched by short
        /// name ignoring case.
        /// </summary>
        internal void ShowAdvancedDebugUi()
        {
            List<KeyValuePair<ScanUiExt, DebugModel>> items = new List<KeyValuePair<ScanUiExt, DebugModel>>();
            AppUi.Current.ScanUiExtList.Clear();

            foreach (string product in _PreviousDebugSettings.Keys)
            {
                IProductPlugin plugin;

                if (App.Current.ProductPlugins.TryGetValue(product, out plugin))
                {
                    if(plugin.HasAdvancedDebugOptions)
                    {
                        plugin.DisplayUiExt(Alvovio.Help.UiProperties.UiDotNetType.Net3, new CategoryType[] { CategoryType.Debug });

                        ScanUiExt ext = AppUi.Current.ScanUiExtList.Find(p => p.ShortName.Equals(product, StringComparison.OrdinalIgnoreCase));

                        if (ext != null)
                        {
                            DebugModel model;
                            // The model stays null for a product that is not currently
                            // debug-enabled.
                            _WorkingDebugSettings.TryGetValue(product, out model);
                            items.Add(new KeyValuePair<ScanUiExt, DebugModel>(ext, model));
                        }
                    }
                }
            }

            // With no advanced options the method returns here, leaving working settings,
            // IsScanCanceled and the published list unchanged.
            if (items.Count == 0)
            {
                LtMessageBox.Show("NoAdvancedDebug_LT", null, MessageBoxButtons.OK);
                return;
            }

            AdvDebugOpts window = new AdvDebugOpts(items);
            bool? result = window.ShowDialog();

            // OK replaces or removes each product's working entry; closing the dialog any other
            // way marks the scan as canceled.
            if (result != null && result.Value)
            {
                foreach (AdvDebugPage p in window.ViewModel.Pages)
                {
                    if (p.IsProductDebugEnabled)
                    {
                        _WorkingDebugSettings[p.ProductShortName] = p.DebugModel;
                    }
                    else
                    {
                        _WorkingDebugSettings.Remove(p.ProductShortName);
                    }
                }
            }
            else
            {
                IsScanCanceled = true;
            }

            AppUi.Current.DebugEnabledProducts = new List<string>(_WorkingDebugSettings.Keys);
        }

        /// <summary>
        /// After a debug reboot the working models are the settings already in effect, so they are
        /// not committed again.
        /// </summary>
        internal void EnableDebug()
        {
            if (!IsRebootedForDebug)
            {
                foreach (var kv in _WorkingDebugSettings)
                {
                    kv.Value.Commit(false);
                }
            }
        }

        /// <summary>
        /// Restores the previous settings only for products that have a working entry.
        /// </summary>
        internal void DisableDebug()
        {
            foreach (var kv in _PreviousDebugSettings)
            {
                if (_WorkingDebugSettings.ContainsKey(kv.Key))
                {
                    kv.Value.Commit(true);
                }
            }
        }

        internal bool IsRebootForDebug
        {
            get
            {
                // Never true after a debug reboot, which stops a second reboot prompt.
                if (IsRebootedForDebug)
                    return false;

                if (_WorkingDebugSettings != null)
                {
                    foreach (DebugModel model in _WorkingDebugSettings.Values)
                    {
                        if (model.RequiresReboot == true)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Linear search with CompareTo instead of the dictionary lookup; returns null when no key
        /// matches.
        /// </summary>
        public DebugModel GetProductDebugModel(string Product)
        {
            foreach (var kv in _WorkingDebugSettings)
            {
                if (kv.Key.CompareTo(Product) == 0)
                    return kv.Value;
            }

            return null;
        }

        internal bool IsRebootedForDebug { get; private set; }
        internal bool IsRebootedForThreatScan { get; private set; }
        /// <summary>
        /// Also changes where ExpandWindow centres the window.
        /// </summary>
        internal bool IsSkipProductPage { get; private set; }

        /// <summary>
        /// Only ThreatScan mode reacts, and it scans at once without showing the pages.
        /// </summary>
        public override void RunningSilent(object sender, object eventArgs)
        {
            if (Mode == ScanOptions2.Mode.ThreatScan)
            {
                Scan(true);
            }
        }
    }

    /// <summary>
    /// Labels hold resource keys; the constructor translates every scan UI extension with the
    /// current language and keeps its own copy of the list.
    /// </summary>
    [Localize()]
    public class ScanOptionsViewModel : WindowViewModel<ScanOptions>
    {
        public List<ScanUiExt> ScanUiExtList{ get; set; }
        public LtString ScanOptionStr { get; set; }
        public LtString ClickContinueStr { get; set; }
        public LtString ContinueStr { get; set; }
        public LtString ScanOptionTitleStr { get; set; }
        public LtString CancelStr { get; set; }
        private UiProductScans _UiProductScan;

        public ScanOptionsViewModel(UiProductScans uiProductScan)
        {
            _UiProductScan = uiProductScan; 
            ScanOptionStr = "SetScanOption_LT";
            ClickContinueStr = "ClickContinue_LT";
            ContinueStr = "Continue_LT";
            ScanOptionTitleStr = "ScanOption_LT";
            CancelStr = "Cancel_LT";

            using (DbLang lang = App.Current.Sdb.OpenDbLang())
            {
                foreach (ScanUiExt obj in AppUi.Current.ScanUiExtList)
                {
                    obj.SetTranslation(App.Current.Iso, lang);
                }
            }

            // A new list over the same extension objects, so translations set above are visible
            // through it.
            ScanUiExtList = new List<ScanUiExt>(AppUi.Current.ScanUiExtList);
        }

        internal void ContinueButClicked()
        {
            AppUi.Current.SaveScanUiExtSettings();
        }

        internal void CancelClicked()
        {
            AppUi.Current.CancelScanUiExtSettings();
        }
    }
}
