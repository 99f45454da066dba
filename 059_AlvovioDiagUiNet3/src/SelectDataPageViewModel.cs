/*
 * Scan-options page that picks the scan depth (logs only, standard or extended) and whether
 * product debug logging is enabled, and pushes those choices to the host view model. Each
 * scan-flag setter, and the Loaded handler, goes through UpdateButtonLabel. Once a host exists,
 * that method sends the matching category list and copies the host's preferred button label.
 * OnShow reads the products ticked on the product-selection page to decide which debug options to
 * offer. FinalizeForScan turns the flags into the host's activity type just before scanning.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Database;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Help.Reporting;

namespace Alvovio.Diag.Ui.Net3 {
	[Localize]
	public class SelectDataPageViewModel : UserControlViewModel<SelectDataPage>, IScanOptionsPage {
		private List<Product> Products = new List<Product>();
		private bool _IsDebugPossible;
		private bool _IsAdvancedDebugPossible;
		private bool _LogsOnlyScan;
		private bool _StandardDataScan;
		private bool _AllDataScan;
		private bool _EnableDebug;

		public bool IsDebugPossible {
			get { return _IsDebugPossible; }
			set { _IsDebugPossible = value; OnPropertyChanged("IsDebugPossible"); }
		}

		public bool IsAdvancedDebugPossible {
			get { return _IsAdvancedDebugPossible; }
			set { _IsAdvancedDebugPossible = value; OnPropertyChanged("IsAdvancedDebugPossible"); }
		}

		/// <summary>
		/// The three scan flags are stored independently. Wherever several are true, readers settle
		/// it by priority: LogsOnlyScan first, then StandardDataScan, then AllDataScan.
		/// </summary>
		public bool LogsOnlyScan {
			get { return _LogsOnlyScan; }
			set { _LogsOnlyScan = value; UpdateButtonLabel(); }
		}

		public bool StandardDataScan {
			get { return _StandardDataScan; }
			set { _StandardDataScan = value; UpdateButtonLabel(); }
		}

		public bool AllDataScan {
			get { return _AllDataScan; }
			set { _AllDataScan = value; UpdateButtonLabel(); }
		}

		/// <summary>
		/// AddFiles has no backing field here; it reads and writes the host view model directly, so
		/// View.Host must already be set when it is bound.
		/// </summary>
		public bool AddFiles {
			get { return View.Host.ViewModel.AddFiles; }
			set { View.Host.ViewModel.AddFiles = value; UpdateButtonLabel(); }
		}

		public bool EnableDebug {
			get { return _EnableDebug; }
			// The host receives the new debug state before UpdateButtonLabel reads
			// PreferredButtonLabel, so the label is taken after the change.
			set { _EnableDebug = value; OnPropertyChanged("EnableDebug"); View.Host.ViewModel.SetDebugEnabled(value); UpdateButtonLabel(); }
		}

		public bool NeedsShown {
            // The page is skipped when the host reports it was restarted for debugging.
            get { return !View.Host.ViewModel.IsRebootedForDebug; }
		}

		public void AfterShow() {}

		public LtString ButtonLabel { get; set; }
		public LtString CancelText { get; set; }
		public LtString SelectDataStr { get; set; }
		public LtString LogsOnlyText { get; set; }
		public LtString StandardDataText { get; set; }
		public LtString AllDataText { get; set; }
		public LtString EnableDebugStr { get; set; }
		public LtString AdvancedTxt { get; set; }
		public LtString CollectFilesStr { get; set; }
		public LtString BackText { get; set; }
		public LtString EnableDebugTipStr { get; set; }

		[Localize]
		public ObservableCollection<LtString> DebugCapableProducts { get; set; }

		public UserControl Page { 
            get { return Control as UserControl; }
		}

        public bool OnHide(bool canceling) {
            return true;
        }

		public void OnShow() {
            // A product counts as debug-capable only if a plugin is registered under its short
            // name and that plugin reports HasDebugLogging. Example: three ticked products, one
            // with such a plugin, gives IsDebugPossible true and a one-entry list.
            List<Product> products = View.Host.SelectProduct.ViewModel.GetSelectedProducts();
			List<LtString> list = new List<LtString>();
			bool supported = false;
			bool advancedSupported = false;
			foreach (Product p in products) {
				IProductPlugin theProduct;
				if (App.Current.ProductPlugins.TryGetValue(p.ShortName, out theProduct) && theProduct.HasDebugLogging) {
					supported = true;
					// Advanced options are offered if any debug-capable product supports them.
					advancedSupported |= theProduct.HasAdvancedDebugOptions;
					list.Add(new LtString(p.DisplayName));
				}
			}
			IsDebugPossible = supported;
			IsAdvancedDebugPossible = advancedSupported;
			DebugCapableProducts = new ObservableCollection<LtString>(list);
			UpdateButtonLabel();
			OnPropertyChanged("DebugCapableProducts");

		    // The previous configuration is read first, then EnableDebug is forced false. Through
		    // its setter this also calls SetDebugEnabled(false) on the host, so each showing
		    // starts with debug unchecked.
		    View.Host.ViewModel.ReadPreviousDebugConfiguration();
			EnableDebug = false;
		}

        public void FinalizeForScan() {
		    // LogsOnlyScan wins over the others. Anything that is neither logs-only nor standard,
		    // including AllDataScan or no flag at all, becomes ExtendedDataScan.
		    if (LogsOnlyScan) {
                View.Host.ViewModel.ActivityType = UiActivityType.LogsOnlyScan;
		    } else if( StandardDataScan ) {
                View.Host.ViewModel.ActivityType = UiActivityType.StandardDataScan;
		    } else {
                View.Host.ViewModel.ActivityType = UiActivityType.ExtendedDataScan;
		    }
        }

		private void UpdateButtonLabel() {
            // Without a host nothing is pushed; the Loaded handler calls this again later.
            if (View.Host != null) {
				SetScanCategories();
                ButtonLabel = View.Host.ViewModel.PreferredButtonLabel;
				UpdateIsoText();
			}
		}

		public SelectDataPageViewModel() {
			Init();
		}

		public SelectDataPageViewModel(SelectDataPage page)
			: base(page) {
			Init();
		}

		internal List<Product> GetSelectedProducts() {
			return Products.FindAll(p => p.IsChecked);
		}

		public void UpdateDebugOptions() {
			// This only clears the checkbox when the host has debug disabled; it never sets it
			// true.
			if (!View.Host.ViewModel.IsDebugEnabled) {
				EnableDebug = false;
			}
			UpdateButtonLabel();
		}

		private void Init() {
            Loaded += SelectDataPageViewModel_Loaded;
			CancelText = "Cancel_LT";
			SelectDataStr = "SelectDataToCollect_LT";
			LogsOnlyText = "LogsOnlyScan_LT";
			StandardDataText = "StandardForSupportScan_LT";
			AllDataText = "ExtendedForSupportScan_LT";
			EnableDebugStr = "EnableProductDebugLogging_LT";
			AdvancedTxt = "AdvancedDots_LT";
			CollectFilesStr = "CustomFileCollection_LT";
			BackText = "ReturnToProductSelectionPage_LT";
			EnableDebugTipStr = "EnableProductDebugLoggingTip_LT";

			// FullScan selects the extended scan. LogsOnlyScan together with AdvDebug also selects
			// it, LogsOnlyScan alone selects logs only, and the default is standard.
			if (UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.FullScan)) {
				AllDataScan = true;
			} else {
				bool logsOnly = UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.LogsOnlyScan);
				bool advancedScan = UiProperties.Current.InstanceCmdLine.IsCmdLineOption(CmdLineOption.AdvDebug);
				if (logsOnly&&advancedScan) {
					AllDataScan = true;
                } else if (logsOnly) {
                    LogsOnlyScan = true;
				} else {
					StandardDataScan = true;
				}
			}
			// This repeats the call the setters above make; without a host, the categories are
			// pushed once the page loads and a host exists.
			SetScanCategories();
		}

        private void SelectDataPageViewModel_Loaded(object sender, object eventArgs) {
			UpdateButtonLabel();
		}

		internal void SetScanCategories() {
			// Worked counts: logs only gives 4 categories, standard gives 7, and all data gives 10
			// (the standard 7 plus diagnostics, logs and debug).
			List<CategoryType> types = new List<CategoryType>();
            types.Add(CategoryType.PreliminaryChecks);
			types.Add(CategoryType.Environmental);
			if (LogsOnlyScan) {
				types.Add(CategoryType.DiagnosticsScan);
				types.Add(CategoryType.LogsOnlyScan);
			} else {
				types.Add(CategoryType.Processes_Services);
				types.Add(CategoryType.SpecificFiles);
				types.Add(CategoryType.Drivers);
				types.Add(CategoryType.External);
				types.Add(CategoryType.FileDownload);
				if (AllDataScan) {
					types.Add(CategoryType.DiagnosticsScan);
					types.Add(CategoryType.LogsOnlyScan);
					types.Add(CategoryType.DebugScan);
				}
			}
			if (View.Host != null) {
				View.Host.ViewModel.SetScanTypes(types.ToArray());
			}
		}
	}
}
