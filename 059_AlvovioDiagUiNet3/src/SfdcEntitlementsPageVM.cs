/*
 * View model for the entitlement selection page: it loads entitlements through a background
 * worker, wraps each one in EntitlementInfo and shows a subset filtered by product and then
 * sorted. When loading finishes, AddEntitlements rebuilds AllEntitlements, narrows the product
 * filter through SetProductNames, then runs FilterEntitlements and SortEntitlements. Changing
 * SelectedProduct runs FilterEntitlements again, which rebuilds Entitlements from AllEntitlements
 * and restores the selection by id through AutoselectEntitlement. SelectedEntitlementIndex puts
 * the chosen entry into the details panel, and NextCmd passes that panel's entry to the
 * create-case page.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Sfdc;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3.SfdcWidgets;

namespace Alvovio.Diag.Ui.Net3
{
	[Localize]
	public partial class SfdcEntitlementsPageVM : SfdcSessionViewModel<SfdcEntitlementsPage>
	{
		/// <summary>
		/// Display wrapper for one entitlement: most properties pass straight through to
		/// SfdcEntitlement, and the flags below are set by FilterEntitlements and read by the sort
		/// comparer.
		/// </summary>
		public class EntitlementInfo
		{
			public EntitlementInfo()
			{
				SfdcEntitlement = new EntitlementWithProducts();
				ProductFamilies = new List<string>();
			}

			/// <summary>
			/// Flattens the product details into distinct product names and families. A null name
			/// or family becomes an empty string, so "" can appear once in each list; with no
			/// product details both lists are empty.
			/// </summary>
			public EntitlementInfo(EntitlementWithProducts sfdc_entitlement)
			{
				SfdcEntitlement = sfdc_entitlement;
				var pfs = new Set<string>();
				var pns = new Set<string>();
				if (sfdc_entitlement.ProductDetails != null)
					foreach (var pd in sfdc_entitlement.ProductDetails)
					{
						pns.Add(pd.Name ?? "");
						pfs.Add((pd.Product_Family__c ?? ""));
					}
				ProductFamilies = new List<string>(pfs);
				ProductNames = new List<string>(pns);
			}

			public string Id { get { return SfdcEntitlement.Id; } }
			public string AccountId { get { return SfdcEntitlement.AccountId; } }
			public string Type { get { return SfdcEntitlement.Type; } }

			public string EntitlementName { get { return SfdcEntitlement.Name; } }
			public string Address { get { return SfdcEntitlement.InstalledAtAddress; } }
			public string ProductName { get { return SfdcEntitlement.EntitlementDescription; } }

			/// <summary>
			/// Formatted with the current culture's short date pattern.
			/// </summary>
			public string StartDate { get { return SfdcEntitlement.StartDate.ToShortDateString(); } }
			public string EndDate { get { return SfdcEntitlement.EndDate.ToShortDateString(); } }
			public List<string> ProductFamilies { get; set; }
			public List<string> ProductNames {get; set;}

			/// <summary>
			/// Computed once per entry in FilterEntitlements; IsProcessed stops them from being
			/// recomputed.
			/// </summary>
			internal bool IsScannedProduct { get; set; }
			internal bool IsScannedProductFamily { get; set; }
			internal bool IsBCS { get; set; }
			internal bool IsProcessed { get; set; }

			/// <summary>
			/// An entry counts as cloud when its Id is null or empty.
			/// </summary>
			internal bool IsCloudEntitlement { get { return (string.IsNullOrEmpty(SfdcEntitlement.Id)); } }
			public string CompanyName {get { return SfdcEntitlement.AccountName; } }

			public EntitlementWithProducts SfdcEntitlement { get; set; }
		}

		/// <summary>
		/// Every loaded entitlement; Entitlements holds the ones that pass the current product
		/// filter.
		/// </summary>
		readonly ObservableCollection<EntitlementInfo> _AllEntitlements = new ObservableCollection<EntitlementInfo>();
		public ObservableCollection<EntitlementInfo> AllEntitlements { get { return _AllEntitlements; } }


		readonly ObservableCollection<EntitlementInfo> _Entitlements = new ObservableCollection<EntitlementInfo>();
		public ObservableCollection<EntitlementInfo> Entitlements { get { return _Entitlements; } }

		/// <summary>
		/// Entries of the product filter; SelectedProduct is an index into this list.
		/// </summary>
		[Localize]
		public ObservableCollection<LtString> ProductNames { get; set; }

		public override SfdcUploadVM.Page PageId { get { return SfdcUploadVM.Page.Entitlements; } }

		int _SelectedProduct = 0;
		public int SelectedProduct
		{
			get
			{
				return _SelectedProduct;
			}
			// Filters before notifying, so bindings see the new Entitlements contents; the value
			// must be a valid index into ProductNames because FilterEntitlements reads
			// ProductNames[value].
			set
			{
				_SelectedProduct = value;
				FilterEntitlements();
				OnPropertyChanged("SelectedProduct");
			}
		}

		int _SelectedEntitlementIndex = -1;
		public int SelectedEntitlementIndex
		{
			get
			{
				return _SelectedEntitlementIndex;
			}
			// A negative value clears the selection but leaves the details panel on its previous
			// entry; a non-negative value must be within Entitlements.
			set 
			{ 
				_SelectedEntitlementIndex = value;
				if (value >= 0)
					View.EntitlementDetails.DataContext = Entitlements[value];
				OnPropertyChanged("SelectedEntitlementIndex"); 
			}
		}

		/// <summary>
		/// DependsOn raises this again whenever SelectedEntitlementIndex changes; the Next button's
		/// Enabled property is bound to it.
		/// </summary>
		[DependsOn("SelectedEntitlementIndex")]
		public bool IsEntitlementSelected
		{
			get { return _SelectedEntitlementIndex != -1; }
		}

		double _LoadProgress = 0;

		public double LoadProgress
		{
			get
			{
				return _LoadProgress;
			}

			set
			{
				_LoadProgress = value;
				OnPropertyChanged("LoadProgress");
			}
		}

		/// <summary>
		/// Shown while progress is non-zero; 0 hides the indicator.
		/// </summary>
		[DependsOn("LoadProgress")]
		public bool LoadProgressVisible
		{
			get
			{
				return (LoadProgress != 0);
			}
		}

		#region Sorting

		// Helpers used by SortEntitlements()
		private bool CompareRef(ref int result, object a, object b)
		{
			// If the values are ref-equal, then the result is zero; return false to break comparing additional sort descriptions.
			// If the values are a null-ref, then null will compare lower than non-null.
			// If the values are b null-ref, then null will compare lower than non-null.

			if (object.ReferenceEquals(a, b))
			{
				result = 0;
				return false;
			}
			else if (a == null)
				result = -1;
			else if (b == null)
				result = 1;
			// True means a and b are still tied and the next key must decide; a single null side
			// has already set the result.
			return result == 0;
		}

		/// <summary>
		/// Each Compare helper writes result and returns true only on a tie, so the &amp;&amp;
		/// chain in SortEntitlements stops at the first key that decides. Here true sorts before
		/// false; equal flags leave result at 0.
		/// </summary>
		private bool CompareBool(ref int result, bool a, bool b)
		{
			// If only a is true, then true will compare lower than false.
			if (a && !b)
				result = -1;
			// If only b is true, then true will compare lower than false.
			if (b && !a)
				result = 1;
			return result == 0;
		}

		/// <summary>
		/// string.CompareTo compares using the current culture.
		/// </summary>
		private bool CompareString(ref int result, string a, string b)
		{
			// Null compares as empty.
			result = (a ?? "").CompareTo(b ?? "");
			return result == 0;
		}

		/// <summary>
		/// Order: BCS entries first, then Type alphabetically, then entries with a scanned product,
		/// then with a scanned family, then by name. Example: a is BCS with Type "X", b is not BCS
		/// with Type "A"; CompareBool sets -1 and the chain stops, so a comes first despite its
		/// Type.
		/// </summary>
		private void SortEntitlements()
		{
			Entitlements.Sort(
				(a, b) =>
				{
				int result = 0;

				//Sorting by BCS first, then by type, scanned product, scanned product family and name
				if (CompareRef(ref result, a, b) &&
					CompareBool(ref result, a.IsBCS, b.IsBCS) &&
					CompareString(ref result, a.Type, b.Type) &&
					CompareBool(ref result, a.IsScannedProduct, b.IsScannedProduct) &&
					CompareBool(ref result, a.IsScannedProductFamily, b.IsScannedProductFamily))
				{
					// Last key; its result is returned whether or not the names tie.
					CompareString(ref result, a.EntitlementName, b.EntitlementName);
				}
				return result;
				}
			);
		}
		#endregion

		/// <summary>
		/// Rebuilds Entitlements for the family behind the selected product entry, and sets each
		/// entry's flags the first time that entry is seen.
		/// </summary>
		private void FilterEntitlements()
		{
			// Find the family.
			String family = Parent.GetFamilyForLTID(ProductNames[SelectedProduct].Id);
			
			// Remember the currently-selected entitlement (by id).
			// Careful; we select by index in the pipeline, but the
			// index of the selected entitlement by index may not exist
			// anymore by the time we're done.
			string selected_entitlement_id = null;
			
			// The bounds check guards against an index left over from the previous contents.
			if (SelectedEntitlementIndex >= 0 && SelectedEntitlementIndex < Entitlements.Count)
				selected_entitlement_id = Entitlements[SelectedEntitlementIndex].Id;
			
			// Keep only the entitlements of the selected family.
			Entitlements.Clear();
			foreach (EntitlementInfo ei in AllEntitlements)
			{
				// Flags are taken from Parent's scanned sets at first filtering and then kept.
				if (!ei.IsProcessed)
				{
					ei.IsScannedProduct = Parent.ScannedSfdcProducts.ContainsAny(ei.ProductNames);
					ei.IsScannedProductFamily = Parent.ScannedFamilies.ContainsAny(ei.ProductFamilies);
					// A case-sensitive substring match on Type; a null Type is never BCS.
					ei.IsBCS = (ei.Type != null) && ((ei.Type.Contains("Business Critical") || ei.Type.Contains("BCS")));
					ei.IsProcessed = true;
				}
				// Two pseudo-family names select by scan flags instead of by product family. Any
				// other name must appear in the entry's ProductFamilies, and a null family lets
				// every entry through.
				switch (family ?? "")
				{
					case "ScannedFamilies":
						if (ei.IsScannedProductFamily)
							Entitlements.Add(ei);
						break;
					case "Scanned":
						if (ei.IsScannedProduct)
							Entitlements.Add(ei);
						break;
					default:
						if (family == null || ei.ProductFamilies.Contains(family))
							Entitlements.Add(ei);
						break;
				}
			}

			// Find the previously selected entitlement (by id).
			AutoselectEntitlement(selected_entitlement_id);
		}

		/// <summary>
		/// Autoselect the entitlement with the given id, or the first available entry if not found.
		/// </summary>
		/// <param name="id">The id of the entitlement to select.</param>
		private void AutoselectEntitlement(String id)
		{
			if (Entitlements.Count > 0)
			{
				// Index 0 is the fallback, so the search starts at 1. Example: ids A, B, C with id
				// "C" gives 2, and id "X" gives 0. A null id matches the first entry from index 1
				// whose Id is null.
				int new_selected_entitlement = 0;
				for (int entitlement_index = 1; entitlement_index < Entitlements.Count; entitlement_index++)
				{
					if (id == Entitlements[entitlement_index].Id)
					{
						new_selected_entitlement = entitlement_index;
						break;
					}
					
				}
				SelectedEntitlementIndex = new_selected_entitlement;

			}
			else
			{
				// -1 disables Next through IsEntitlementSelected.
				SelectedEntitlementIndex = -1;
			}
		}
		
		public SfdcEntitlementsPageVM(SfdcEntitlementsPage view)
			: base(view)
		{
			// The Loaded handler fills the product list. Back and Next are built here, and Next is
			// the default button, enabled only while IsEntitlementSelected is true.
			this.Loaded += new ViewModelEventHandler(SfdcEntitlementsPageVM_Loaded);
			var nextButton =
				new ButtonItem()
				{
					Label = "Next_LT",
					Command = NextCmd,
					Default = true
				};
			BindingOperations.SetBinding(nextButton, ButtonItem.EnabledProperty,
				new System.Windows.Data.Binding("IsEntitlementSelected") { Source = this });
			_Buttons = new ButtonItem[] { new SecondaryButtonItem
										{
											Label = "Back_LT",
											Command = BackCmd
										},
										  nextButton };            
		}

		private void SfdcEntitlementsPageVM_Loaded(object sender, object eventArgs)
		{
			SetProductNames();
		}

		private void SetProductNames(Set<string> detected_products = null,
			Set<string> detected_product_names = null)
		{
			// Called with no arguments, the filter offers every entry of Parent.ProductFamilies.
			// With detected sets both arguments are needed: an entry stays if its family is null
			// or was found among the loaded entitlements, and the pseudo-families are added when a
			// detected family or product name was scanned.
			if (detected_products != null)
			{
				string current_selection = null;
				try
				{
					current_selection = ProductNames[SelectedProduct].Id;
				}
				catch { }

				if (detected_products.ContainsAny(Parent.ScannedFamilies))
				{
					detected_products.Add("ScannedFamilies");
				}

				if (detected_product_names.ContainsAny(Parent.ScannedSfdcProducts))
				{
					detected_products.Add("Scanned");
				}

				ProductNames = new ObservableCollection<LtString>();
				foreach (LtString name in Parent.ProductFamilies)
				{
					string family_name = Parent.GetFamilyForLTID(name.Id);
					if ((family_name == null) ||
						(detected_products.Contains(family_name)))
						ProductNames.Add(name);
				}
			}
			else
				ProductNames = new ObservableCollection<LtString>(Parent.ProductFamilies);
			UpdateIsoText();
			// Sorted by display text, comparing with the current culture.
			ProductNames.Sort((a,b) => { 
				return (a.Text.CompareTo(b.Text)); 
			} );  

			// Selecting here goes through the SelectedProduct setter, which filters again; if no
			// such entry exists, SelectedProduct keeps its old index.
			TrySelect("AnyProduct_LT");
		}

		internal void LoadEntitlements()
		{
			// Resetting the flag keeps EntitlementsEmpty false during the load. The worker gets
			// GetEntitlements as the work, AddEntitlements for completion and LoadProgressChanged
			// for progress.
			EntitlementsLoaded = false;
			AllEntitlements.Clear();
			_Worker = new SfdcBackgroundWorker(Parent.SfdcSession).Do(GetEntitlements, AddEntitlements, LoadProgressChanged);
		}

		private void LoadProgressChanged(ProgressChangedEventArgs e)
		{
			LoadProgress = e.ProgressPercentage;
		}

		private object GetEntitlements(SfdcBackgroundWorker bw)
		{
			return bw.SfdcSession.GetAllEntitlements(bw);
		}

		private void AddEntitlements(RunWorkerCompletedEventArgs e)
		{
			// A cancelled load logs out and closes the window instead of showing an empty list.
			if (e.Cancelled)
			{
				Parent.LogoutCloseWindow();
				return;
			}

			var productFamilies = new Set<string>();
			var productNames = new Set<string>();

			AllEntitlements.Clear();
			// A result of any other type leaves AllEntitlements empty, and the page then reports
			// no entitlements.
			if (e.Result is IEnumerable<EntitlementWithProducts>)
			{
				foreach (EntitlementWithProducts e_inc in (IEnumerable<EntitlementWithProducts>)e.Result)
				{
					EntitlementInfo ei = new EntitlementInfo(e_inc);
					AllEntitlements.Add(ei);
					if (ei.ProductFamilies != null)
					{
						foreach (string product_family in ei.ProductFamilies)
						{
							// The empty strings that stand for missing families and names are left
							// out of the detected sets.
							if (!string.IsNullOrEmpty(product_family))
							{
								productFamilies.Add(product_family);
							}
						}
						foreach (string product_name in ei.ProductNames)
						{
							if (!string.IsNullOrEmpty(product_name))
							{
								productNames.Add(product_name);
							}
						}
					}
				}
			}

			// SetProductNames may already have filtered through TrySelect; this explicit
			// FilterEntitlements also covers the case where no "AnyProduct_LT" entry exists.
			SetProductNames(productFamilies, productNames);
			View.EntitlementList.ClearSort();
			
			FilterEntitlements();
			// Sorting comes after filtering because FilterEntitlements rebuilds Entitlements in
			// AllEntitlements order.
			SortEntitlements();
			EntitlementsLoaded = true;
			// Selects the first row of the list view and gives that view keyboard focus.
			if (Entitlements.Count > 0)
			{
				View.EntitlementList.SelectedIndex = 0;
				View.EntitlementList.Focus();
				Keyboard.Focus(View.EntitlementList);
			}
		}

		bool _EntitlementsLoaded = false;
		public bool EntitlementsLoaded
		{
			get
			{
				return _EntitlementsLoaded;
			}
			set
			{
				_EntitlementsLoaded = value;
				OnPropertyChanged("EntitlementsLoaded");
			}
		}

		[DependsOn("EntitlementsLoaded")]
		public bool EntitlementsEmpty
		{
			get
			{
				// True only after a load has finished with nothing to show, so the empty message
				// stays hidden while loading.
				return ( EntitlementsLoaded && (Entitlements == null || Entitlements.Count == 0));
			}
		}

		#region Commands

		public System.Windows.Input.ICommand BackCmd
		{
			get
			{
				// Each getter returns a new RelayCommand; the buttons keep the instances captured
				// in the constructor.
				return new RelayCommand(o => { Parent.CurrentPage = SfdcUploadVM.Page.Choice; });
			}
		}

		public System.Windows.Input.ICommand NextCmd
		{
			get
			{
				return new RelayCommand(o =>
				{
					// Passes the entry shown in the details panel, which SelectedEntitlementIndex
					// set; a DataContext of any other type passes null.
					Parent.View.CreateCasePage.ViewModel.Entitlement = View.EntitlementDetails.DataContext as EntitlementInfo;
					Parent.CurrentPage = SfdcUploadVM.Page.CreateCase;
				});
			}
		}

		public System.Windows.Input.ICommand EntitlementNotListedCmd
		{
			get
			{
				return new RelayCommand(o => { Parent.CurrentPage = SfdcUploadVM.Page.NoEntitlements; });
			}
		}

		/// <summary>Selects the product filter entry with that label id, when the list has it.</summary>
		private void TrySelect(string ltid)
		{
			// IndexOfLtId returns a negative value when no entry carries that label id.
			int index = IndexOfLtId(ProductNames, ltid);
			if (index >= 0)
				SelectedProduct = index;
		}

		#endregion
	}

	
}
