/*
 * Gathers host diagnostics before product plugins run. The collectors' PreCollect steps and six
 * XmlSerializer constructions are started together on a SymThreadPool. While they run, the pool is
 * polled and each collector that has finished is logged once to the user database. If no
 * serializer construction threw, every collector's Collect runs and then the minimal OS
 * collectors; otherwise the first exception is reported and .NET is flagged as broken. ScDrives
 * and ScSystemInformation do their slow reads in OnPreCollect, and OsInfo.Current gathers
 * parameters that Load sends at the end.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using Alvovio.Help;
using Alvovio.Help.DC.OS.Files;
using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;

namespace Alvovio.Help.DC
{
	/// <summary>
	/// Load and Reload both go through RunParallelTasks, but only Load adds the minimal OS
	/// collectors to the list and then sends OsInfo.
	/// </summary>
	public class BeforeProductPlugins : IPlugin
	{
		/// <summary>
		/// The same collector instances are kept for the plugin's lifetime, so each collector's
		/// cached data survives into Reload; ScDrives, for example, skips re-reading drives once
		/// its list is filled.
		/// </summary>
		private readonly List<MultiThreadCollector> _MultiThreadCollectors = new List<MultiThreadCollector>
		{
			new ScDrives()
		};

		/// <summary>
		/// Pool threads add to this list, so every add and clear locks the list itself.
		/// </summary>
		private readonly List<Exception> _Exceptions = new List<Exception>();

		/// <summary>
		/// Declares a private parameterless void delegate named Action, which inside this class is
		/// used in place of System.Action.
		/// </summary>
		private delegate void Action();

		/// <summary>
		/// Runs fn on a pool thread and records any exception instead of letting it leave the task,
		/// so RunParallelTasks can decide afterwards whether to collect.
		/// </summary>
		void CompileXmlSerializer(Action fn)
		{
			try
			{
				fn();
			}
			catch (Exception e)
			{
				//Compiling an XML serializer for certain classes randomly
				//fails because of a race condition within the .NET framework.  
				//Capture the exception and handle it after all tasks are complete.
				lock (_Exceptions)
				{
					_Exceptions.Add(e);
				}
			}
		}

		public void Init(ObjectName source)
		{
		}

		/// <summary>
		/// The collectors are added before the parallel run so their PreCollect is included. OsInfo
		/// is sent after it, so values set on OsInfo.Current during the tasks, such as
		/// ScSystemInformation's PrimaryWidth and PrimaryHeight, are already added when Send runs.
		/// </summary>
		public void Load(ObjectName source)
		{
			_MultiThreadCollectors.AddRange(
				SdFactory.Create<IMinimalOsCollectors>().MultiThreadCollectors);

			RunParallelTasks(source);

			OsInfo.Current.ReplaceFirstOccurrence = false;
			OsInfo.Current.Send();
		}

		/// <summary>
		/// Reuses the collector list exactly as Load left it; no collectors are added here.
		/// </summary>
		public void Reload(ObjectName source)
		{
			RunParallelTasks(source);
		}

		/// <summary>
		/// The exception list is cleared first so that a failure from an earlier run doesn't block
		/// collection on this one.
		/// </summary>
		void RunParallelTasks(ObjectName source)
		{
			lock (_Exceptions)
			{
				_Exceptions.Clear();
			}

			var taskMgr = new SymThreadPool(32);

			foreach (var threadlocal_collector in _MultiThreadCollectors)
			{
				// Copies the loop variable so each lambda captures its own collector rather than a
				// variable shared across iterations.
				var collector = threadlocal_collector;
				taskMgr.Begin(pool => collector.PreCollect());
			}

			// The serializers built here are discarded; only whether constructing them throws is
			// kept, and that is what chooses between reporting and collecting below.
			taskMgr.Begin(
				pool => CompileXmlSerializer(() => new XmlSerializer(typeof(CurrentCulture)))
			);
			taskMgr.Begin(
				pool => CompileXmlSerializer(() => new XmlSerializer(typeof(SystemInformation)))
			);
			taskMgr.Begin(
				pool => CompileXmlSerializer(() => new XmlSerializer(typeof(Memory)))
			);
			taskMgr.Begin(
				pool => CompileXmlSerializer(() => new XmlSerializer(typeof(DotNet)))
			);
			taskMgr.Begin(
				pool => CompileXmlSerializer(() => new XmlSerializer(typeof(SdSystem)))
			);
			taskMgr.Begin(
				pool => CompileXmlSerializer(() => new XmlSerializer(typeof(PageFile)))
			);

			// Loops until Wait reports completion, and between calls logs collectors that have
			// finished so far.
			while (!taskMgr.Wait(250))
			{
				LogThreadStatusChanges();
			}

			// One last pass after the wait logs collectors that finished during the final
			// interval.
			LogThreadStatusChanges();

			// Any single failure skips Collect for every collector; only the first captured
			// exception is reported.
			if (_Exceptions.Count > 0)
			{
				_Exceptions[0].ReportToAlvovio();
				Globals.BrileRoProperties.Current.IsBrokenDotNet = true;
			}
			else
			{
				// One ObjectName instance is passed to every collector's Collect.
				var objectName = new ObjectName();

				foreach (var collector in _MultiThreadCollectors)
				{
					collector.Collect(objectName);
				}

				//This MUST be done after the SystemInformation collector is run in order to 
				//avoid a race condition that lets SystemInformation collector write over
				//the reg value written by SysInfoSDB.exe
				SdFactory.Create<IMinimalOsCollectors>().RunCollectors();
			}
		}

		/// <summary>
		/// Completed collectors are moved to Logged so the next poll skips them. If there is no
		/// user database, the method returns without changing their state, so they stay Completed
		/// and are picked up by a later call.
		/// </summary>
		private void LogThreadStatusChanges()
		{
			var collectorsFinished = _MultiThreadCollectors.FindAll(
				p => p.State == MultiThreadCollector.StateType.Completed
			);

			if (collectorsFinished.Count > 0)
			{
				var sdb = Globals.UserSdb.Current;
				if (sdb == null || sdb.Sdb == null)
				{
					return;
				}

				// write all logging statements to the database inside of one transaction
				var objectName = new ObjectName();
				// Each collector's own SdCmdLog, when set, is written along with a timing entry.
				// For a PreCollect that took 2.7 seconds, GetSecondsRan gives 2, so the entry
				// reads "completed in 2 seconds".
				using (var db = sdb.Sdb.OpenDb())
				{
					Sql.TransactionBegin(db);

					foreach (var collector in collectorsFinished)
					{
						if (collector.SdCmdLog != null)
						{
							collector.SdCmdLog.Write(db);
						}

						var log = new SdCmdLog(
							objectName,
							SdCmdLogTbl.EntryType.Collector,
							String.Format(
								"Collector {0}'s PreCollect() completed in {1} seconds",
								collector.GetType().Name,
								collector.GetSecondsRan()
							)
						);
						log.Write(db);

						collector.State = MultiThreadCollector.StateType.Logged;
					}

					Sql.TransactionEnd(db);
				}
			}
		}
	}

	/// <summary>
	/// Splits collection into a timed PreCollect, which can run on a pool thread, and a later
	/// Collect that writes results.
	/// </summary>
	public abstract class MultiThreadCollector : Collector
	{
		private DateTime _StartTime;
		private DateTime _EndTime;

		/// <summary>
		/// Complete and Reported are aliases of Completed and Logged. Running is 0, so a newly
		/// created collector starts as Running.
		/// </summary>
		public enum StateType
		{
			Running = 0,
			Completed,
			Logged,
			Complete = Completed, Reported = Logged
		}
		public StateType State { get; set; }

		public SdCmdLog SdCmdLog { get; set; }

		/// <summary>
		/// State becomes Completed only after OnPreCollect returns. If OnPreCollect throws, State
		/// keeps its earlier value and _EndTime is not updated.
		/// </summary>
		public void PreCollect()
		{
			_StartTime = DateTime.Now;
			OnPreCollect();
			_EndTime = DateTime.Now;

			State = StateType.Completed;
		}

		public abstract void OnPreCollect();

		/// <summary>
		/// By default Collect calls DirectCmd with a null second argument.
		/// </summary>
		public virtual void Collect(ObjectName objectName)
		{
			DirectCmd(objectName, null);
		}

		/// <summary>
		/// Returns 0 while Running. Otherwise it returns the whole seconds between the start and
		/// end times, truncated by the int cast, so 1.9 seconds gives 1.
		/// </summary>
		public int GetSecondsRan()
		{
			if (State == StateType.Running)
			{
				return 0;
			}

			return (int)_EndTime.Subtract(_StartTime).TotalSeconds;
		}
	}

	/// <summary>
	/// Reads every logical drive into FsDrive rows and writes them with three grid views.
	/// </summary>
	public class ScDrives : MultiThreadCollector
	{
		private readonly List<FsDrive> drives = new List<FsDrive>();

		/// <summary>
		/// All writes share one transaction. PreCollect here does nothing if the pool run already
		/// filled the drive list.
		/// </summary>
		public override Status Run()
		{
			Sql.TransactionBegin(Db);
			PreCollect();
			WriteDriveList();
			WriteView();
			WriteFSExtendedView();
			WriteFSGeometryView();
			Sql.TransactionEnd(Db);

			return Status.Success;
		}

		/// <summary>
		/// The filled drive list acts as a cache, so once drives are found later calls return at
		/// once.
		/// </summary>
		public override void OnPreCollect()
		{
			if (drives.Count > 0)
			{
				return;
			}

			System.IO.DriveInfo[] dcDrives;
			// The suppressor is scoped to GetDrives only; each drive below gets its own.
			using (SdFactory.Create<IErrorSuppressor>())
			{
				dcDrives = System.IO.DriveInfo.GetDrives();
			}
			
			foreach (var drive in dcDrives)
			{
				var fsDrive = new FsDrive();
				fsDrive.Name = drive.Name;
				fsDrive.DriveType = GetDriveType(drive);
				// A fresh GUID per drive is the key that the extended and geometry views
				// inner-join on.
				fsDrive.DriveUID = SdGuid.Guid();
				fsDrive.DiskStatus = drive.IsReady;

				using (var suppressor = SdFactory.Create<IErrorSuppressor>())
				{
					if (drive.IsReady)
					{
						fsDrive.Label = GetLabel(drive);
						fsDrive.FormatType = GetDriveFormat(drive);
						
						// Each Get helper returns 0, an empty label or Unknown on an exception, so
						// one failing property doesn't stop the others from being recorded.
						// AvailableFreeSpace can be lower than TotalFreeSpace because it accounts
						// for per-user quotas.
						fsDrive.AvailFreeSpaceI = GetFreeSpace(drive);
						fsDrive.AvailFreeSpaceStr = SdConvert.FormatSize(fsDrive.AvailFreeSpaceI);
						
						fsDrive.TotalFreeSpaceI = GetTotalFreeSpace(drive);
						fsDrive.TotalFreeSpaceStr = SdConvert.FormatSize(fsDrive.TotalFreeSpaceI);
						
						fsDrive.TotalSizeI = GetTotalSize(drive);
						fsDrive.TotalSizeStr = SdConvert.FormatSize(fsDrive.TotalSizeI);

						// TryCreate skips any interface that has no implementation (Linux has none
						// for IFSExtended and IFSGeometry), in both branches.
						Set<IDriveExtended>(fsDrive);
						Set<IFSExtended>(fsDrive);
						Set<IFSGeometry>(fsDrive);
					}
					else
					{
						// if the drive has been unmounted, then lets not collect,
						// even if just no-value information - no-value is what Get*(), above, should handle
						fsDrive.Label = "";
						// A drive that isn't ready still gets a row, with zeroed sizes and the
						// strings "0".
						fsDrive.FormatType = FsDriveTbl.FormatType.Unknown;
						fsDrive.AvailFreeSpaceI = 0;
						fsDrive.AvailFreeSpaceStr = "0";
						fsDrive.TotalFreeSpaceI = 0;
						fsDrive.TotalFreeSpaceStr = "0";
						fsDrive.TotalSizeI = 0;
						fsDrive.TotalSizeStr = "0";

						SdFactory.Create<IDriveExtended>().Set(fsDrive);
						Set<IFSExtended>(fsDrive);
						Set<IFSGeometry>(fsDrive);
					}
				}

				drives.Add(fsDrive);
			}
		}

		/// <summary>
		/// When TryCreate finds no implementation of T, the drive is left unchanged.
		/// </summary>
		private void Set<T>( FsDrive fsDrive) where T: ISetFsDrive
		{
			T t;
			if (SdFactory.TryCreate(out t))
			{
				t.Set(fsDrive);
			}
		}

		private void WriteDriveList()
		{
			foreach (var drive in drives)
			{
				drive.Write(Db);
			}
		}

		private long GetFreeSpace(System.IO.DriveInfo drive)
		{
			try
			{
				return drive.AvailableFreeSpace;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		private long GetTotalFreeSpace(System.IO.DriveInfo drive)
		{
			try
			{
				return drive.TotalFreeSpace;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		private long GetTotalSize(System.IO.DriveInfo drive)
		{
			try
			{
				return drive.TotalSize;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		private string GetLabel(System.IO.DriveInfo drive)
		{
			try
			{
				return drive.VolumeLabel;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		private System.IO.DriveType GetDriveType(System.IO.DriveInfo drive)
		{
			try
			{
				return drive.DriveType;
			}
			catch (Exception)
			{
				return System.IO.DriveType.Unknown;
			}
		}

		/// <summary>
		/// An IOException leaves the enum default. An ArgumentException is recorded in the user
		/// database with the format string and drive name, and the default is returned as well.
		/// </summary>
		private FsDriveTbl.FormatType GetDriveFormat(System.IO.DriveInfo drive)
		{
			var formatType = default(FsDriveTbl.FormatType);

			try
			{
				formatType = SdConvert.GetEnumItem<FsDriveTbl.FormatType>(drive.DriveFormat);
			}
			catch (System.IO.IOException)
			{
			}
			catch (ArgumentException e)
			{
				using (var db = Globals.UserSdb.Current.OpenDb())
				{
					e.ReportToDb(db, "Unknown DriveFormat \"" + drive.DriveFormat + "\" for drive " + drive.Name);
				}
			}

			return formatType;
		}

		/// <summary>
		/// Lists drives from FsDriveTbl sorted by name, under the Hardware_LT\Drives_LT path.
		/// </summary>
		private void WriteView()
		{
			var sql = new Sql(Db, FsDriveTbl.ToString());
			sql.AddFields(
				FsDriveTbl.Name_LTH,
				FsDriveTbl.Type_LTHD,
				FsDriveTbl.BusType_LTHD,
				FsDriveTbl.Format_LTHD,
				FsDriveTbl.Label_LTH,
				FsDriveTbl.TotalSize_LTH,
				FsDriveTbl.TotalFreeSpace_LTH
			);
			sql.AddOrderBy(FsDriveTbl.Name_LTH, SqlInst.OrderBy.Asc);

			new ScGridView(sql, new ObjectName(this), @"Hardware_LT\Drives_LT").Write(Db);
		}

		/// <summary>
		/// The inner join on the drive UID shows only drives that have an extended-info row.
		/// </summary>
		private void WriteFSExtendedView()
		{
			var sql = new Sql(Db, FSDriveExtInfoTbl.ToString());
			sql.AddFields(
				FsDriveTbl.Name_LTH,
				FsDriveTbl.DiskStatus_LTH,
				FsDriveTbl.Format_LTHD,
				FSDriveExtInfoTbl.CreateTime_LTH,
				FSDriveExtInfoTbl.UserSpaceHex_LTH,
				FSDriveExtInfoTbl.TotalSpaceHex_LTH,
				FSDriveExtInfoTbl.TotalDriveSizeHex_LTH,
				FSDriveExtInfoTbl.DriveSerialNumberHex_LTH,
				FSDriveExtInfoTbl.IndexingOn_LTH,
				FSDriveExtInfoTbl.FileSystemFlags_LTH
			);
			sql.Join(SqlInst.JoinType.Inner, FsDriveTbl.Drive_UID_LTH, FSDriveExtInfoTbl.DriveUID_LTH);
			sql.AddOrderBy(FsDriveTbl.Name_LTH, SqlInst.OrderBy.Asc);

			new ScGridView(sql, new ObjectName(this), @"Hardware_LT\DrivesExtInfo_LT").Write(Db);
		}

		/// <summary>
		/// Like the extended view, but joined to geometry rows, so only drives with a geometry row
		/// appear.
		/// </summary>
		private void WriteFSGeometryView()
		{
			var sql = new Sql(Db, FSDriveGeometryTbl.ToString());
			sql.AddFields(
				FsDriveTbl.Name_LTH,
				FsDriveTbl.DiskStatus_LTH,
				FsDriveTbl.Format_LTHD,
				FSDriveGeometryTbl.NTFSVolSerialNumHex_LTH,
				FSDriveGeometryTbl.NTFSVersion_LTH,
				FSDriveGeometryTbl.NumOfSectorsHex_LTH,
				FSDriveGeometryTbl.TotalClustersHex_LTH,
				FSDriveGeometryTbl.FreeClustersHex_LTH,
				FSDriveGeometryTbl.TotalReservedHex_LTH,
				FSDriveGeometryTbl.BytesPerSector_LTH,
				FSDriveGeometryTbl.BytesPerCluster_LTH,
				FSDriveGeometryTbl.BytesPerFileRecordSegment_LTH,
				FSDriveGeometryTbl.ClustersPerFileRecordSegment_LTH,
				FSDriveGeometryTbl.MFTValueDataLengthHex_LTH,
				FSDriveGeometryTbl.MFTStartLcnHex_LTH,
				FSDriveGeometryTbl.MFT2StartLcnHex_LTH,
				FSDriveGeometryTbl.MFTZoneStartHex_LTH,
				FSDriveGeometryTbl.MFTZoneStopHex_LTH
			);
			sql.Join(SqlInst.JoinType.Inner, FsDriveTbl.Drive_UID_LTH, FSDriveGeometryTbl.DriveUID_LTH);
			sql.AddOrderBy(FsDriveTbl.Name_LTH, SqlInst.OrderBy.Asc);

			new ScGridView(sql, new ObjectName(this), @"Hardware_LT\DrivesGeometry_LT").Write(Db);
		}
	}

	public class ScDriveRoots : Collector
	{
		public override Status Run()
		{
			Sql.TransactionBegin(Db);
			WriteDriveList();
			Sql.TransactionEnd(Db);

			return Status.Success;
		}

		private void WriteDriveList()
		{
		}
	}

	/// <summary>
	/// Copies the static properties of Windows Forms SystemInformation into Opinion SdVar rows,
	/// then builds a SystemInformation record from those rows.
	/// </summary>
	public class ScSystemInformation : MultiThreadCollector
	{
		/// <summary>
		/// These names serve both as the property names read on Linux and as the SdVar names that
		/// Get reads back.
		/// </summary>
		internal enum DbVar
		{
			BootMode,
			DbcsEnabled,
			TerminalServerSession,
			ComputerName,
			UserDomainName,
			UserName,
			Network,
			Secure
		}
		/// <summary>
		/// Stays null until OnPreCollect runs; once non-null, later calls skip reading again.
		/// </summary>
		private List<SdVar> _Properties;
		private readonly bool _IsLinux;

		public ScSystemInformation()
		{
			_IsLinux = false;
		}

		public ScSystemInformation(bool isLinux)
		{
			_IsLinux = isLinux;
		}


		/// <summary>
		/// Each property is written separately and its failures are swallowed.
		/// WriteSystemInformation must come after these writes because it reads those rows back.
		/// </summary>
		public override Status Run()
		{
			Sql.TransactionBegin(Db);
			PreCollect();
			foreach (var property in _Properties)
			{
				try
				{
					property.Write(Db);
				}
				catch
				{
				}
			}

			WriteSystemInformation(Db);

			WriteView();

			Sql.TransactionEnd(Db);

			return Status.Success;
		}

		/// <summary>
		/// Static properties are read with a null target. Any exception skips just that property,
		/// including a null value failing on ToString. PrimaryMonitorSize is read a second time to
		/// pass its height and width to OsInfo.
		/// </summary>
		public override void OnPreCollect()
		{
			if (_Properties != null)
			{
				return;
			}

			_Properties = new List<SdVar>();
			Type systemInformationType = typeof(System.Windows.Forms.SystemInformation);
			var propertyInfoList = _IsLinux ? GetLinuxProperties(systemInformationType) : systemInformationType.GetProperties();
			foreach (var pinfo in propertyInfoList)
			{
				try
				{
					var sdVar = new SdVar();
					sdVar.Source = new ObjectName(this).Name;
					sdVar.VarType = SdVarTbl.VarType.Opinion;
					sdVar.Name = pinfo.Name;
					sdVar.Value = pinfo.GetValue(null, null).ToString();
					_Properties.Add(sdVar);
					// When using RDP to Windows 7 SP1 machine Windows.Forms will have get PrimaryMonitorSize
					// exceptions - so lets just catch the IF we can get it
					if(pinfo.Name.Equals("PrimaryMonitorSize"))
					{
						var size = (System.Drawing.Size)pinfo.GetValue(null, null);
						OsInfo.Current.PrimaryHeight = size.Height.ToString();
						OsInfo.Current.PrimaryWidth = size.Width.ToString();
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// GetProperty gives null for a name with no property; that null entry then throws in
		/// OnPreCollect and is skipped by its catch.
		/// </summary>
		private IEnumerable<System.Reflection.PropertyInfo> GetLinuxProperties(Type type)
		{
			var list = new List<System.Reflection.PropertyInfo>();
			foreach(var name in Enum.GetNames(typeof(DbVar)))
			{
				try
				{
					list.Add(type.GetProperty(name));
				}
				catch
				{
				}
			}
			return list;
		}

		/// <summary>
		/// Fields are filled from the Opinion rows; Get falls back to the type default, such as
		/// false or null, when a row can't be read.
		/// </summary>
		void WriteSystemInformation(Db db)
		{
			new Alvovio.Diag.Os.SystemInformation
			{
				BootMode = Get<System.Windows.Forms.BootMode>(db, DbVar.BootMode),
				DbcsEnabled = Get<bool>(db, DbVar.DbcsEnabled),
				TerminalServerSession = Get<bool>(db, DbVar.TerminalServerSession),
				ComputerName = Get<string>(db, DbVar.ComputerName),
				UserDomainName = Get<string>(db, DbVar.UserDomainName),
				UserName = Get<string>(db, DbVar.UserName),
			}.Write(db);
		}
		T Get<T>(Db db, DbVar dbVarName)
		{
			try
			{
				return SdVar.Get<T>(db, dbVarName.ToString(), SdVarTbl.VarType.Opinion);
			}
			catch (Exception)
			{
			}

			return default(T);
		}

		/// <summary>
		/// Lists rows of type DbVar or Opinion, sorted by name and then by value.
		/// </summary>
		internal void WriteView()
		{
			var sql = new Sql(Db, SdVarTbl.ToString());
			sql.AddFields(SdVarTbl.Name, SdVarTbl.Value);

			sql.Where.Or<int>(SdVarTbl.VarTypeI, SqlWhere.Operator.Eq, (int)SdVarTbl.VarType.DbVar);
			sql.Where.Or<int>(SdVarTbl.VarTypeI, SqlWhere.Operator.Eq, (int)SdVarTbl.VarType.Opinion);
			sql.AddOrderBy(SdVarTbl.Name, SqlInst.OrderBy.Asc);
			sql.AddOrderBy(SdVarTbl.Value, SqlInst.OrderBy.Asc);

			new ScGridView(sql, new ObjectName(this), @"Os_LT\Info_LT\SystemMetrics_LT").Write(Db);
		}
	}

	/// <summary>
	/// A single OsInfo, created by the static constructor, holds the OS_Info parameters sent by
	/// Load.
	/// </summary>
	public class OsInfo : Ping
	{
		readonly static OsInfo _Instance;

		public static OsInfo Current { get { return _Instance; } }

		internal OsInfo() : base()
		{
			Module = "OS_Info";
			ReplaceFirstOccurrence = false;
		}

		/// <summary>
		/// Each setter appends a Parameter, so setting a property twice adds two entries; none of
		/// these properties can be read.
		/// </summary>
		public string OsName { set { ParameterList.Add(new Parameter("OsName", value)); } }
		public string OsType { set { ParameterList.Add(new Parameter("OsType", value)); } }
		public string OsArch { set { ParameterList.Add(new Parameter("OsArch", value)); } }
		public string OsPlatformType { set { ParameterList.Add(new Parameter("OsPlatformType", value)); } }
		public string OsServicePack { set { ParameterList.Add(new Parameter("OsServicePack", value)); } }
		public string OsEnglishName { set { ParameterList.Add(new Parameter("OsEnglishName", value)); } }
		public string OsIsoLang { set { ParameterList.Add(new Parameter("OsIsoLang", value)); } }
		public string DotNet { set { ParameterList.Add(new Parameter("DotNet", value)); } }
		public string DotNetMax { set { ParameterList.Add(new Parameter("DotNetMax", value)); } }
		public string DotNetClr { set { ParameterList.Add(new Parameter("DotNetCLR", value)); } }
		public string SyvenorNetwork { set { ParameterList.Add(new Parameter("SyvenorNetwork", value)); } }
		public string PrimaryWidth { set { ParameterList.Add(new Parameter("PrimaryWidth", value)); } }
		public string PrimaryHeight { set { ParameterList.Add(new Parameter("PrimaryHeight", value)); } }
	
		static OsInfo()
		{
			_Instance = new OsInfo();
		}
	}
}
