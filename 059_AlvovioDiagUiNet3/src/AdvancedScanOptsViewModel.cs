/*
 * Runs the advanced scan options page of the ScanOptions2 wizard and resizes the host window while
 * the page is shown. OnShow records the host's size, enlarges the window, then calls AddScanUis.
 * AddScanUis clears the shared AppUi scan UI list, asks each selected product's plugin to display
 * its scan UI, optionally builds the custom files UI, and translates every entry. NeedsShown
 * decides whether the wizard shows the page, OnHide can refuse to leave it and restores the size
 * saved by OnShow, and FinalizeForScan saves each extension's settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class AdvancedScanOptsViewModel : UserControlViewModel<AdvancedScanOpts>, IScanOptionsPage
    {
        /// <summary>
        /// Host window size captured in OnShow; OnHide uses it to put the window back to its
        /// earlier size and position.
        /// </summary>
        System.Windows.Size saved_size;

        public void AfterShow() { }

        /// <summary>
        /// Heading: Set Scan Option
        /// </summary>
        public LtString ScanOptionStr { get; set; }

        /// <summary>
        /// In {0} dialog box, click {1} to continue.
        /// </summary>
        public LtString ClickButtonStr { get; set; }

        /// <summary>
        /// Label of the host's preferred button.
        /// </summary>
        public LtString ButtonLabel { get; set; }

        /// <summary>
        /// Cancel_LT
        /// </summary>
        public LtString CancelStr { get; set; }

        public AdvancedScanOptsViewModel()
            : base()
        {
            Init();
        }

        public AdvancedScanOptsViewModel(AdvancedScanOpts page)
            : base(page)
        {
            Init();
        }

        public List<ScanUiExt> ScanUiExtList { get { return AppUi.Current.ScanUiExtList; } }

        public ScanUiExt CustomFileUiExt { get; set; }

        public bool IsCustomFilePanelOnly { get; set; }

        private void Init()
        {
            ScanOptionStr = "SetScanOption_LT";
            CancelStr = "Cancel_LT";
            IsCustomFilePanelOnly = false;

            // Auto-properties raise no notification on their own, so the binding is told about the
            // reset flag explicitly.
            OnPropertyChanged("IsCustomFilePanelOnly");

            Loaded += new ViewModelEventHandler(AdvancedScanOptsViewModel_Loaded);
        }

        void AdvancedScanOptsViewModel_Loaded(object sender, object eventArgs)
        {
            UpdateButtonLabel();           
        }

        /// <summary>
        /// Called on Loaded and again at the end of OnShow, so the text follows the host's current
        /// preferred button. ClickButtonStr uses the label's Id as its format argument, and
        /// UpdateIsoText then refreshes the localized strings.
        /// </summary>
        private void UpdateButtonLabel()
        {
            ButtonLabel = View.Host.ViewModel.PreferredButtonLabel;

            ClickButtonStr = LtString.Format("ClickXToContinue_LT", ButtonLabel.Id);

            UpdateIsoText();
        }

        /// <summary>
        /// False whenever the run is resuming after a debug reboot. Otherwise true when the user
        /// chose to add files or any selected product's plugin has an advanced-options category
        /// among the selected categories.
        /// </summary>
        public bool NeedsShown { get { return !View.Host.ViewModel.IsRebootedForDebug && (View.Host.ViewModel.AddFiles || AreAnyExtUisShown()); } }
        public UserControl Page { get { return this.Control as UserControl; } }

        public void OnShow()
        {
            var host = View.Host;
            saved_size = new System.Windows.Size(host.ActualWidth, host.ActualHeight);
            host.SizeToContent = System.Windows.SizeToContent.Manual;
            // CustomFilesOnly passes 600, 450, 600, 450 to ExpandWindow; every other mode passes
            // 600, 450, 400, 300.
            if (host.ViewModel.Mode == ScanOptions2.Mode.CustomFilesOnly)
            {
                host.ViewModel.ExpandWindow(600, 450, 600, 450, false);
            }
            else
            {
                host.ViewModel.ExpandWindow(600, 450, 400, 300, false);
            }
            host.ResizeMode = System.Windows.ResizeMode.CanResize;
            AddScanUis();   // Do this last to avoid odd window placement.

            OnPropertyChanged("ScanUiExtList");
            UpdateButtonLabel();
        }

        private void AddScanUis()
        {
            // Cleared before the plugins are asked to display their scan UIs, so entries from an
            // earlier show do not remain; products without a registered plugin are skipped.
            AppUi.Current.ScanUiExtList.Clear();

            foreach (var product in View.Host.SelectProduct.ViewModel.GetSelectedProducts())
            {
                Help.IProductPlugin product_plugin;
                if (!Framework.App.Current.ProductPlugins.TryGetValue(product.ShortName, out product_plugin))
                    continue;
                if (IsScanUiDisplayed(product_plugin, View.Host.ViewModel.SelectedCategories))
                    product_plugin.DisplayUiExt(Help.UiProperties.UiDotNetType.ScanUi, View.Host.ViewModel.SelectedCategories);
            }

            if (View.Host.ViewModel.AddFiles)
            {
                // In CustomFilesOnly mode the page shows only the custom file panel: the heading
                // key changes, the tag line is hidden, the extended panel is collapsed, and
                // IsCustomFilePanelOnly is raised so the layout can switch.
                if (View.Host.ViewModel.Mode == ScanOptions2.Mode.CustomFilesOnly)
                {
                    // Show only the CustomFilePanel
                    ScanOptionStr = "SetCustomFileOption_LT";
                    CustomFileUiExt = new CustomFilesUiExt();
                    (CustomFileUiExt as CustomFilesUiExt).ShowCustomFileTagLine = false;
                    CustomFileUiExt.CreateUi();
                    OnPropertyChanged("CustomFileUiExt");

                    View.customFilePanelExtended.Visibility = System.Windows.Visibility.Collapsed;
                    IsCustomFilePanelOnly = true;
                    OnPropertyChanged("IsCustomFilePanelOnly");
                }
                else
                {
                    CustomFilesUiExt custom_files = new CustomFilesUiExt();
                    custom_files.CreateUi();
                }
            }

            // The language database is opened once and disposed after every entry in the list has
            // received its translation for the current Iso.
            using (var db = Framework.App.Current.Sdb.OpenDbLang())
            {
                foreach (var uiext in AppUi.Current.ScanUiExtList)
                {
                    uiext.SetTranslation(Framework.App.Current.Iso, db);
                }
            }
        }

        /// <summary>
        /// Returns true on the first plugin category that is also selected, except
        /// COLLECT_UNINSTALL_REINSTALL, which never counts. For example, a plugin listing only
        /// COLLECT_UNINSTALL_REINSTALL yields false even when that category is selected.
        /// </summary>
        internal static bool IsScanUiDisplayed(Help.IProductPlugin plugin, System.Collections.Generic.ICollection<Database.ProdScan.CategoryType> selectedCategories)
        {
            foreach (var category in plugin.CategoriesWithAdvancedScanOptions)
            {
                if (selectedCategories.Contains(category)
                    && category != Database.ProdScan.CategoryType.COLLECT_UNINSTALL_REINSTALL)
                    return true;
            }
            return false;
        }

        public bool OnHide(bool canceling)
        {
            // Answering No to the cancel warning returns false and leaves the window size
            // untouched.
            if (canceling
                && Ui.LtMessageBox.Show("AdvancedScanOptsCancelWarning_LT", System.Windows.Forms.MessageBoxButtons.YesNo)
                == System.Windows.Forms.DialogResult.No)
                return false;

            var host = View.Host;
            host.ResizeMode = System.Windows.ResizeMode.NoResize;
            host.WindowState = System.Windows.WindowState.Normal;
            // Shifts the window by half the size change so it stays centred. For example, if it is
            // now 600 wide and 400 was saved, Left moves right by 100 before Width drops to 400.
            host.Left += (host.ActualWidth - saved_size.Width) / 2;
            host.Top += (host.ActualHeight - saved_size.Height) / 2;
            host.Width = saved_size.Width;
            host.Height = saved_size.Height;
            return true;
        }

        public void FinalizeForScan()
        {
            foreach (var uiext in AppUi.Current.ScanUiExtList)
                uiext.UiSettingsSave();
        }

        /// <summary>
        /// Any exception while reading products, plugins or categories is swallowed and counts as
        /// no extension UI shown.
        /// </summary>
        private bool AreAnyExtUisShown()
        {
            try
            {
                var app = Framework.App.Current;
                var products = View.Host.SelectProduct.ViewModel.GetSelectedProducts();
                var selected_categories = View.Host.ViewModel.SelectedCategories;

                foreach (var product in products)
                {
                    Help.IProductPlugin product_plugin;
                    if (app.ProductPlugins.TryGetValue(product.ShortName, out product_plugin))
                        foreach (var category in product_plugin.CategoriesWithAdvancedScanOptions)
                            if (selected_categories.Contains(category))
                                return true;
                }
            }
            catch { /*Defensive*/ }
            return false;
        }

        internal void UpdateUiExtWidths(double host_width)
        {
            foreach (var uiext in ScanUiExtList)
                uiext.HostWindowResized(host_width);
        }
    }
}
