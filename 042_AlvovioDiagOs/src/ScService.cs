/*
 * Describes the expected state of Windows services and acts on them. ScService holds per-service
 * rules: which status to report for install state, running state, start mode and exit code, plus
 * privilege resources resolved through LookupFromResources. ScServices gathers these into a list
 * and hands it to one ScServicesAll command in Run. ScStopService, ScStartService and
 * ScRestartService drive a named service through ServiceController and wait for the target state.
 * ScServerType writes the machine's server-type bitmask and each flag it contains to the database
 * inside one transaction, then a grid view over them.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Runtime.Serialization.Json;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;

namespace Alvovio.Diag.Os
{
	public class ScService: ScriptItem
	{
		/// <summary>
		/// Each flag's bit position equals the numeric start mode that InterpretStartMode tests, so
		/// 0x04 is bit 2. The lower-case and alternative names are aliases of the same values, so
		/// either spelling gives the same flag.
		/// </summary>
		[Flags]
		public enum StartMode {
			BootStart	= 0x01,
			SystemStart	= 0x02,
			AutoStart	= 0x04,
			DemandStart	= 0x08,
			ManualStart	= DemandStart,
			Disabled	= 0x10,
			/// <summary>
			/// AnyEnabled covers Boot through Demand (0x01|0x02|0x04|0x08); Any also includes
			/// Disabled.
			/// </summary>
			AnyEnabled	= 0x0F,
			Any			= 0x1F,
			AutoDelayedIfRunning = AutoStart,
			Boot		= BootStart,
			System		= SystemStart,
			Auto		= AutoStart,
			Manual		= DemandStart,
			manual = ManualStart,
			auto = AutoStart,
			Automatic = AutoStart, // the DLP Enforce and NBU service lists
		}
		public static class ExitCodes {
			public static int[]	Ok			= new int[]{ 0 };
			public static int[]	OkOrNeverRun= new int[]{ 0, 1077 };
		}

		public string					ServiceName { get; set; }
		public string					ServiceNameLt { get; set; }
		public StatusType				StatusIfInstalled { get; set; }
		public StatusType				StatusIfNotInstalled { get; set; }
		public StatusType				StatusIfStartModeNotMatch { get; set; }
		public StatusType				StatusIfExitCodeNotMatch { get; set; }
		public bool						GetLogOnAsGroupMembership { get; set; }
		public StatusType				StatusIfLoginUserNotSystemAccount { get; set; }
		public bool						TestLoginUserPermissionsIfNotSystemAccount { get; set; }
		public bool						TestLoginUserGroupMembershipIfNotSystemAccount { get; set; }
		public SvcUserPrivs				PrivsOff { get; set; }
		public SvcUserPrivs				PrivsOn { get; set; }

		public bool						IsADriver { get; set; }
		public bool						IsDisplayedIfStopped { get; set; }
		public StatusType				StatusIfNotRunning { get; set; }
		public StatusType				StatusIfRunning { get; set; }

		public bool						CollapseToOneTest { get; set; }
		public int[]					AcceptableExitCodes { get; set; }
		public StartMode				AcceptableStartModes { get; set; }
		public List<string>				MSIFeatureList { get; set; }

		public ScService() {
			StatusIfNotRunning				= StatusType.Info;
			StatusIfRunning					= StatusType.Info;
			StatusIfInstalled				= StatusType.Info;
			StatusIfNotInstalled			= StatusType.Fatal;
			StatusIfStartModeNotMatch		= StatusType.Fatal;
			StatusIfExitCodeNotMatch		= StatusType.Fatal;
			// With these defaults, running state and installation report only Info, but a missing
			// service, an unaccepted start mode or an unaccepted exit code is Fatal; a disabled
			// service fails the default AnyEnabled check.
			AcceptableStartModes			= StartMode.AnyEnabled;
			GetLogOnAsGroupMembership		= false;
			StatusIfLoginUserNotSystemAccount	= StatusType.Warning;
			TestLoginUserPermissionsIfNotSystemAccount = false;
			TestLoginUserGroupMembershipIfNotSystemAccount = false;
		}

		public ScService(string serviceName)
		: this() {
			ServiceName = serviceName;
		}

		/// <summary>
		/// Builds on the defaults: errorIfNotRunning raises the not-running status to Fatal, and
		/// errorIfNotInstalled set to false lowers the not-installed status to Verbose. A null
		/// acceptableExitCodes leaves InterpretExitCode on its fallback list.
		/// </summary>
		public ScService(
			string serviceName, 
			StartMode acceptableStartModes, 
			int[] acceptableExitCodes, 
			bool errorIfNotRunning   = false, 
			bool errorIfNotInstalled = true, 
			bool collapse = true, 
			List<string> msiFeatureList = null)
		: this() {
            ServiceName = serviceName;
			AcceptableStartModes = acceptableStartModes;
			AcceptableExitCodes = acceptableExitCodes;
			if (errorIfNotRunning)
				StatusIfNotRunning = StatusType.Fatal;
			if (!errorIfNotInstalled)
				StatusIfNotInstalled = StatusType.Verbose;

			CollapseToOneTest = collapse;
			MSIFeatureList = msiFeatureList;
		}

        public virtual StatusType InterpretInstallStatus(bool installed) {
            if (installed) {
                return StatusIfInstalled;
            } else {
                return StatusIfNotInstalled;
            }
        }

        public virtual StatusType InterpretRunningStatus(ServiceTbl.ServiceStatus running) {
            if (running == ServiceTbl.ServiceStatus.Running) { 
                return StatusIfRunning;
            }
			return StatusIfNotRunning;
        }

		public virtual StatusType InterpretStartMode(ServiceTbl.ServiceStartMode mode) {
			int i = (int)mode;
			// The mode value selects a bit: mode 2 tests 1<<2 = 0x04 (AutoStart), and mode 4 tests
			// 0x10 (Disabled). Values outside 0..4 skip the mask test.
			if (0 <= i && i <= 4 && ((int)AcceptableStartModes & (1 << i)) != 0) {
				return StatusType.Info;
			}
			// A value of -1 is reported as Discovery rather than as a mismatch; any other value
			// outside the mask falls to StatusIfStartModeNotMatch.
			if (i == -1) {
				return StatusType.Discovery;
			}
			return StatusIfStartModeNotMatch;
        }

        /// <summary>
        /// An empty configured array matches no code, so every exit code then yields
        /// StatusIfExitCodeNotMatch.
        /// </summary>
        public virtual StatusType InterpretExitCode(int code) {
            // Without configured codes, ExitCodes.OkOrNeverRun applies: success or
            // ERROR_SERVICE_NEVER_STARTED (0x435, 1077).
            if ((AcceptableExitCodes ?? ExitCodes.OkOrNeverRun).Contains(code)) {
                return StatusType.Info;
            } 
			return StatusIfExitCodeNotMatch;
        }

		/// <summary>
		/// Resolves both privilege resources against the script command; an unset one is skipped.
		/// </summary>
		public override void LookupFromResources(ScriptCmd scriptCmd)
		{
			if(PrivsOff != null)
				PrivsOff.Lookup(scriptCmd);

			if(PrivsOn != null)
				PrivsOn.Lookup(scriptCmd);			
		}
	}

	[System.Windows.Markup.ContentProperty("Services")]
	public class ScServices : CollectorWin {
		protected override bool AddNameToSource { get { return true; } }

		public List<ScService> Services {
			get; private set;		// Make private so XAML can't see it
		}

		public bool						GetUserGroups { get; set; }

		public ScServices() {
			// A fresh GUID gives each instance a distinct name, which Run passes to DirectCmd.
			Name = System.Guid.NewGuid().ToString();
			GetUserGroups = true;
			Services = new List<ScService>();
		}

		/// <summary>
		/// Unlike the parameterless constructor, this one leaves GetUserGroups false and uses the
		/// given list as is.
		/// </summary>
		public ScServices(List<ScService> services) {
			Name = System.Guid.NewGuid().ToString();
			Services = services;
		}

		/// <summary>
		/// Hands the whole service list to one ScServicesAll command. Success is returned
		/// unconditionally; an exception from DirectCmd propagates to the caller.
		/// </summary>
		public override SdCmdTbl.Status Run() {
			var cmd = new ScServicesAll(true);
			cmd.getUserGroups = GetUserGroups;
			cmd.GetServiceList = Services;
			cmd.DirectCmd(new ObjectName(), Name, this);
			return SdCmdTbl.Status.Success;
		}
	}

	public class ScStopService: Collector {
		public string Service { get; set; }
		public int TimeoutMS { get; set; }

		public override SdCmdTbl.Status Run() {
			if (string.IsNullOrEmpty(Service)) {
				throw new ArgumentException("Service must be specified");
			}
			// A zero timeout becomes 15 seconds and is written back to the property, so later runs
			// see 15000.
			if (TimeoutMS == 0) {
				TimeoutMS = 15000;
			}
            using (ServiceController service = new ServiceController(Service)) {
				service.Stop();
				// WaitForStatus throws System.ServiceProcess.TimeoutException if the service has
				// not stopped within the timeout.
				service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(TimeoutMS));
            }
			return SdCmdTbl.Status.Success;
		}
	}

	public class ScStartService: Collector {
		public string Service { get; set; }
		public int TimeoutMS { get; set; }

		public override SdCmdTbl.Status Run() {
			if (string.IsNullOrEmpty(Service)) {
				throw new ArgumentException("Service must be specified");
			}
			if (TimeoutMS == 0) {
				TimeoutMS = 15000;
			}
            using (ServiceController service = new ServiceController(Service)) {
				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(TimeoutMS));
            }
			return SdCmdTbl.Status.Success;
		}
	}

	public class ScRestartService: Collector {
		public string Service { get; set; }
		public int TimeoutMS { get; set; }

		public override SdCmdTbl.Status Run() {
			if (string.IsNullOrEmpty(Service)) {
				throw new ArgumentException("Service must be specified");
			}
			if (TimeoutMS == 0) {
				TimeoutMS = 15000;
			}
            // Start is issued only after the stop wait returns. Each wait gets the full timeout,
            // so a restart may block for up to twice TimeoutMS (30 s with the default).
            using (ServiceController service = new ServiceController(Service)) {
				service.Stop();
				service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(TimeoutMS));
				service.Start();
				service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(TimeoutMS));
            }
			return SdCmdTbl.Status.Success;
		}
	}

    public class ScServerType : Collector {
        public override SdCmdTbl.Status Run() {
			// All rows below are written inside one transaction, which is closed after the view is
			// written.
			Sql.TransactionBegin(Db);
			// SV_TYPE stores the whole bitmask as a decimal string; for example, mask 0x3 is
			// stored as "3".
			var svType = (Network.SvType)Network.GetServerType();
            new SdVar {
                Source = new ObjectName(this).Name,
                VarType = SdVarTbl.VarType.StringVarHistoryData,
                Name = "SV_TYPE",
                Value = ((int)svType).ToString(),
            }.Write(Db);

			// For the two-column name/description table, Length / Rank yields the row count: 20
			// cells / 2 = 10 rows.
			int listLen = Network.ServerList.Length / Network.ServerList.Rank;

			for (int i = 0; i < listLen; ++i) {
				// Column 0 holds the SvType member name, which is parsed back to its flag; column
				// 1 holds the description. A flag is kept only when all its bits are set in the
				// mask: mask 0x3 keeps 0x1 and 0x2 but not 0x4.
				var svFlag = (Network.SvType)Enum.Parse(typeof(Network.SvType), Network.ServerList[i, 0]);
				if ((svType & svFlag) == svFlag) {
					int svCode = (int)svFlag;
					string svName = svFlag.ToString();
					string svDesc = Network.ServerList[i, 1];
					new ServerType(svCode, svName, svDesc).Write(Db);
				}
			}
			WriteView();
			Sql.TransactionEnd(Db);
			return SdCmdTbl.Status.Success;
		}

		private void WriteView() {
			Sql sql;

			// The grid lists the stored server types sorted ascending by SvTypeI, under the
			// Os_LT\Info_LT\ServerType_LT path.
			sql = new Sql(Db, ServerTypeTbl.ToString());
			sql.AddFields(ServerTypeTbl.SvType, ServerTypeTbl.SvType, ServerTypeTbl.Desc);
			sql.AddOrderBy(ServerTypeTbl.SvTypeI, Sql.OrderBy.Asc);
			new ScGridView(sql, new ObjectName(this), 
				@"Os_LT\Info_LT\ServerType_LT") {
			}.Write(Db);
		}
    }
}
