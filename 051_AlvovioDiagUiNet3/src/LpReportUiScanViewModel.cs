/*
 * Builds the item list for an LP report scan view: it reads the sorted LP file records, counts
 * each record into the shared filters and keeps only those the filters allow, wrapping each as an
 * LpSmrItem.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3{
	public class LpReportUiScanViewModel:SMRUiScanViewModelBase{
		List<SmrItem>	_SmrItemList;
		bool _IsVisibleCopyButton;
		public override bool			IsVisibleCopyButton		{get{return _IsVisibleCopyButton;}}

		public LpReportUiScanViewModel (SMRUiScan sMRUiScan):base(sMRUiScan){
			_IsVisibleCopyButton=String.IsNullOrEmpty(App.Current.Sdb.FileNameOriginal);
			SmrItemCheck();
		}

		protected override List<SmrItem> CreateDisplayList(bool isLoadedEvent){
			// A loaded event reuses the cached list; any other call rebuilds both the list and the
			// filter counts.
			if((isLoadedEvent)&&(_SmrItemList!=null)){return _SmrItemList;}
			_SmrItemList=new List<SmrItem>();
			SmrItemFilters.ResetFilterCounts();
			using (var db=App.Current.Sdb.OpenDb()){
				foreach(var smrLPFile in SmrLpFile.LookupListSorted(db)){
					SmrItemFilters.AddFilterCounts(smrLPFile.FileType,smrLPFile.Status);
					if(SmrItemFilters.IsSmrProgramDisplayed(smrLPFile)){
						_SmrItemList.Add(new LpSmrItem(smrLPFile));
					}
				}
			} // using
			return _SmrItemList;
		}
	}
}
