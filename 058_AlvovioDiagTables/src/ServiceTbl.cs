/*
 * Stores one row per service or driver, with its state, type, start mode, binary paths, logon
 * account and exit codes. Service holds a row's values, and each property's attribute ties it to a
 * column of ServiceTbl.Fields. ServiceTbl supplies the table name, the column enum, the enums
 * those values are stored as, and static Field builders. Each enum-typed property maps to two
 * columns, an Int and a VarChar. Service.Lookup builds its filter from those builders, and
 * LookupMissingFileXRefList hands the FileIdFK builder to a file helper.
 */
namespace Alvovio.Diag.Tables {
  using System.Collections.Generic;
  using Alvovio.Diag.Framework;

  public class Service : TableRow<Service, ServiceTbl>, IGetMissingFileXRef<Service>, IGetMissingXRef<Service> {
    #region Table fields

    /// <summary>
    /// RowId is an Identity column and is not part of the key. The key is ServiceName_LTH together
    /// with FileIdFK.
    /// </summary>
    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.RowId)]
    public long RowId { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.CanPauseAndContinue_LTH)]
    public bool CanPauseAndContinue { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.CanShutdown_LTH)]
    public bool CanShutdown { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.CanStop_LTH)]
    public bool CanStop { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.DisplayName_LTH)]
    public string DisplayName { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ServiceName_LTH)]
    public string ServiceName { get; set; }

    /// <summary>
    /// The status is stored twice: its number in StatusI and its text in Status_LTHD. ServiceType,
    /// ServiceTypeBasic and ServiceStartMode below follow the same two-column pattern.
    /// </summary>
    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.StatusI, ServiceTbl.Fields.Status_LTHD)]
    public ServiceTbl.ServiceStatus ServiceStatus { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ServiceTypeI, ServiceTbl.Fields.ServiceType_LTHD)]
    public ServiceTbl.ServiceType ServiceType { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ServiceTypeBasicI, ServiceTbl.Fields.ServiceTypeBasic_LTHD)]
    public ServiceTbl.ServiceTypeBasic ServiceTypeBasic { get; set; }

    /// <summary>
    /// FileIdFK is a BigInt key column, so one service name can appear in several rows, once per
    /// FileId value.
    /// </summary>
    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.FileIdFK)]
    public long FileId { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ServiceBinaryFile)]
    public string ServiceBinaryFile { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ServiceFile)]
    public string ServiceFile { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ServiceArg_LTHD)]
    public string ServiceArg { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.NativePath)]
    public bool IsNativePath { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.StartModeI, ServiceTbl.Fields.StartMode_LTHD)]
    public ServiceTbl.ServiceStartMode ServiceStartMode { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.TagId)]
    public int TagId { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.LogonAs_LTH)]
    public string LogonAs { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ExitCode_LTH)]
    public int ExitCode { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ExitCodeSpecific_LTH)]
    public int ExitCodeSpecific { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ProcessId_LTH)]
    public int ProcessId { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.ServiceFlag_LTH)]
    public int ServiceFlag { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.UsedBy_LTH)]
    public string UsedBy { get; set; }

    [FieldProperty(typeof(ServiceTbl), ServiceTbl.Fields.DependOn_LTH)]
    public string DependOn { get; set; }

    #endregion

    /// <summary>
    /// Lookup a row by service name in the service table.
    /// </summary>
    /// <param name="db">Database. Cannot be null.</param>
    /// <param name="serviceName">Service name. Cannot be null.</param>
    public static Service Lookup(Db db, string serviceName) {
      // The filter is a single Equal test on ServiceName_LTH. The name alone is not the whole key,
      // so more than one row can match.
      SqlWhere where = new SqlWhere();
      where.And(ServiceTbl.ServiceName_LTH, SqlWhere.Operator.Equal, serviceName);
      // Passes the filter to the inherited Lookup(Db, SqlWhere) overload, which decides the result
      // when no row or several rows match.
      return Lookup(db, where);
    }

    /// <summary>
    /// Reads no field of this instance. It passes the Service and ServiceTbl types and the FileIdFK
    /// column to the generic FsFiles helper, which does the work.
    /// </summary>
    public ICollection<Service> LookupMissingFileXRefList(Db db) {
      return FsFiles.GetMissingFileXRefs<Service, ServiceTbl>(db, ServiceTbl.FileIdFK);
    }
  }

  public class ServiceTbl : Table {
    /// <summary>
    /// Values 1 to 7 follow the Win32 service state numbers from SERVICE_STOPPED to SERVICE_PAUSED,
    /// with 0 for an unknown state. The names after Paused are aliases with the same numbers, so
    /// Enum.Parse of "STATE_RUNNING" or "ServiceRunning" gives 4, as "Running" does. Enum.ToString
    /// of such a value may print any of its names.
    /// </summary>
    public enum ServiceStatus {
      Unknown = 0,
      Stopped = 1,
      StartPending = 2,
      StopPending = 3,
      Running = 4,
      ContinuePending = 5,
      PausePending = 6,
      Paused = 7,
      // the EPMP update report's name
      ServiceRunning = Running,
      // the NBU report's name for a service it has not looked up yet
      NotInstalled = Unknown,
      // the BackupExec PDDE report's name for a service that is installed and not running
      INSTALLED = Stopped,
      // the EV reports' names (the Win32 SERVICE_* state names)
      UNKNOWN = Unknown, STATE_STOPPED = Stopped, STATE_STARTING = StartPending, STATE_STOPPING = StopPending, STATE_RUNNING = Running, STATE_CONTINUEING = ContinuePending, STATE_PAUSING = PausePending, STATE_PAUSED = Paused,
    };

    /// <summary>
    /// Values are the Win32 service type bits: KernelDriver 1, FileSystemDriver 2, Adapter 4,
    /// RecognizerDriver 8, Win32OwnProcess 16, Win32ShareProcess 32 and InteractiveProcess 256.
    /// Combined entries are ORs, e.g. Win32OwnProcessInteractive 272 = 16 | 256 and
    /// Win32ShareProcessInteractive 288 = 32 | 256.
    /// </summary>
    public enum ServiceType {
      Unknown = 0,
      Adapter = 4,
      FileSystemDriver = 2,
      InteractiveProcess = 256,
      KernelDriver = 1,
      RecognizerDriver = 8,
      Win32OwnProcess = 16,
      Win32ShareProcess = 32,
      Win32OwnProcessInteractive = 272,
      /// <summary>
      /// The aliases after this entry are ORs as well: Driver 3 = 1 | 2, KernelDriverInteractive
      /// 257 = 1 | 256 and DriverInteractive 259 = 3 | 256. The enum has no [Flags] attribute, so a
      /// stored 3 prints as "Driver" rather than as a comma list.
      /// </summary>
      Win32ShareProcessInteractive = 288,
      // driver types with more than one bit, as scServicesAll names them
      Driver = KernelDriver | FileSystemDriver, KernelDriverInteractive = KernelDriver | InteractiveProcess, DriverInteractive = Driver | InteractiveProcess,
    };

    /// <summary>
    /// This is a coarser split with its own numbering, 1 to 3. Casting from ServiceType changes the
    /// meaning: ServiceType.KernelDriver (1) cast to this enum reads as Service. KernelService and
    /// Driver are aliases for 2, and InteractiveService is an alias for 1.
    /// </summary>
    public enum ServiceTypeBasic {
      Unknown = 0,
      Service = 1,
      KernelDriver = 2,
      FileSystemDriver = 3,
      KernelService = KernelDriver, // SmrScanLP's name
      Driver = KernelDriver, InteractiveService = Service, // scServicesAll's names
    };

    /// <summary>
    /// Values 0 to 4 follow the Win32 start-type numbers, from boot start to disabled. Invalid is
    /// -1, outside that range, so it cannot be mistaken for a real start mode.
    /// </summary>
    public enum ServiceStartMode {
      BootStart = 0,
      SystemStart = 1,
      AutoStart = 2,
      DemandStart = 3,
      Disabled = 4,

      Invalid = -1,
    };

    /// <summary>
    /// Only two codes are named. 1077 is the Win32 error number for a service that was never
    /// started. Any other int cast to this enum prints as its number, e.g. 5 prints "5".
    /// </summary>
    public enum ServiceExitCode {
      Ok = 0,
      NeverStarted = 1077,
    };
  
    /// <summary>
    /// Every Field built below carries this name, so changing it changes the table that all queries
    /// on ServiceTbl address.
    /// </summary>
    private const string _tableName = "ServiceTbl";
    
    /// <summary>
    /// This method is static and hides Object.ToString, so ServiceTbl.ToString() called on the type
    /// returns the table name. ToString called on an instance still runs the inherited method.
    /// </summary>
    public static new string ToString() {
      return _tableName;
    }

    /// <summary>
    /// Each member's FieldEnum attribute gives the column's SQL type, and FieldIndex.PK marks the
    /// two key columns. The Service properties name these members in their attributes, so renaming
    /// a member means updating that attribute too.
    /// </summary>
    public enum Fields {
      [FieldEnum(FieldType.Identity)]
        RowId,
      [FieldEnum(FieldType.Bit)]
        CanPauseAndContinue_LTH,
      [FieldEnum(FieldType.Bit)]
        CanShutdown_LTH,
      [FieldEnum(FieldType.Bit)]
        CanStop_LTH,
      [FieldEnum(FieldType.VarChar)]
        DisplayName_LTH,
      [FieldEnum(FieldType.VarChar, FieldIndex.PK)]
        ServiceName_LTH,
      [FieldEnum(FieldType.Int)]
        StatusI,
      [FieldEnum(FieldType.VarChar)]
        Status_LTHD,
      [FieldEnum(FieldType.Int)]
        ServiceTypeI,
      [FieldEnum(FieldType.VarChar)]
        ServiceType_LTHD,
      [FieldEnum(FieldType.Int)]
        ServiceTypeBasicI,
      [FieldEnum(FieldType.VarChar)]
        ServiceTypeBasic_LTHD,
      [FieldEnum(FieldType.BigInt, FieldIndex.PK)]
        FileIdFK,
      [FieldEnum(FieldType.VarChar)]
        ServiceBinaryFile,
      [FieldEnum(FieldType.VarChar)]
        ServiceFile,
      [FieldEnum(FieldType.VarChar)]
        ServiceArg_LTHD,
      [FieldEnum(FieldType.Bit)]
        NativePath,
      [FieldEnum(FieldType.Int)]
        StartModeI,
      [FieldEnum(FieldType.VarChar)]
        StartMode_LTHD,
      [FieldEnum(FieldType.Int)]
        TagId,
      [FieldEnum(FieldType.VarChar)]
        LogonAs_LTH,
      [FieldEnum(FieldType.Int)]
        ExitCode_LTH,
      [FieldEnum(FieldType.Int)]
        ExitCodeSpecific_LTH,
      [FieldEnum(FieldType.Int)]
        ProcessId_LTH,
      [FieldEnum(FieldType.Int)]
        ServiceFlag_LTH,
      [FieldEnum(FieldType.VarChar)]
        UsedBy_LTH,
      [FieldEnum(FieldType.VarChar)]
        DependOn_LTH,
    };

    public new Fields Columns { get; private set; }
    /// <summary>
    /// Each getter builds a new Field from the table name and one Fields member, so two reads give
    /// two separate Field instances.
    /// </summary>
    public static Field RowId { get { return new Field(_tableName, Fields.RowId); } }
    public static Field CanPauseAndContinue_LTH { get { return new Field(_tableName, Fields.CanPauseAndContinue_LTH); } }
    public static Field CanShutdown_LTH { get { return new Field(_tableName, Fields.CanShutdown_LTH); } }
    public static Field CanStop_LTH { get { return new Field(_tableName, Fields.CanStop_LTH); } }
    public static Field DisplayName_LTH { get { return new Field(_tableName, Fields.DisplayName_LTH); } }
    public static Field ServiceName_LTH { get { return new Field(_tableName, Fields.ServiceName_LTH); } }
    public static Field StatusI { get { return new Field(_tableName, Fields.StatusI); } }
    public static Field Status_LTHD { get { return new Field(_tableName, Fields.Status_LTHD); } }
    public static Field ServiceTypeI { get { return new Field(_tableName, Fields.ServiceTypeI); } }
    public static Field ServiceType_LTHD { get { return new Field(_tableName, Fields.ServiceType_LTHD); } }
    public static Field ServiceTypeBasicI { get { return new Field(_tableName, Fields.ServiceTypeBasicI); } }
    public static Field ServiceTypeBasic_LTHD { get { return new Field(_tableName, Fields.ServiceTypeBasic_LTHD); } }
    public static Field FileIdFK { get { return new Field(_tableName, Fields.FileIdFK); } }
    public static Field ServiceBinaryFile { get { return new Field(_tableName, Fields.ServiceBinaryFile); } }
    public static Field ServiceFile { get { return new Field(_tableName, Fields.ServiceFile); } }
    public static Field ServiceArg_LTHD { get { return new Field(_tableName, Fields.ServiceArg_LTHD); } }
    public static Field NativePath { get { return new Field(_tableName, Fields.NativePath); } }
    public static Field StartModeI { get { return new Field(_tableName, Fields.StartModeI); } }
    public static Field StartMode_LTHD { get { return new Field(_tableName, Fields.StartMode_LTHD); } }
    public static Field TagId { get { return new Field(_tableName, Fields.TagId); } }
    public static Field LogonAs_LTH { get { return new Field(_tableName, Fields.LogonAs_LTH); } }
    public static Field ExitCode_LTH { get { return new Field(_tableName, Fields.ExitCode_LTH); } }
    public static Field ExitCodeSpecific_LTH { get { return new Field(_tableName, Fields.ExitCodeSpecific_LTH); } }
    public static Field ProcessId_LTH { get { return new Field(_tableName, Fields.ProcessId_LTH); } }
    public static Field ServiceFlag_LTH { get { return new Field(_tableName, Fields.ServiceFlag_LTH); } }
    public static Field UsedBy_LTH { get { return new Field(_tableName, Fields.UsedBy_LTH); } }
    public static Field DependOn_LTH { get { return new Field(_tableName, Fields.DependOn_LTH); } }
  }
}
