/*
 * Abstract base for a scan results view with a button bar and a selectable item list. On load,
 * AddButtons builds the Filter, Insight and, if allowed, Copy buttons once. If the view is
 * visible, the list is then filled from the subclass's CreateDisplayList, and the buttons' enabled
 * state is set from whether any item is selected. Subclasses supply the list and the filter
 * action.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3{
	#region SMRUiScanExVM
	[Localize]
	public abstract class SMRUiScanExVM:UserControlViewModel<SMRUiScanEx>{
		protected abstract System.Collections.Generic.List<SmrItem> CreateDisplayList (bool isLoadedEvent);
		public abstract void FilterClick (object		sender,EventArgs	e);
		protected IsVisibleCmdType	IsVisibleCmd			{get;set;}
		protected SmrItemFilters	SmrItemFilters			{get;set;}
		public virtual bool			IsVisibleDefinitions	{get{return false;}}
		public virtual bool			IsVisibleCopyButton		{get{return false;}}
		public virtual bool			IsVisibleCancelButton	{get{return false;}}
		public virtual bool			IsVisibleRemoveButton	{get{return false;}}
		public virtual bool			IsDisplayedDefintions	{get{return false;}}
		[Localize]
		public ObservableCollection<SmrItem>	SmrItemList				{get;private set;}
		/// <summary>
		/// Reads Count directly, so it needs DisplaySmrItemList to have set the list first.
		/// </summary>
		public bool						IsSmrItemListDisplayed	{get{return SmrItemList.Count>0;}}
		[Localize]
		public System.Collections.Generic.List<MapHeaderProperty>	MapHeaderProperties		{get;private set;}
		/// <summary>
		/// Item checkboxes appear only when a copy or remove action exists.
		/// </summary>
		public bool						IsCheckboxDisplayed		{get{return ((IsVisibleCopyButton)||(IsVisibleRemoveButton));}}
		public bool						AreAnyItemsChecked		{
			get	{
				if(SmrItemList!=null){ // can be null in Designer
					foreach(SmrItem i in SmrItemList){if(i.IsSelected){return true;}}
				}
				return false;
			}
		}
		[Localize]
		public ObservableCollection<ScanExButton>	ButtonList		{get;set;}
		public LtString			DefinitionsStr		{get;set;}
		public LtString			ToolTipStr		{get;set;}
		public LtString			NoFilesPresentStr	{get;set;}

		public SMRUiScanExVM (SMRUiScanEx SMRUiScanEx):base(SMRUiScanEx){
			DefinitionsStr	="Definitions_LT";
			ToolTipStr		="ClickForMoreInformation_LT";
			NoFilesPresentStr="NoFilesMatchFilter_LT";
			Loaded+=new ViewModel.ViewModelEventHandler(SMRUiScanExVM_Loaded);
			SmrItemFilters		=new SmrItemFilters();
			MapHeaderProperties	=new System.Collections.Generic.List<MapHeaderProperty>();
		}

		private void SMRUiScanExVM_Loaded (object sender,object eventArgs){
			(eventArgs as RoutedEventArgs).Handled=true;
			// Buttons must exist before SmrItemCheck, which walks ButtonList.
			AddButtons();
			if(View.Visibility==Visibility.Visible){
				// Passing true lets a subclass return its cached list instead of querying again.
				DisplaySmrItemList(true);
				SmrItemCheck(); // Once all of the items are in the grid the enabled state of the buttons is set
			}
		}

		void AddButtons (){
			// Loaded can fire more than once; this check keeps the buttons from being added twice.
			if(ButtonList==null){
				ButtonList=new ObservableCollection<ScanExButton>();
				ButtonList.Add(new ScanExButtonFilter	(FilterClick));
				ButtonList.Add(new ScanExButtonInsight	(InsightClicked));
				// The virtual property is read here, after the subclass constructor has run, so a
				// subclass field set there is already in place.
				if(IsVisibleCopyButton){
					ButtonList.Add(new ScanExButtonCopy(ButtonCopy));
				}
				UpdateIsoText();
				OnPropertyChanged("ButtonList");
			}
		}

		internal void DisplaySmrItemList(bool isLoadedEvent){
			SmrItemList=new ObservableCollection<SmrItem>(CreateDisplayList(isLoadedEvent));
			// UpdateIsoText is skipped when App.Current is null, the case the Lpa subclass also
			// guards for.
			if(App.Current!=null){UpdateIsoText();}
			OnPropertyChanged("SmrItemList");
			OnPropertyChanged("IsSmrItemListDisplayed");
		}

		protected void CreateHeader(){
		}

		public void AllRiskCheckClicked (bool isChecked){
			foreach(SmrItem i in SmrItemList){i.IsSelected=isChecked;}
			SmrItemCheck();
		}

		public void SmrItemCheck(){
			bool isChecked=AreAnyItemsChecked;
			// The same flag is passed to each button's SetEnabled, Filter and Insight included.
			foreach(ScanExButton b in ButtonList){b.SetEnabled(isChecked);}
		}

		public void ButtonCopy (object sender,EventArgs e){
			LtString stringTitle=null;
			using (var dbLang=App.Current.OpenDbLang()){
				stringTitle=new LtString("SelectFolderCopiedTo_LT",App.Current.Iso,dbLang);
			}
			var dir=SdFolderBrowserDialog.ShowDialog(stringTitle.Text);
			// Nothing is copied if the dialog returns an empty path or the folder cannot be
			// created; CopyItems receives the whole displayed list with the Lpa copy type.
			if(	!String.IsNullOrEmpty(dir)&&Alvovio.Diag.Framework.Win.SdPath.CreateDirPath(dir)){
				var results=new CopyFiles().CopyItems(dir,this.SmrItemList,Alvovio.Diag.Reporting.UiActionCopy.CopyType.Lpa);
				var copyResultVM=new CopyResultVM(results); copyResultVM.ShowDialog();
			}
		}

		public void InsightClicked (object sender,EventArgs e){
			var insightScanVM=new InsightScanVM(SmrItemList); insightScanVM.ShowDialog();
		}

		void ListViewColumnHeaderClickedHandler(){
		}

		public enum IsVisibleCmdType{None,Copy}
	#endregion SMRUiScanExVM
	}//class SMRUiScanExVM
}//namespace Alvovio.Diag.Ui.Net3
