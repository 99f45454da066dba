/*
 * Backs the filter dialog by working directly on the SmrItemFilters it is given: the All, Between
 * and score properties read and write that object, and the type and result lists are new lists
 * holding the same entries, so selections made in the dialog land on the caller's filters. The
 * constructor hands each list to the view model of the window's matching embedded filter list
 * control, reached through Control.
 */
using System.Collections.Generic;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui.Net3{
	[Localize]
	class SMRUiFilterViewModel:WindowViewModel<SMRUiFilter>{
		SmrItemFilters						_SmrItemFilters;
		List<SmrItemFilter>	_TypeList;
		public List<SmrItemFilter>	ResultsList		{get;set;}
		public bool						IsScoreVisible	{get;set;}
		public bool IsAllChecked		{get{return _SmrItemFilters.IsAllChecked;}set{_SmrItemFilters.IsAllChecked=value;}}
		public bool IsBetweenChecked	{get{return _SmrItemFilters.IsBetweenChecked;}set{_SmrItemFilters.IsBetweenChecked=value;}}
		public int ScoreMin				{get{return _SmrItemFilters.ScoreMin;}set{_SmrItemFilters.ScoreMin=value;}}
		public int ScoreMax				{get{return _SmrItemFilters.ScoreMax;}set{_SmrItemFilters.ScoreMax=value;}}
		public List<SmrItemFilter> TypeList	{get{return _TypeList;}set{_TypeList=value;}}
		public LtString	TitleStr		{get;set;}
		public LtString TypeStr		{get;set;}
		public LtString ScoreStr		{get;set;}
		public LtString StatusStr		{get;set;}
		public LtString AllStr		{get;set;}
		public LtString BetweenStr	{get;set;}
		public LtString OkStr			{get;set;}
		public LtString CancelStr	{get;set;}

		/// <summary>
		/// isScoreVisible is false when opened from SMRUiScanViewModelBase.FilterClick and true
		/// from SMRUiScanExVMLpa.FilterClick.
		/// </summary>
		internal SMRUiFilterViewModel(SmrItemFilters smrItemFilters,bool isScoreVisible){
			TitleStr			="FilterDisplay_LT";	TypeStr				="Type_LT";
			ScoreStr				="Score_LT";			StatusStr			="Status_LT";
			AllStr				="All_LT";				BetweenStr			="Between_LT";
			OkStr				="Ok_LT";				CancelStr			="Cancel_LT";
			_SmrItemFilters		=smrItemFilters;
			IsScoreVisible		=isScoreVisible;
			CreateTypeList(smrItemFilters);
			CreateResultsList(smrItemFilters);
		}

		private void CreateTypeList(SmrItemFilters smrItemFilters){
			TypeList=new List<SmrItemFilter>();
			// Copying gives the dialog its own collection while leaving the source list unchanged.
			foreach(var item in smrItemFilters.ProgramFilterList){TypeList.Add(item);}
			((Control as SMRUiFilter).DisplayTypeList.DataContext as SMRUiFilterListViewModel).SetList(TypeList);
		}

		private void CreateResultsList(SmrItemFilters smrItemFilters){
			ResultsList=new List<SmrItemFilter>();
			foreach(var item in smrItemFilters.ResultFilterList){ResultsList.Add(item);}
			((Control as SMRUiFilter).StatusTypeList.DataContext as SMRUiFilterListViewModel).SetList(ResultsList);
		}
	}//class SMRUiFilterViewModel
}
