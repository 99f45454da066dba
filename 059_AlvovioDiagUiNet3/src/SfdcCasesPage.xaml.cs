/*
 * Loads the user's open cases in the background and shows them in a list that can be filtered by
 * product family. LoadCases starts an SfdcBackgroundWorker. Its completion handler, AddOpenCases,
 * turns each SfdcCase into a CaseInfo in AllCases, appends MFT case numbers that are not already
 * listed, narrows the product filter to the families it found, and has FilterCases copy the
 * matching rows into Cases, which the list shows. Changing SelectedProduct runs the filter again.
 * The API result ping is held until the page is visible, and a static flag lets it go out once
 * until Reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.Sfdc;
using Alvovio.Diag.Reporting;
using Alvovio.Help;
using Alvovio.Help.Pings;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
	public partial class SfdcCasesPage
	{
		public SfdcCasesPage()
		{
			InitializeComponent();
			LayoutRoot.DataContext = ViewModel = new SfdcCasesPageVM(this);
		}

		internal SfdcCasesPageVM ViewModel { get; private set; }
	}

	[Localize]
	public partial class SfdcCasesPageVM : SfdcSessionViewModel<SfdcCasesPage>
	{
		/// <summary>
		/// AllCases holds every loaded case; Cases is the filtered subset that FilterCases rebuilds
		/// from it.
		/// </summary>
		private ObservableCollection<CaseInfo> _AllCases = new ObservableCollection<CaseInfo>();
		private ObservableCollection<CaseInfo> _Cases = new ObservableCollection<CaseInfo>();
		/// <summary>
		/// Holds the ping from the last load until SendPing takes it.
		/// </summary>
		private SfdcApiResultPing _SfdcApiResultPing;
		/// <summary>
		/// Static, so one flag is shared by every instance of this view model; Reset clears it.
		/// </summary>
		private static bool _PingSent = false;
		/// <summary>
		/// Starts true and turns false only when CasesLoaded or CaseLoadError becomes true.
		/// </summary>
		private bool _LoadingCases = true;
		private int _SelectedProduct;
		private string _ErrorText;
		private double _LoadProgress;
		private bool _CasesLoaded;
		private bool _CaseLoadError;

		public override SfdcUploadVM.Page PageId
		{
			get { return SfdcUploadVM.Page.Cases; }
		}

		public ObservableCollection<CaseInfo> AllCases
		{
			get { return _AllCases; }
		}

		public ObservableCollection<CaseInfo> Cases
		{
			get { return _Cases; }
		}

		/// <summary>
		/// Returns the page to its pre-load state; clearing CasesLoaded lets the next LoadCases
		/// fetch again.
		/// </summary>
		public override void Reset()
		{
			_SfdcApiResultPing = null;
			_PingSent = false;
			AllCases.Clear();
			Cases.Clear();
			ErrorText = null;
			CasesLoaded = false;
			CaseLoadError = false;
			LoadingCases = true;
		}

		[Localize]
		public ObservableCollection<LtString> ProductNames { get; set; }

		public int SelectedProduct
		{
			get { return _SelectedProduct; }
			set
			{
				// FilterCases runs before the change notification, so Cases already matches when
				// bindings react; the value must be a valid index into ProductNames.
				_SelectedProduct = value;
				FilterCases();
				OnPropertyChanged("SelectedProduct");
			}
		}

		[DependsOn("ErrorText")]
		public bool IsError
		{
			get { return !String.IsNullOrEmpty(ErrorText); }
		}

		public string ErrorText
		{
			get { return _ErrorText; }
			set
			{
				_ErrorText = value;
				OnPropertyChanged("ErrorText");
			}
		}

		public double LoadProgress
		{
			get { return _LoadProgress; }
			set
			{
				_LoadProgress = value;
				OnPropertyChanged("LoadProgress");
			}
		}

		[DependsOn("LoadProgress")]
		public bool LoadProgressVisible
		{
			get { return _LoadProgress != 0; }
		}

		public class CaseInfo
		{
			public string Id { get; set; }
			public CaseNumberInfo CaseNumberInfo { get; set; }
			public string CompanyName { get; set; }
			public string ProductFamily { get; set; }
			public string PlatformName { get; set; }
			public string Subject { get; set; }
			public string Description { get; set; }
			public string Comment { get; set; }
			public string Severity { get; set; }
			public Boolean IsOpen { get; set; }
			public Boolean IsSFTPOnly { get; set; }
			public string Product { get; set; }
			public string ProductVer { get; set; }
			/// <summary>
			/// For example, Product "X" with ProductVer "5" gives "X 5"; with no version it is
			/// Product alone.
			/// </summary>
			public string ProductName { get { return String.IsNullOrEmpty(ProductVer) ? Product : Product + " " + ProductVer; }}

			public CaseInfo()
			{
			}

			/// <summary>
			/// Placeholder for a case known only by its MFT number: the subject says details are
			/// unavailable, and being open and SFTP-only lets the confirm page accept it and upload
			/// through MFT.
			/// </summary>
			public CaseInfo(CaseNumberInfo caseNumberInfo)
			{
				CaseNumberInfo = caseNumberInfo;
				Subject = "MftDetailsNotAvailable_LT".Translate();
				IsOpen = true;
				IsSFTPOnly = true;
			}

			public CaseInfo(CaseCreate sfdccase)
			{
				// The number shown is translated "creating case" text. The platform is joined with
				// a space, so both parts missing give " ".
				CaseNumberInfo = new CaseNumberInfo(CaseNumberInfo.SourceType.AlvovioDiagnosticTool, "CreatingCase_LT".Translate());
				Subject = sfdccase.Subject__c;
				Description = sfdccase.Description__c;
				Severity = sfdccase.Severity__c;
				PlatformName = sfdccase.Platform__c + " " + sfdccase.Platform_Version__c;
			}

			public CaseInfo(SfdcCase sfdccase)
			{
				// Each related record may be missing. Without Case, Id, CaseNumberInfo and IsOpen
				// keep their defaults (null, null, false).
				if (sfdccase.Case!=null)
				{
					Id = sfdccase.Case.Id;
					CaseNumberInfo = new CaseNumberInfo(sfdccase);

					Subject = sfdccase.Case.Subject;
					Description = sfdccase.Case.Description;
					// Only the exact status "Closed" counts as closed; any other value, null
					// included, is open.
					IsOpen = "Closed" != sfdccase.Case.Status;
					Severity = sfdccase.Case.Severity__c;
					PlatformName = sfdccase.Case.Platform__c + " " + sfdccase.Case.Platform_Version__c;
					if (sfdccase.Case.Product_ESS__r != null)
					{
						Product = sfdccase.Case.Product_ESS__r.Name;
					}
					if (sfdccase.Case.Product_Version_ESS__r != null)
					{
						ProductVer = sfdccase.Case.Product_Version_ESS__r.Name;
					}
				}
				if (sfdccase.Product!=null)
				{
					ProductFamily = sfdccase.Product.Product_Family__c;
				}
				if (sfdccase.Account != null)
				{
					CompanyName = sfdccase.Account.Name;
				}
			}
		}

		public SfdcCasesPageVM(SfdcCasesPage view)
			: base(view)
		{
			Loaded += SfdcCasesPageVM_Loaded;
			// Watches visibility only while no ping has gone out yet; SendPing removes this
			// handler once it sends.
			if (View != null && !_PingSent)
			{
				View.IsVisibleChanged += View_IsVisibleChanged;
			}
			var back = new SecondaryButtonItem { Label = "Back_LT", Command = BackCmd };
			// The back button is visible only for an SFDC login.
			BindingOperations.SetBinding(back, ButtonItem.VisibleProperty, new Binding("ShowBackButton") { Source = this });
			var next = new ButtonItem { Label = "Next_LT", Command = NextCmd, Default = true };
			if (View != null)
			{
				// Next is enabled while the list's SelectedIndex is not -1, that is, while a row
				// is selected.
				BindingOperations.SetBinding(next, ButtonItem.EnabledProperty, new Binding("SelectedIndex") { Source = View.CaseList, Converter = new InequalityConverter(), ConverterParameter = -1 });
			}
			_Buttons = new[] { back, next};
		}

		private void View_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			SendPing();
		}

		private void SfdcCasesPageVM_Loaded(object sender, object eventArgs)
		{
			SetProductNames();
		}

		void SetProductNames(Set<string> detected_products = null, Set<string> detected_product_names = null)
		{
			// When it runs on Loaded there are no detected sets, so every product family is
			// offered; otherwise the list is narrowed to the families found in the loaded cases.
			if (detected_products == null || detected_product_names == null)
			{
				ProductNames = new ObservableCollection<LtString>(Parent.ProductFamilies);
			}
			else
			{
				try
				{
					string ltid = ProductNames[SelectedProduct].Id;
				}
				catch
				{
				}

				// Adds the "ScannedFamilies" and "Scanned" keys to the caller's set when loaded
				// cases overlap the scanned families or products, so those filter entries pass the
				// check below.
				if (detected_products.ContainsAny(Parent.ScannedFamilies))
				{
					detected_products.Add("ScannedFamilies");
				}
				if (detected_product_names.ContainsAny(Parent.ScannedSfdcProducts))
				{
					detected_products.Add("Scanned");
				}
				// filter the list
				ProductNames = new ObservableCollection<LtString>();
				foreach (var prod in Parent.ProductFamilies)
				{
					string family = Parent.GetFamilyForLTID(prod.Id);
					// An entry with no mapped family, such as a generic choice, is always kept.
					if (family == null || detected_products.Contains(family))
						ProductNames.Add(prod);
				}
			}
			UpdateIsoText();
			ProductNames.Sort((a, b) => a.Text.CompareTo(b.Text));
			// Setting SelectedProduct runs FilterCases. If "AnyProduct_LT" is absent, the old
			// index is kept and may now point at a different entry.
			TrySelect("AnyProduct_LT");
		}

		private void FilterCases()
		{
			// "Scanned" matches a case's product against the scanned SFDC products,
			// "ScannedFamilies" matches its family against the scanned families, a null family
			// keeps every case, and any other value must equal the case's family exactly.
			string family = Parent.GetFamilyForLTID(ProductNames[SelectedProduct].Id);
			Cases.Clear();
			foreach (var @case in AllCases)
			{
				if (family == "Scanned")
				{
					if (Parent.ScannedSfdcProducts.Contains(@case.Product))
						Cases.Add(@case);
				}
				else if (family == "ScannedFamilies")
				{
					if (Parent.ScannedFamilies.Contains(@case.ProductFamily))
						Cases.Add(@case);
				}
				else if (family == null || family == @case.ProductFamily)
					Cases.Add(@case);
			}
		}

		internal void LoadCases()
		{
			// Fetches only when no load has succeeded, so returning from the confirm page normally
			// reuses the current list.
			if (!CasesLoaded)
			{
				_Worker=new SfdcBackgroundWorker(Parent.SfdcSession)
					       .Do(GetOpenCases, AddOpenCases, LoadProgressChanged);
			}
			OnPropertyChanged("ShowBackButton");
		}

		private void LoadProgressChanged(ProgressChangedEventArgs e)
		{
			LoadProgress = e.ProgressPercentage;
		}

		private object GetOpenCases(SfdcBackgroundWorker bw)
		{
			// A login that is not SFDC yields a null result, which AddOpenCases treats as no SFDC
			// cases, so only MFT cases are listed.
			return !Parent.LoginType.IsSFDC() ? null : bw.SfdcSession.GetOpenCases(bw);
		}

		private void AddOpenCases(RunWorkerCompletedEventArgs e)
		{
			// Cancellation logs out and closes the window. A worker error only sets CaseLoadError
			// and leaves the lists as they were.
			if (e.Cancelled)
			{
				Parent.LogoutCloseWindow();
				return;
			}
			if (e.Error != null)
			{
				CaseLoadError = true;
				return;
			}

			// Both sets are filled only from cases with a non-empty family, and a null product is
			// stored as "".
			var families = new Set<string>();
			var productNames = new Set<string>();

			AllCases.Clear();
			if (!e.Cancelled)
			{
				var cases=new List<SfdcCase>();
				if (e.Result != null)
				{
					// The result pairs the case list with the API ping; a null list marks a load
					// error.
					var result = ((KeyValuePair<IEnumerable<SfdcCase>, SfdcApiResultPing>) e.Result);
					_SfdcApiResultPing = result.Value;
					// Sends now if the page is visible; otherwise View_IsVisibleChanged sends it
					// later.
					SendPing();
					if (result.Key == null)
					{
						CaseLoadError = true;
					}
					else
					{
						cases.AddRange(result.Key);
					}
				}
				if (!CaseLoadError)
				{
					using (App.Current.Sdb.OpenDb())
					{
						foreach (var @case in cases)
						{
							var c=new CaseInfo(@case);
							AllCases.Add(c);
							if (!String.IsNullOrEmpty(c.ProductFamily))
							{
								families.Add(c.ProductFamily);
								productNames.Add(c.Product??"");
							}
						}
					}
					// Shared MFT numbers that already appear among the SFDC cases are removed from
					// Parent.MftCases itself, and the rest are added as placeholders, so each
					// number is listed once as far as CaseNumberInfo equality matches them.
					if (Parent.MftCases != null)
					{
						foreach (var cs in AllCases)
						{
							if (cs.CaseNumberInfo != null)
							{
								Parent.MftCases.Remove(cs.CaseNumberInfo);
							}
						}
						foreach (var cnum in Parent.MftCases)
						{
							AllCases.Add(new CaseInfo(cnum));
						}
					}
				}
			}
			// Runs after a load error too. With empty sets, only entries without a family mapping
			// stay in the filter.
			SetProductNames(families, productNames);
			FilterCases();
			View.CaseList.SortBy(View.CaseColumn, GridViewColumnLT.SortOrder.Descending);
			// After the descending sort by case column, the first row is selected, which enables
			// Next through the constructor's binding.
			View.CaseList.SelectedIndex = 0;
			// After an error CasesLoaded stays false, so the next LoadCases fetches again.
			if (!CaseLoadError)
			{
				CasesLoaded = true;
				View.CaseList.Focus();
				Keyboard.Focus(View.CaseList);
			}
		}

		public bool CasesLoaded
		{
			get { return _CasesLoaded; }
			set
			{
				_CasesLoaded = value;
				// Only true clears LoadingCases; setting false leaves it unchanged.
				if (value)
				{
					LoadingCases = false;
				}
				OnPropertyChanged("CasesLoaded");
			}
		}

		[DependsOn("CasesLoaded")]
		public bool CasesEmpty
		{
			// True only after a successful load whose filtered list is empty.
			get { return CasesLoaded && (Cases == null || Cases.Count == 0); }
		}

		public bool LoadingCases
		{
			get { return _LoadingCases; }
			set
			{
				_LoadingCases = value;
				OnPropertyChanged("LoadingCases");
			}
		}

		public bool CaseLoadError
		{
			get { return _CaseLoadError; }
			set
			{
				_CaseLoadError = value;
				if (value)
				{
					LoadingCases = false;
				}
				OnPropertyChanged("CaseLoadError");
			}
		}

		public ICommand NextCmd
		{
			get
			{
				return new RelayCommand(o =>
				{
					// The selected row goes to the confirm page; any rejection text from SetCase
					// is written to this page's ErrorText.
					var @case = View.CaseList.SelectedItem as CaseInfo;
					Parent.View.ConfirmCasePage.ViewModel.SetCase(@case);

					Parent.CurrentPage = SfdcUploadVM.Page.ConfirmCase;
				});
			}
		}

		public ICommand BackCmd
		{
			get { return new RelayCommand(o =>
			{
				Parent.CurrentPage = SfdcUploadVM.Page.Choice;
			}); }
		}

		public bool ShowBackButton
		{
			// False while no parent is assigned yet.
			get { return Parent != null && Parent.LoginType.IsSFDC(); }
		}

		public ICommand CaseNotListedCmd
		{
			get
			{
				return new RelayCommand(o =>
				{
					Parent.CurrentPage = SfdcUploadVM.Page.CaseByNumber;
				});
			}
		}

		private void SendPing()
		{
			// Sends only when the page is visible, no ping has gone out, and a ping is waiting.
			if (!View.IsVisible)
				return;
			if (_PingSent)
				return;
			// Interlocked.Exchange takes the ping and clears the field in one step, so a pending
			// ping is sent at most once.
			SfdcApiResultPing sfdcApiResultPing = Interlocked.Exchange(ref _SfdcApiResultPing, null);
			if (sfdcApiResultPing==null)
				return;
			_PingSent = true;
			View.IsVisibleChanged -= View_IsVisibleChanged;
			sfdcApiResultPing.Send();
		}

		/// <summary>Selects the product filter entry with that label id, when the list has it.</summary>
		private void TrySelect(string ltid)
		{
			int index = IndexOfLtId(ProductNames, ltid);
			if (index >= 0)
				SelectedProduct = index;
		}
	}
}
