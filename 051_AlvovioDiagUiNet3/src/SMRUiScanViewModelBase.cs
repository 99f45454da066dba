/*
 * Abstract base for the scan results view. It holds the localized labels and fills SmrItemList
 * from the subclass's CreateDisplayList when the view loads visibly or Display is called,
 * rebuilding it after an accepted filter dialog with score fields hidden. Selection changes only
 * raise a notification for AreAnyItemsChecked, which bindings re-read. ButtonCopy copies selected
 * items into a chosen folder, split into numbered group folders for long lists. DefinitionClick
 * shows the definition status in a message box.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3{
	[Localize]
	public abstract class SMRUiScanViewModelBase:UserControlViewModel<SMRUiScan>{
		private LtString			_DefStatus;
		protected abstract System.Collections.Generic.List<SmrItem> CreateDisplayList (bool isLoadedEvent);
		protected SmrItemFilters		SmrItemFilters			{get;set;}
		public virtual bool			IsVisibleDefinitions	{get{return false;}}
		public virtual bool			IsVisibleCopyButton		{get{return false;}}
		public virtual bool			IsVisibleCancelButton	{get{return false;}}
		public virtual bool			IsVisibleRemoveButton	{get{return false;}}
		[Localize]
		public ObservableCollection<SmrItem>	SmrItemList				{get;private set;}
		public bool						IsSmrItemListDisplayed	{get{return SmrItemList.Count>0;}}
		public bool						IsCheckboxDisplayed		{get{return ((IsVisibleCopyButton)||(IsVisibleRemoveButton));}}
		public string					SMRDllVersion			{get{return GetSmrVersion.SmrDllVersion;}}
		/// <summary>
		/// Worked out on first read and cached for the life of the view model.
		/// </summary>
		public LtString	DefStatus{get{if(_DefStatus==null){_DefStatus=SpeStatus.DefStatusTypeSingleWord(new SpeStatus().DefStatus);}return _DefStatus;}}
		public bool						AreAnyItemsChecked		{
			get	{
				if(SmrItemList!=null){ // can be null in Designer
					foreach(SmrItem i in SmrItemList){if(i.IsSelected){return true;}}
				}
				return false;
			}
		}
		public LtString			ScanCompletedStr		{get;set;}
		public LtString			FilterDisplayStr		{get;set;}
		public LtString			DefinitionsStr			{get;set;}
		public LtString			SMRVersionStr			{get;set;}
		public LtString			RiskStr					{get;set;}
		public LtString			TypeStr					{get;set;}
		public LtString			StatusStr				{get;set;}
		public LtString			RecommendationStr		{get;set;}
		public LtString			CopyFilesStr			{get;set;}
		public LtString			DoneStr					{get;set;}
		public LtString			NoFilesPresentStr		{get;set;}

		public SMRUiScanViewModelBase (SMRUiScan sMRUiScan):base(sMRUiScan){
			Init();
			Loaded+=new ViewModel.ViewModelEventHandler(SMRUiScanViewModelBase_Loaded);
			SmrItemFilters		=new SmrItemFilters();
		}

		void Init(){
			ScanCompletedStr	="ScanCompleted_LT";
			FilterDisplayStr	="FilterDisplay_LT";
			DefinitionsStr		="Definitions_LT";
			SMRVersionStr		="SMRVersion_LT";
			RiskStr				="Risk_LT";
			TypeStr				="Type_LT";
			StatusStr			="Status_LT";
			RecommendationStr	="Recommendation_LT";
			CopyFilesStr		="CopyFiles_LT";
			DoneStr				="Done_LT";
			NoFilesPresentStr	="NoFilesMatchFilter_LT";
		}

		private void SMRUiScanViewModelBase_Loaded(object sender,object eventArgs){
			// Only a visible control fills its list on load.
			if((Control as SMRUiScan).Visibility==Visibility.Visible){Display();}
		}

		internal void Display(){
			// Passing true lets the subclass return a cached list.
			DisplaySmrItemList(true);
		}

		private void DisplaySmrItemList(bool isLoadedEvent){
			SmrItemList=new ObservableCollection<SmrItem>(CreateDisplayList(isLoadedEvent));
			UpdateIsoText();
			OnPropertyChanged("SmrItemList");
			OnPropertyChanged("IsSmrItemListDisplayed");
		}

		public void FilterClick(){
			var smrUiFilterVM=new SMRUiFilterViewModel(SmrItemFilters,false);
			var result=smrUiFilterVM.ShowDialog();
			if((result.GetValueOrDefault())&&(result.HasValue)){DisplaySmrItemList(false);}
		}

		/// <summary>
		/// Only raises the change notification; AreAnyItemsChecked is recomputed when bindings read
		/// it.
		/// </summary>
		public void SmrItemCheck(){
			OnPropertyChanged("AreAnyItemsChecked");
		}

		public void AllRiskCheckClicked (bool isChecked){
			foreach(SmrItem i in SmrItemList){i.IsSelected=isChecked;}
			SmrItemCheck();
		}

		public void ButtonCopy(){
			// Grouping depends on the total item count, not the selected count: with 9 or more
			// items, each copy goes to dir\GroupN, nine per folder, so 20 selected items land as 9
			// in Group1, 9 in Group2 and 2 in Group3. With 8 items or fewer, all go straight into
			// dir.
			const int filesPerFolder=9;
			var dir=SdFolderBrowserDialog.ShowDialog(Alvovio.Help.LtStringEx.Translate("SelectFolder_LT"));
			if(	!String.IsNullOrEmpty(dir)&&Alvovio.Diag.Framework.Win.SdPath.CreateDirPath(dir)){
				int groupCount=0;
				int c=1;
				foreach(SmrItem item in SmrItemList){
					// Unselected, already copied or non-copyable items are skipped and take no
					// group slot; this loop does not set IsCopied.
					if((item.IsSelected)&&(!item.IsCopied)&&(item.CanCopy)){
						string targetDir=dir;
						groupCount++;
						try{
							if(SmrItemList.Count>=filesPerFolder){
								targetDir=System.IO.Path.Combine(dir,"Group"+c);
								if(System.IO.Directory.Exists(targetDir)==false){System.IO.Directory.CreateDirectory(targetDir);}
							}
							// File.Copy without overwrite fails if the target exists; that error,
							// like any other, is shown and the loop goes on.
							System.IO.File.Copy(item.FilePath,System.IO.Path.Combine(targetDir,item.Name));
						}catch(System.Exception ex){
							SdMessageBox.Show(ex.Message,Alvovio.Help.LtStringEx.Translate("CopyFiles_LT"));
						}
						// Counted whether or not the copy succeeded, so a failed copy still
						// takes a slot in its group.
						if(groupCount%filesPerFolder==0){c++;}
					}
				}
			}
		}

		public void DefinitionClick(){
			var s=new System.Text.StringBuilder();
			// Every LtStringEx is translated with the same open language database, so the
			// translations must stay inside the using block.
			string iso=App.Current.Iso;
			LtStringEx defVersionStr=null;
			using(var dbLang=App.Current.OpenDbLang()){
				var defVersion=new SpeStatus().DefVersion;
				// An empty definition version picks the no-definitions text; otherwise the version
				// is passed into the message.
				defVersionStr=String.IsNullOrEmpty(defVersion)?new LtStringEx("NoScanDefs_LT"):new LtStringEx("ScanDefsDb_LT",defVersion);
				defVersionStr			.SetTranslation(iso,dbLang);
				s.AppendLine(defVersionStr			.Text);
				s.AppendLine("");
				var defTypeStr=new LtStringEx(SpeStatus.DefStatusTypeSentence(new SpeStatus().DefStatus));
				defTypeStr				.SetTranslation(iso,dbLang);
				s.AppendLine(defTypeStr				.Text);
				s.AppendLine("");
				defTypeStr				=new LtStringEx("NotProdDefs_LT");
				defTypeStr				.SetTranslation(iso,dbLang);
				s.AppendLine(defTypeStr				.Text);
				// The message box title comes from a separate key, not from the text shown.
				defTypeStr				=new LtStringEx("SyvenorSpeDefs_LT");
				defTypeStr				.SetTranslation(iso,dbLang);
				SdMessageBox.Show(s.ToString(),defTypeStr.Text);
			}//using
		}
	}//class SMRUiScanViewModelBase
}//namespace Alvovio.Diag.Ui.Net3
