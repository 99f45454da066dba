using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products.BEDB
{
	/// <summary>
	/// All BEDB Cmds and Reports use an instance of class BEDB_Common to retrieve BEDB data.
	/// 
	/// Hierarchy:
	/// 	BEDB_Common: SQLSERVER class used to retrieve data from the BEDB, inherits CommonDb
	/// 		BEDbCmd: Base class for Diag Commands that use BEDB querie data, inherits ScriptCmd
	/// 			<concrete Cmd implementations>: Each cmd gets data from the database and places data in WinSemData, ModelData or Objects tables for later use
	/// 		
	///  Currently, this only supports MSSQL direct connection, not the sad_sa communication method
	/// </summary>
	public class BEDB_Common : Alvovio.Diag.Framework.CommonDb, IDisposable
	{
		/// <summary>
		/// State comes from the CommonDb base, so this reads the live connection state; the empty
		/// setter ignores any assignment.
		/// </summary>
		public System.Data.ConnectionState DB_State { get { return State; } private set { } }
		private const string REG_BEDB_KEY = @"SOFTWARE\Alvovio\Backup Exec For Windows\BEDatabase";
		private const string REG_BEDB_INSTANCE = "Server Database Instance Name";
		private const string BEDB_DEFAULT_INST = "BKUPEXEC";
		private const string REG_BEDB_SERVER = "Server Database Server Name";
		/// <summary>
		/// Formatted as server\instance with Windows integrated authentication against the BEDB
		/// database, e.g. "SERVER=HOST1\BKUPEXEC;DATABASE=BEDB;...".
		/// </summary>
		private const string SQL_CONNECT_STR = @"SERVER={0}\{1};DATABASE=BEDB;Integrated Security=true;App=DalreLin";
		public string _SystemName = "";
	
		#region Constants for Columns
		public const int DEVICE_TYPE_UNKNOWN = 0;
		public const int DEVICE_TYPE_MACHINE = 1;
		public const int DEVICE_TYPE_DRIVE = 2;
		public const int DEVICE_TYPE_CHANGER = 3;
		public const int DEVICE_TYPE_VAULT = 4;
		public const int DEVICE_TYPE_BACKUP_TO_DISK = 5;
		public const int DEVICE_TYPE_DEVICE_POOL = 6;
		public const int DEVICE_TYPE_DEVICE_POOL_REMOVABLE_DISK = 7;
		public const int DEVICE_TYPE_DEVICE_POOL_TAPE_CARTRIDGE = 8;

		public const UInt32 DEVICE_STATE_SUSPEND_JOB_SUBMISSION = 0x0010;
		public const UInt32 DEVICE_STATE_SUSPEND_JOB_PROCESSING = 0x0008;
		public const UInt32 DEVICE_STATE_PAUSED = 0x0004;
		public const UInt32 DEVICE_STATE_ONLINE = 0x0002;
		public const UInt32 DEVICE_STATE_ENABLED = 0x0001;

		public const UInt32 BACKUP_TO_DISK_FEATURE_REMOVABLE_MEDIA = 0x80000000;
		public const UInt32 BACKUP_TO_DISK_FEATURE_READONLY_DEVICE = 0x40000000;
		public const UInt32 BACKUP_TO_DISK_FEATURE_AUTO_SLOT_DISMOUNT = 0x20000000;

		public const UInt32 ADAMM_STORAGE_TYPE_UNKNOWN = 0x0;
		public const UInt32 ADAMM_STORAGE_TYPE_FIXED_B2D = 0x1;
		public const UInt32 ADAMM_STORAGE_TYPE_TAPE_CARTRIDGE = 0x2;
		public const UInt32 ADAMM_STORAGE_TYPE_DISK_CARTRIDGE = 0x4;
		public const UInt32 ADAMM_STORAGE_TYPE_CLOUD = 0x8;
		public const UInt32 ADAMM_STORAGE_TYPE_DISK = 0xA;
		public const UInt32 ADAMM_STORAGE_TYPE_SPN = 0x10;

		public const string FMT_SCSI_ADDR = "{0}:{1}:{2}:{3}";
		public const string FMT_DEV_GUID = "{0}, {1}";
		public const string FMT_DEV_ELEMENT = "{0}, {1}";
		public const string FMT_ELEMENT_DELIM = " | ";
		public const string FMT_BLOCK_LIMIT = "{0} min, {1} max";
		public const string FMT_SCSI_ADDR_STR = "{0}:{1}:{2}:{3}";
		public const string BEDB_ZERO_GUID = "00000000-0000-0000-0000-000000000000";
		#endregion

		#region Constructors and Destructors
		/// <summary>
		/// Every exception is swallowed here, so a failed registry read or SQL open still yields an
		/// object; callers must check DB_State before querying.
		/// </summary>
		public BEDB_Common()
		{
			try
			{
				_SystemName = GetSystemName();
				string connectionString = GetConnectionString();
				// An empty string means the registry root could not be opened, and no connection
				// is attempted.
				if (!String.IsNullOrEmpty(connectionString))
				{
					OpenMSSQLWithConnectString(connectionString);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The finalizer reuses Dispose, which only closes a connection that is not already Closed.
		/// </summary>
		~BEDB_Common()
		{
			Dispose();
		}
		#endregion
		#region IDisposable Members
		/// <summary>
		/// Errors while closing are swallowed so that Dispose never throws, including when called
		/// from the finalizer.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (State != System.Data.ConnectionState.Closed)
				{
					Close();
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion
		//SQL Server connect string
		private string GetConnectionString()
		{
			string connectString = "";
			string instanceName = "";
			string serverName = "";
			//Figure out BEDB Instance name
			Alvovio.Diag.Framework.Win.RegKey bedbKey;
			// Returning the empty string here tells the constructor to skip opening the
			// connection.
			if (!Alvovio.Diag.Framework.Win.RegKey.TryOpen(Alvovio.Diag.Framework.Win.RegHive.pHKEY_LOCAL_MACHINE, SystemView.DefaultView, out bedbKey))
			{
				return connectString;
			}
			// The result of OpenSubkey is used without a check; if it fails, the exception is
			// caught by the constructor.
			Alvovio.Diag.Framework.Win.RegKey bedbSubKey = bedbKey.OpenSubkey(REG_BEDB_KEY);
			instanceName = bedbSubKey.GetStringValue(REG_BEDB_INSTANCE, "");
			// A missing or empty instance value falls back to the default instance name BKUPEXEC.
			if (String.IsNullOrEmpty(instanceName))
			{
				instanceName = BEDB_DEFAULT_INST;
			}
			serverName = bedbSubKey.GetStringValue(REG_BEDB_SERVER, "");
			// A missing server value means the database is assumed to be on the local machine.
			if (String.IsNullOrEmpty(serverName))
			{
				serverName = GetSystemName();
			}
			connectString = String.Format(SQL_CONNECT_STR, serverName, instanceName);
			return connectString;
		}

		public String GetSystemName()
		{
			return System.Environment.MachineName;
		}
	}
}
