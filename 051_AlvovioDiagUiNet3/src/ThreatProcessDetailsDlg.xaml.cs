/*
 * Dialog showing a scanned process's details and its loaded modules, together with its view model.
 * The window sets the view model as DataContext before InitializeComponent, so bindings resolve
 * when the markup loads. The view model computes the formatted strings once in its constructor and
 * reads other values live from the process item. Both copy commands build tab-separated text, and
 * the report adds process facts above the module table. Clicking a module that has file data opens
 * the item detail dialog for it.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System;
using System.Text;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public partial class ThreatProcessDetailsDlg : Window, IComponentConnector
	{
		public ThreatProcessDetailsDlg(ThreatProcessItem item)
		{
			this.DataContext = new ThreatProcessDetailsDlgVM(this, item);
			this.InitializeComponent();
		}
	}

	[Localize]
	class ThreatProcessDetailsDlgVM : WindowViewModel<ThreatProcessDetailsDlg>
	{
		/// <summary>
		/// Source of every displayed value. It is set once in the constructor and never replaced.
		/// </summary>
		private ThreatProcessItem _Process;
		public LtString Title { get; set; }
		public SdRptTbl.StatusType Status
		{
			get
			{
				return _Process.Status.ToRptStatus();
			}
		}
		public ICommand CopyListToClipBoardCmd { get; set; }
        public ICommand CopyReportToClipBoardCmd { get; set; }
		public ThreatProcessDetailsDlgVM(ThreatProcessDetailsDlg view, ThreatProcessItem process)
			: base(view)
		{
			_Process = process;
			InitStrings();
			CopyListToClipBoardCmd = new RelayCommand(o => { CopyListToClipboard(); });
            CopyReportToClipBoardCmd = new RelayCommand(o => { CopyReportToClipboard(); });
			
			// Bitness and priority are kept as LtString so the copy report can translate them
			// through their Id.
			ProcessBitness = LtString.Format("Architecture_LT", process.ProcessBit);
			ProcessPriority = LtString.Format(process.Process.PriorityClass);
			ProcessTotalCpuTime = FormatCpuTime("total_LT", _Process.Process.TotalProcessorTimeSecs);
			ProcessUserCpuTime = FormatCpuTime("user_LT", _Process.Process.UserProcessorTimeSecs);
			ProcessKernelCpuTime = FormatCpuTime("kernel_LT", _Process.Process.PrivilegedProcessorTimeSecs);

			ModuleList = process.Modules;          

			try
			{
				// Run time is measured up to the time recorded for the completed process scan
				// entry, not up to the current time. It is set only when a scan entry exists, the
				// start time is known, and the scan happened no earlier than the start.
				using (Db db = App.Current.Sdb.OpenDb())
				{
					SqlWhere sqlW = new SqlWhere();
					sqlW.And(SdCmdLogTbl.EntryTypeI, SqlWhere.Operator.Equal, (int)SdCmdLogTbl.EntryType.CmdDone);
					sqlW.And(SdCmdLogTbl.Source_LTH, SqlWhere.Operator.Equal, "Alvovio.Diag.Os.ScProcessAll");
					SdCmdLog sdC = SdCmdLog.Lookup(db, sqlW);
					if (sdC != null)
						if (_Process.Process.StartTime != DateTime.MinValue)
							if (sdC.Time >= _Process.Process.StartTime)
							{
								TimeSpan processRunTimeSpan = sdC.Time - _Process.Process.StartTime;
								ProcessRunTime = FormatTime((long)processRunTimeSpan.TotalSeconds);
							}
				}
			}
            catch { }

			if (ProcessRunTime == null)
				ProcessRunTime = "Unknown_LT";
        }
		private void InitStrings()
		{
			Title = UiNames.ThisApp + " - ProcessDetails_LT";
		}
		public SmrLpFileTbl.StatusType ProcessStatus
		{
			get
			{
				return _Process.Status;
			}
		}
		public string ProcessName
		{
			get
			{
				return _Process.Name;
			}
		}
		public string ProcessWindowTitle
		{
			get
			{
				return _Process.Process.WindowTitle;
			}
		}
		[LocalizeFromCollected]
		public LtString ProcessBitness { get; set; }
		public int ProcessHandles
		{
			get
			{
				return _Process.Process.HandleCount;
			}
		}
		public LtString ProcessPriority { get; set; }
		public LtString ProcessRunTime { get; set; }
		public LtString ProcessTotalCpuTime { get; set; }
		public LtString ProcessUserCpuTime { get; set; }
		public LtString ProcessKernelCpuTime { get; set; }
		public string ProcessPhysicalMemory
		{
			get
			{
				return _Process.Process.WorkingSet.FormatSize();
			}
		}
		public string ProcessVirtualMemory
		{
			get
			{
				return _Process.Process.VirtualMemorySize.FormatSize();
			}
		}
		public string ProcessKernelMemory
		{
			get
			{
				return _Process.Process.NonpagedSystemMemorySize.FormatSize();
			}
		}
		[Localize]
		public ObservableCollection<ThreatProcessModule> ModuleList { get; private set; }
		private string FormatTime(long time)
		{
			// Splits whole seconds into units. Leading zero units are dropped, but zeros after a
			// shown unit are kept. Examples: 65 gives "1m 5s", 3605 gives "1h 0m 5s", 90061 gives
			// "1d 1h 1m 1s", and 0 gives "0s".
			int days = (int)(time / (24 * 3600));
			int hours = (int)(time / 3600) % 24;
			int minutes = (int)((time / 60) % 60);
			int seconds = (int)(time % 60);

			string result = "";

			if (days > 0)
				result += days + "d ";

			if (hours > 0 || result.Length > 0)
				result += hours + "h ";

			if (minutes > 0 || result.Length > 0)
				result += minutes + "m ";

			result += seconds + "s";

			return result;
		}
		private string FormatCpuTime(string ltid, long time)
		{
			// Produces the formatted time followed by the translated label in parentheses, for
			// example "1m 5s (total)".
			return LtString.Format("{1} ({2})", FormatTime(time), ltid);
		}
		public ICommand ItemClickedCmd
		{
			get
			{
				return new RelayCommand(o =>
				{
					// Rows without file data do nothing. Otherwise a modal item detail dialog
					// opens, owned by this window so that it stays in front of it.
					ThreatProcessModule module = o as ThreatProcessModule;
					if (module != null)
						if (module.File != null)
						{
							PotentialRiskDetailsDlg dlg = new PotentialRiskDetailsDlg(module.File);
							dlg.Owner = this.View;
							dlg.ShowDialog();
						}
				});
			}
		}
		private void CopyListToClipboard()
		{
			using (DbLang dblang = App.Current.OpenDbLang())
			{
				StringBuilder report = new StringBuilder();
				AddModuleTable(report, dblang);
				SdClipboard.SetText(report.ToString());
			}
		}
		private void AddModuleTable(StringBuilder report, DbLang dblang)
		{
			report.AppendLine(LtStringEx.Translate(LtString.Format("{1}\t{2}\t{3}\t{4}\t{5}\t{6}", "ModuleName_LT", "Score_LT", "Reputation_LT", "Product_LT", "Company_LT", "Path_LT"), dblang));
			// Reads the rows from the grid's items rather than ModuleList, so the copy follows the
			// order the grid currently presents. Entries that are not modules are skipped.
			foreach (object o in View.TheGrid.Items)
			{
				ThreatProcessModule item = o as ThreatProcessModule;
				if (item != null)
				{
					report.AppendLine(item.Name + "\t" + item.Score + "\t" + LtStringEx.Translate(item.Reputation.Id, dblang) + "\t" + item.ProductName + "\t" + item.CompanyName + "\t" + item.NativePath);
				}
			}
		}
		private void CopyReportToClipboard()
		{
			using (DbLang dblang = App.Current.OpenDbLang())
			{
				StringBuilder report = new StringBuilder();
				report.AppendLine(ProcessName);

				// Process values are appended after their translated labels. Those that are
				// LtString are translated through their Id with the same language database.
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:", "ProcessDetails_LT"), dblang));
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t", "ProcessMainWindowTitle_LT"), dblang) + ProcessWindowTitle);
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t", "ProcessArchitecture_LT"), dblang) + LtStringEx.Translate(ProcessBitness.Id, dblang));
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t", "OpenHandles_LT"), dblang) + ProcessHandles);
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t{2}", "Priority_LT", ProcessPriority.Id), dblang));
				report.AppendLine();

				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t", "PhysicalMemory_LT"), dblang) + ProcessPhysicalMemory);
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t", "VirtualMemory_LT"), dblang) + ProcessVirtualMemory);
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t", "KernelMemory_LT"), dblang) + ProcessKernelMemory);
				report.AppendLine();

				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t", "TotalRunningTime_LT"), dblang) + LtStringEx.Translate(ProcessRunTime.Id, dblang));
				report.AppendLine(LtStringEx.Translate(LtString.Format("{1}:\t", "CpuTime_LT"), dblang) + LtStringEx.Translate(ProcessTotalCpuTime.Id, dblang));
				report.AppendLine("\t" + LtStringEx.Translate(ProcessUserCpuTime.Id, dblang));
				report.AppendLine("\t" + LtStringEx.Translate(ProcessKernelCpuTime.Id, dblang));
				report.AppendLine();

				// The report ends with the same module table that the list copy produces.
				AddModuleTable(report, dblang);

				SdClipboard.SetText(report.ToString());
			}
		}
	}
}
