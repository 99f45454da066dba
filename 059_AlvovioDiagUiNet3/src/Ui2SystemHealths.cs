/*
 * Fills a system-health widget with gauges for CPU use, memory use and the space used on each
 * stored drive, laid out horizontally with a wrap of two. CPU and memory come from Windows
 * performance counters; a background worker sleeps about two seconds, and its completion handler
 * reads the counters again and schedules the next wait, so the two gauges refresh continuously.
 * Drive gauges come once from the database. When the UI language changes, every status label is
 * translated again.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using System.Windows;

namespace Alvovio.Diag.Ui.Net3
{
	public class Ui2SystemHealths : Ui2WidgetVM
	{
		/// <summary>
		/// Both gauges start at -1, which shows green until the first counter read; CPU turns red
		/// at 95 and gold at 90, memory at 90 and 80.
		/// </summary>
		private HealthGaugeModel _CpuModel = new HealthGaugeModel(-1, 95, 90);
		private HealthGaugeModel _MemoryModel = new HealthGaugeModel(-1, 90, 80);

		private int _CpuPercent = 0;
		private int _MemTotal = 0;
		/// <summary>
		/// -1 marks "not read yet", and SetCounts skips the memory gauge until a non-negative value
		/// arrives.
		/// </summary>
		private int _MemFree = -1;

		private PerformanceCounter _CpuCounter;
		private PerformanceCounter _MemCounter;

		public Ui2SystemHealths() : base(string.Empty)
		{
			Orientation = System.Windows.Controls.Orientation.Horizontal;
			Wrap = 2;
			UiProperties.Current.IsoChanged += new UiProperties.IsoChangeEventHandler(Current_IsoChanged);
			Create();
		}

		private void Current_IsoChanged(string iso)
		{
			using (var dl = App.Current.OpenDbLang())
			{
				foreach (var c in Col)
				{
					// Every entry in Col must be a HealthStatus, because the cast result is used
					// without a null check.
					var col = c as HealthStatus;
					col.ViewModel.HealthStatusModel.Text.SetTranslation(iso, dl);
					col.ViewModel.HealthStatusModel.OnPropertyChanged("Text");
				}
			}
		}

		private void Create()
		{
			using (var db = App.Current.Sdb.OpenDb())
			{
				try
				{
					Memory mem = Memory.Lookup(db, App.Current.ExecutionDir);
					// Total physical memory is converted from bytes to megabytes to match the
					// "Available MBytes" counter.
					_MemTotal = (int)(mem.TotalPhys / 1024.0 / 1024.0);

					if (_CpuCounter == null)
					{
						_CpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
					}
					if (_MemCounter == null)
					{
						_MemCounter = new PerformanceCounter("Memory", "Available MBytes");
					}

					// Reads the counters once before the gauges are added; if anything here
					// throws, the CPU and memory gauges are left out but drives are still added.
					SetCounts();

					Col.Add(new HealthStatus(new HealthStatusModel("CPU_LT", _CpuModel)));
					Col.Add(new HealthStatus(new HealthStatusModel("Memory_LT", _MemoryModel)));
				}
				catch (Exception) { }

				AddDrives(db);
				// Applies the current language once, since IsoChanged only fires on later changes.
				Current_IsoChanged(App.Current.Iso);
			}

			SdBackgroundWorker.Do(CpuWorkerThread, CpuWorkerThreadCompleted);
		}

		private void AddDbVarStatus(string dbVarValue, string name, int percentError, int percentWarning)
		{
			using (var db = App.Current.Sdb.OpenDb())
			{
				int cpu = DbVar.Get<int>(db, dbVarValue);
				Col.Add(new HealthStatus(new HealthStatusModel(name, new HealthGaugeModel(cpu, percentError, percentWarning))));
			}
		}

		private void AddDrives(Db db)
		{
			try
			{
				Sql<FsDriveTbl> sql = new Sql<FsDriveTbl>(db);
				sql.AddFields(FsDriveTbl.Name_LTH, FsDriveTbl.TotalSizeI_LTH, FsDriveTbl.TotalFreeSpaceI_LTH);
				sql.AddOrderBy(FsDriveTbl.Name_LTH, Sql<FsDriveTbl>.OrderBy.Ascending);
				// Only drives with free space above zero are listed, one row per distinct drive,
				// sorted by name.
				sql.Where.And(FsDriveTbl.TotalFreeSpace_LTH, SqlWhere.Operator.Gt, '0');
				DataTable dt = sql.ExecuteRows(Sql<FsDriveTbl>.Mode.DistinctAnd);

				foreach (DataRow r in dt.Rows)
				{
					float totalSize = SdConvert.ChangeType<float>(r.ItemArray[1].ToString());
					float totalFreeSpace = SdConvert.ChangeType<float>(r.ItemArray[2].ToString());
					float usedPercent;

					if (totalFreeSpace == 0)
					{
						// With no free space recorded, the drive shows as fully used without
						// dividing.
						usedPercent = 1.0F;
					}
					else
					{
						// Example: 500 total and 125 free give 0.75, shown as 75 percent, red at
						// 90 and gold at 85.
						usedPercent = 1 - (totalFreeSpace / totalSize);
					}
					Col.Add(new HealthStatus(new HealthStatusModel(r.ItemArray[0].ToString(), new HealthGaugeModel((int)(usedPercent * 100), 90, 85))));
				}
			}
			catch (DbException) { }
		}

		#region CPU_Usage
		private void CpuWorkerThread()
		{
			// Runs on the background worker, so the two-second wait sets the refresh rate without
			// blocking the UI.
			System.Threading.Thread.Sleep(2000);
		}

		private void SetCounts()
		{
			try
			{
				float f = _CpuCounter.NextValue();
				_CpuPercent = Convert.ToInt32(f);

				f = _MemCounter.NextValue();
				_MemFree = Convert.ToInt32(f);

				_CpuModel.Set(_CpuPercent);
				if (_MemFree >= 0 && _MemTotal > 0)
				{
					// Rounds the free share to a percentage: 2048 MB free of 8192 gives (204800 +
					// 4096) / 8192 = 25, and the gauge gets 100 - 25 = 75 percent used.
					int usedPercent = (_MemFree * 100 + _MemTotal / 2) / _MemTotal;
					usedPercent = Math.Max(0, Math.Min(100, usedPercent));
					_MemoryModel.Set(100 - usedPercent);
				}
			}
			catch { }
		}

		private void CpuWorkerThreadCompleted()
		{
			SetCounts();
			// Scheduling the next wait from the completion handler keeps the refresh loop running
			// for the widget's whole life.
			SdBackgroundWorker.Do(CpuWorkerThread, CpuWorkerThreadCompleted);
		}
		#endregion CPU_Usage
	}
}
