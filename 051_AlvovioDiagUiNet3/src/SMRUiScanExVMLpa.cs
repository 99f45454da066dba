/*
 * Lpa variant of the scan results view: it lists LP file records through the shared filters, opens
 * the filter dialog with score fields shown, and can stage files for submission.
 * DisplayFilesToSubmit loads records with status 5, ordered by score, as selected items, then
 * starts a background worker that sleeps briefly. Its completion handler, raised through the
 * synchronization context current at RunWorkerAsync, reselects every item and opens the copy
 * dialog.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3{
	#region SMRUiScanExVMLpa
	[Localize]
	class SMRUiScanExVMLpa:SMRUiScanExVM{
		BackgroundWorker	_Bw;
		List<SmrItem>	_SmrItemList;
		bool _IsVisibleCopyButton;
		public override bool			IsVisibleCopyButton	{get{return _IsVisibleCopyButton;}}

		public SMRUiScanExVMLpa (SMRUiScanEx SMRUiScanEx):base(SMRUiScanEx){
			// Copy is offered without an App instance or when the original file name is empty.
			_IsVisibleCopyButton=(App.Current==null)||String.IsNullOrEmpty(App.Current.Sdb.FileNameOriginal);
			SMRUiScanEx.CreateGridViewHeaders(SMRUiScanEx.HeaderType.LpaCopy);
			SmrItemFilters			.SetMinMax();
			_Bw	=new BackgroundWorker();
			_Bw.RunWorkerCompleted	+=new RunWorkerCompletedEventHandler(CopyTimerDone);
			_Bw.DoWork				+=new DoWorkEventHandler(CopyTimerWait);
		}

		protected override System.Collections.Generic.List<SmrItem> CreateDisplayList(bool isLoadedEvent){
			if((isLoadedEvent)&&(_SmrItemList!=null)){return _SmrItemList;}
			_SmrItemList=new System.Collections.Generic.List<SmrItem>();
			SmrItemFilters.ResetFilterCounts();
			if(App.Current!=null	){
				using (var db=App.Current.Sdb.OpenDb()){
					foreach(var smrLpFile in SmrLpFile.LookupListSorted(db)){
						SmrItemFilters.AddFilterCounts(smrLpFile.FileType,smrLpFile.Status);
						if(SmrItemFilters.IsSmrProgramDisplayed(smrLpFile)){
							_SmrItemList.Add(new LpSmrItem(smrLpFile));
						}
					}
				} // using
			}
			return _SmrItemList;
		}

		public override void FilterClick (object sender,EventArgs e){
			var smrUiFilterVM=new SMRUiFilterViewModel(SmrItemFilters,true);
			var result=smrUiFilterVM.ShowDialog();
			// Only a true result rebuilds the list, passing false so the cached list is bypassed.
			if((result.GetValueOrDefault())&&(result.HasValue)){DisplaySmrItemList(false);}
		}

		public void DisplayFilesToSubmit (System.Windows.Controls.TabControl parent){
			// Refilling the cached list in place lets DisplaySmrItemList(true) below return it
			// instead of querying again; it needs CreateDisplayList to have run first.
			_SmrItemList.Clear();
			using(var db=App.Current.Sdb.OpenDb()){
				var sql=new Sql(db,SmrLpFileTbl.ToString());
				sql.AddOrderBy(SmrLpFileTbl.Score_LTH, Sql.OrderBy.LongToShortDeafault);
				sql.Where.And(SmrLpFileTbl.StatusI,SqlWhere.Operator.EQUAL,5);
				try{
					foreach(var file in SmrLpFile.LookupList(sql)){
						_SmrItemList.Add(new LpSmrItem(file,true){IsSelected=true});
					}
				}catch(Exception){}
			}
			DisplaySmrItemList(true);
			SmrItemCheck();
			_Bw.RunWorkerAsync();
		}

		void CopyTimerDone(object sender,RunWorkerCompletedEventArgs e){
			foreach(var item in SmrItemList){item.IsSelected=true;}
			ButtonCopy(null,null);
		}

		void CopyTimerWait(object sender,DoWorkEventArgs e){
			Thread.Sleep(5);
		}
	#endregion SMRUiScanExVMLpa
	}//class SMRUiScanExVMLpa
}//namespace Alvovio.Diag.Ui.Net3
