/*
 * Drives the scanning page. When startup data collection signals completion, the scan is
 * configured on a background worker, and then either a threat scan runs first or script-engine
 * data collection starts directly. Every path ends in CloseScanDialog on a cancel, or in
 * OnScanComplete, which reports errors and then advances the dialog or releases a silent caller.
 * Progress messages feed two progress models and the taskbar bar. Cancelling only sets flags and
 * stops workers, and the pending callbacks then see canceled and close the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Framework.NativeApi;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
	[Localize]
	public class ScanningVM : ScanStepPageVM<Scanning>
	{
		/// <summary>
		/// Holds the initial label text until ConfirmCancel replaces it after a confirmed cancel.
		/// </summary>
		private string _LabelStr = "CollectingData_LT";
		private ProgressModel _OverallProgress = new ProgressModel();
		private ProgressModel _ScriptProgress = new ProgressModel();

		public override bool IsVisible
		{
			get { return true; }
		}

		protected override void OnCreated()
		{
			var a = View.TryFindResource("EllipsisAnimation") as Storyboard;
			a.Begin(View.Ellipsis);
		}

		/// <summary>
		/// Back and Next stay disabled for the whole scan; the page advances itself through
		/// ScanDialog.MoveNext in OnScanCompleteUi.
		/// </summary>
		public override bool IsBackAllowed
		{
			get { return false; }
		}

		public override bool IsNextAllowed
		{
			get { return false; }
		}

		public string LabelStr
		{
			get { return _LabelStr; }
			set
			{
				_LabelStr = value;
				OnPropertyChanged("LabelStr");
			}
		}

		#region Data Collection
		/// <summary>
		/// Runs the same chain without a user: OnLoaded is queued on a background worker and this
		/// call blocks until CloseScanDialog or OnScanComplete sets the event. A non-null
		/// _SilentDoneEvent is also what stops those methods from closing or advancing the UI.
		/// </summary>
		public override void RunSilent()
		{
			_SilentDoneEvent = new System.Threading.ManualResetEvent(false);
			SdBackgroundWorker.Do(new SdAction(OnLoaded), null);

			_SilentDoneEvent.WaitOne();
		}

		/// <summary>
		/// Start of the chain: OnPluginsLoaded runs only when InitialDataCollectionCompleted fires,
		/// and when BrileRoUi3.Current is null no subscription is made here.
		/// </summary>
		protected override void OnLoaded()
		{
			OverallProgress.Operation = "WaitingForPlugins_LT";
			// Created here and disposed in OnUnloaded, which also clears it; that is why later
			// users check it for null.
			_TaskbarProgress = new TaskbarProgressBase(GetParentWindowHandle());
			if (BrileRoUi3.Current != null) 
			{
				BrileRoUi3.Current.Startup.InitialDataCollectionCompleted.Subscribe(OnPluginsLoaded);
			}
		}
		
		protected override void OnUnloaded()
		{
			_TaskbarProgress.Dispose();
			_TaskbarProgress = null;
		}

		/// <summary>
		/// In silent mode this only releases RunSilent; otherwise it closes the scan dialog. The
		/// exiting flag, set through ConfirmExit, then also ends the application.
		/// </summary>
		private void CloseScanDialog()
		{
			if (_SilentDoneEvent != null)
			{
				_SilentDoneEvent.Set();
			}
			else
			{
				ScanDialog.Close(this);
			}

			if (exiting)
				ExitApp();
		}

		/// <summary>
		/// A cancel confirmed while plugins were loading is honoured here before any configuration
		/// work starts.
		/// </summary>
		private void OnPluginsLoaded(object sender, EventArgs e)
		{
			if (canceled)
			{
				CloseScanDialog();
				return;
			}

			OverallProgress.Operation = "ConfiguringScan_LT";
			_BackgroundWorker = SdBackgroundWorker.Do<bool>(ScanDialog.ConfigureScan, OnScanConfigured, null);
		}

		private void OnScanConfigured(RunWorkerCompletedEventArgs e)
		{
			// Set before the cancel and error checks, so the database is marked dirty on every
			// configuration outcome.
			App.Current.Sdb.IsDirty = true;

			if (e.Cancelled || canceled)
			{
				CloseScanDialog();
				return;
			}

			if (e.Error != null)
			{
				e.Error.ReportToAlvovio("", "", ExceptionReportType.Auto, true);
				// A configuration error is reported and the page closes as on a cancel; neither scan
				// nor collection starts.
				CloseScanDialog();
				return;
			}

			// Threat scan mode returns here; data collection follows only from ThreatScanComplete,
			// after a user cancel or a normal result.
			if (ScanDialog.ScanMode == ScanOverlayVM.Mode.ThreatScan)
			{
				if (_TaskbarProgress != null)
                    _TaskbarProgress.ShowProgress();
				StartUiActivityTimer();
				ThreatScan.BeginSmrWpp(ThreatScanSettings.Current.WillReboot ?  "PrepRootkitScan" : "Scan");
				// These handlers are removed again in ThreatScanComplete, so they are attached
				// once for each threat scan.
				ThreatScan.Current.ScanComplete += ThreatScanComplete;
                ThreatScan.Current.ProgressChanged += ScanProgressChanged;
				ThreatScan.Current.StartScan();
				return;
			}
			StartUiActivityTimer();
			StartDataCollection();
		}

		private void StartUiActivityTimer()
		{
			ProdScan.CategoryType category;
			var activity = DetectScanActivity(out category);
			_TimedUiActivity = new TimedUiActivity(activity, UiModeType.None, GetScanProducts()) { Category = category }.Start();
		}

		/// <summary>
		/// Maps the scan mode to the activity the timer records, and only ThreatScan sets a
		/// category (Smrl). For example, WizProd with GeneralProductData gives GeneralData, an
		/// unlisted collection type gives AlvovioData, and an unlisted mode gives CommonIssues.
		/// </summary>
		private UiActivityType DetectScanActivity(out ProdScan.CategoryType category)
		{
			category = ProdScan.CategoryType.None;
			switch (ScanDialog.ScanMode)
			{
				case ScanOverlayVM.Mode.CustomFilesOnly:
					return UiActivityType.CustomFilesOnly;
				case ScanOverlayVM.Mode.ThreatScan:
					category = ProdScan.CategoryType.Smrl;
					return UiActivityType.SelectThreats;
				case ScanOverlayVM.Mode.DataCollection:
				case ScanOverlayVM.Mode.WizProd:
					switch (ScanDialog.DataCollectionType)
					{
						case ProductDataCollectionType.AlvovioProductSafeMode:
							return UiActivityType.AlvovioDataSafeMode;
						case ProductDataCollectionType.GeneralProductData:
							return UiActivityType.GeneralData;
						case ProductDataCollectionType.AlvovioProductData:
						default:
							return UiActivityType.AlvovioData;
					}
				case ScanOverlayVM.Mode.CommonIssues:
				default:
					return UiActivityType.CommonIssues;
			}
		}

		private List<string> GetScanProducts()
		{
			var products = new List<string>();
			foreach (var p in ScanDialog.ScanProducts)
			{
				// Only products whose IsChecked equals true contribute their short names.
				if (p.IsChecked == true)
					products.Add(p.ShortName);
			}
			return products;
		}

		private void StartDataCollection()
		{
			if (_TaskbarProgress != null)
				_TaskbarProgress.ShowProgress();
            // Scan runs on the worker, and the worker reports back through OnScanProgressChanged
            // and OnScanComplete.
            _BackgroundWorker = SdBackgroundWorker.Do<bool>(Scan, (e) => OnScanComplete(e), OnScanProgressChanged);
		}

		/// <summary>
		/// Detaches the threat-scan handlers first, then picks the continuation by result. Cancel
		/// and every Error branch reach OnScanComplete with Cancelled set, which closes the page;
		/// an SmrScanException is also shown to the user.
		/// </summary>
		private void ThreatScanComplete(FinalResultType type, Exception ex)
		{
			ThreatScan.EndSmrWpp();
			ThreatScan.Current.ScanComplete -= ThreatScanComplete;
			ThreatScan.Current.ProgressChanged -= ScanProgressChanged;
			switch(type)
			{
				case FinalResultType.Cancel:
					OnScanComplete(new RunWorkerCompletedEventArgs(null, null, true));
					return;
				case FinalResultType.Error:
					if (ex is SmrScanException)
					{
						LtMessageBox.Show(ex.Message);
						ex.ReportToAlvovio();
						OnScanComplete(new RunWorkerCompletedEventArgs(null, null, true));
						return;
					}
					if (ex != null)
					{
						ex.ReportToAlvovio("", "ThreatScan", ExceptionReportType.Auto, true);
						OnScanComplete(new RunWorkerCompletedEventArgs(null, null, true));
						return;
					}
					OnScanComplete(new RunWorkerCompletedEventArgs(null, null, true));
					return;
				case FinalResultType.RebootRequired:
					// When the reboot is scheduled, the app shuts down directly and skips
					// OnScanComplete.
					if (AppUi.Current.EnableReboot(AppUi.RebootType.PublishReportOnStartup, true))
					{
						ThreatScan.Current.DisposeSmr();
						AppUi.Current.Shutdown();
						return;
					}
					LtMessageBox.Show("FailedToScheduleRelaunch_LT");
					OnScanComplete(new RunWorkerCompletedEventArgs(null, null, true));
					return;
				// A user cancel of the threat scan does not cancel the page: the threat analysis
				// and save pages are added, and data collection still runs.
				case FinalResultType.UserCancel:
					BrileRoUi3.Current.AddThreatAnalysisPage();
					BrileRoUi3.Current.AddSavePage();
					StartDataCollection();
					return;
				default:
					StartDataCollection();
					break;
			}
		}

		/// <summary>
		/// Runs on the background worker. The disk error handler is attached only while the engine
		/// runs and is removed even if Run throws; that exception then reaches OnScanComplete as
		/// e.Error.
		/// </summary>
		protected virtual bool Scan(System.ComponentModel.BackgroundWorker bw)
		{
            ScriptEngine.Current.DiskError += DiskSpaceErrorOccurred;
            try
            {
                ScriptEngine.Current.Run(bw);
            }
			finally
            {
                ScriptEngine.Current.DiskError -= DiskSpaceErrorOccurred;
            }

			return true;
		}

		/// <summary>
		/// Raised by the script engine during Scan and ignored in silent mode. The warning prompt
		/// is shown only while WarnAt200MB is unset, and the flag is added whatever the answer. The
		/// error level is always shown and always cancels. Either cancel stores the reason as
		/// ScanCancelationReason in the database.
		/// </summary>
		private void DiskSpaceErrorOccurred(DiskSpace ds)
		{
			lock (this)
			{
				if (!BrileRo.Current.IsSilentMode)
				{
					bool warningShow = App.Current.VarList.Get("WarnAt200MB", false);

					if (ds == DiskSpace.MinSpaceWarning && !warningShow) //200MB
					{
						var msg = LtString.Format("Warn200MB_LT","Alvovio Diagnostic Tool");
						MessageBoxResult ans = SdMessageBox.Show(msg, LtStringEx.Translate("Warning_LT", null, null), MessageBoxButton.YesNo, MessageBoxImage.Question);
						if (ans == MessageBoxResult.No)
						{
							ScriptEngine.Current.Cancel();
                            using(var dbc = App.Current.Sdb.OpenDb())
                                DbVar.Set(dbc, "ScanCancelationReason", "Disk Space is less than 200 MB");
						}
					    App.Current.VarList.Add("WarnAt200MB", true);
					}
					else if (ds == DiskSpace.MinSpaceError) // 100 MB
					{
						var msg = LtString.Format("Error100MB_LT","Alvovio Diagnostic Tool");
						SdMessageBox.Show(msg, LtStringEx.Translate("RequiresAttention_LT", null, null), MessageBoxButton.OK);
						ScriptEngine.Current.Cancel();
                        using(var dbc = App.Current.Sdb.OpenDb())
                            DbVar.Set(dbc, "ScanCancelationReason", "Disk Space is less than 100 MB");
					}
				}
			}
		}

		/// <summary>
		/// Shared end of the collection and threat-scan paths. A cancel takes priority over an
		/// error; an error without a cancel is only reported, and the page still advances or
		/// releases RunSilent.
		/// </summary>
		private void OnScanComplete(RunWorkerCompletedEventArgs e)
		{
			BrileRoUi3.Current.FireScanCompleted();
			_TimedUiActivity.Stop();
			if (e.Cancelled || canceled)
			{
				CloseScanDialog();
				return;
			}
			if(e.Error!=null)
            {
                e.Error.ReportToAlvovio("", "", ExceptionReportType.Auto, true);
            }

			if (_SilentDoneEvent != null)
				_SilentDoneEvent.Set();
			else
				OnScanCompleteUi(e);
		}

		protected virtual void OnScanCompleteUi(RunWorkerCompletedEventArgs e)
		{
			// The scanned categories, plus their dependency categories, go to each checked plugin
			// before the dialog is told the scan completed and moves on.
			var categories = new Set<ProdScan.CategoryType>(ScanDialog.GetScanCategories());
			SdProdScan.AddDependencyCategoriesToSet(categories);
			foreach (var p in ScanDialog.ScanProducts)
			{
				if (p.IsChecked == true)
					p.Plugin.OnScanCompleted(categories);
			}

			ScanDialog.OnScanComplete();
			ScanDialog.MoveNext();
		}

		#endregion

		#region Bind this stuff...

		private void ScanProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			OnScanProgressChanged(e);
		}

		/// <summary>
		/// Exceptions are swallowed. For example, a UserState that is not a ProgressMessage makes
		/// pm null, UpdateProgress then throws, and the progress simply stays unchanged.
		/// </summary>
		private void OnScanProgressChanged(ProgressChangedEventArgs e)
		{
			try
			{
				UpdateProgress(e.UserState as ProgressMessage);
			}
			catch {}
		}

		private void UpdateProgress(ProgressMessage pm)
		{
			// "Overall" also moves the taskbar bar when the message carries a position, "Script"
			// updates the second bar, and any other id is ignored.
			switch (pm.BarId)
			{
				case "Overall":
					OverallProgress.Update(pm);
					if (_TaskbarProgress != null && pm.Data!=null && pm.Data.Position.HasValue)
						_TaskbarProgress.SetValue(pm.Data.Position.Value);
					break;
				case "Script":
					ScriptProgress.Update(pm);
					break;
				default:
					break;
			}
		}

		public ProgressModel OverallProgress { get { return _OverallProgress; } }
		public ProgressModel ScriptProgress { get { return _ScriptProgress; } }

		#endregion

		#region Cancel

		/// <summary>
		/// Returns true only once a cancel has already been confirmed. Otherwise it asks with
		/// exiting set and returns false, and the exit then waits for CloseScanDialog to call
		/// ExitApp.
		/// </summary>
		public override bool ConfirmExit()
		{
			if (canceled)
				return true;
			ConfirmCancel(true);
			return false;
		}

		public override bool ConfirmCancel()
		{
			return ConfirmCancel(false);
		}

		/// <summary>
		/// Returns false on every path, and a repeat request after canceled is dropped without
		/// asking. On Yes it sets canceled, stops the threat scan (in ThreatScan mode), the script
		/// engine and the worker, and disposes the native API server.
		/// </summary>
		private bool ConfirmCancel(bool exiting)
		{
			if (canceled)
				return false;

			var msg = "CancelScan_LT";
			// The rootkit wording is used when rootkit results are in use but ScanLPCompleted is
			// still false.
			if (ThreatScanSettings.Current.UseRootkitResults && !ThreatScanSettings.Current.ScanLPCompleted) {
				msg = "CancelRootkitScan_LT";
			}

			var answer = LtMessageBox.Show(msg, "Alvovio Diagnostic Tool", "Yes_LT", "No_LT");
			
			if (answer != "Yes_LT")
				return false;

			canceled = true;
			LabelStr = "Canceling..._LT";

			if (ScanDialog.ScanMode == ScanOverlayVM.Mode.ThreatScan)
				ThreatScan.Current.CancelScan();

			if (ScriptEngine.Current != null)
				ScriptEngine.Current.Cancel();
			if (_BackgroundWorker != null)
				_BackgroundWorker.CancelAsync();
			NativeApiServer.Dispose(); 
			this.exiting = exiting;
			return false;
		}

		#endregion

		private BackgroundWorker _BackgroundWorker;
		private TaskbarProgressBase _TaskbarProgress;
        private TimedUiActivity _TimedUiActivity;
		private System.Threading.ManualResetEvent _SilentDoneEvent;

		/// <summary>
		/// Set only by ConfirmCancel and checked by each completion callback.
		/// </summary>
		private bool canceled;
		private bool exiting;
	}

	public partial class Scanning : System.Windows.Controls.UserControl
	{
		public Scanning()
		{
			InitializeComponent();
		}
	}
}
