/*
 * Holds the entries of one filter list: SetList wraps them in an observable collection, notifies
 * the view and works out IsAllChecked, and SetCheck selects or clears every entry at once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3{
	[Localize]
	class SMRUiFilterListViewModel:UserControlViewModel<SMRUiFilterList>{
		[Localize]
		public ObservableCollection<SmrItemFilter> 	List							{get;set;}
		public bool	IsAllChecked							{get;set;}

		public SMRUiFilterListViewModel(SMRUiFilterList SMRUiFilterList):base(SMRUiFilterList){
		}

		public void SetList(List<SmrItemFilter> list){
			List=new ObservableCollection<SmrItemFilter>(list);
			OnPropertyChanged("List");
			IsAllChecked=AreAllChecked();
			OnPropertyChanged("IsAllChecked");
			UpdateIsoText();
		}

		/// <summary>
		/// Needs SetList to have run first; it does not recompute IsAllChecked.
		/// </summary>
		internal void SetCheck (bool isChecked){
			foreach(var smrItemFilter in List){smrItemFilter.IsSelected=isChecked;}
		}

		private bool AreAllChecked(){
			// An empty list counts as all checked.
			foreach(var smrItemFilter in List){if(smrItemFilter.IsSelected==false){return false;}}
			return true;
		}
	}//class SMRUiFilterListViewModel
}
