/*
 * Gathers Windows services and device drivers into the Db tables, along with their dependency
 * rows, binary file info and registry fallbacks, and then registers grid views over the results.
 * Run opens one transaction and either walks every service and driver or expands a requested list
 * by trailing-* masks and by the services each one depends on. Both paths funnel into
 * WriteService. The static _CollectedService map, keyed by lowercased service name, is shared by
 * every instance, so a service already written in this process is skipped. A static flag does the
 * same for the views. Logon accounts seen during collection can afterwards be handed to a
 * ScUserGroups collector. ServiceInfo reads a stored status back, and ViewServiceList builds a
 * name-filtered query over the same table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.ServiceProcess;
using System.Text;
using System.Windows.Markup;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using WinApi = Alvovio.Diag.Framework.WinApi;
using SdOs = Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Tables;

using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// The XAML content of this element sets getUserGroups.
    /// </summary>
    [ContentProperty("getUserGroups")]
    public class ScServicesAll : Collector
    {
        #region Constructors
        /// <summary>
        /// Only this constructor switches getUserGroups on. The other two leave it at false.
        /// </summary>
        public ScServicesAll() { getUserGroups = true; }
        public ScServicesAll(BackgroundWorker workerThread) : base(workerThread) { }
        /// <summary>
        /// Sets addNameToSource, which the AddNameToSource override reports. getUserGroups stays
        /// false.
        /// </summary>
        public ScServicesAll(bool named)
        {
            addNameToSource = named;
        }
        #endregion
        protected override bool AddNameToSource
        {
            get { return addNameToSource; }
        }
        public bool getUserGroups { get; set; }

        /// <summary>
        /// Static, so once one instance has written the views, every later run in the process skips
        /// them.
        /// </summary>
        private static bool _IsViewsWritten = false;
        /// <summary>
        /// Maps each lowercased service name to the RowId of its written row. Nothing in this class
        /// clears it, so WriteService and WriteSelectedServices skip any name already present from
        /// an earlier run.
        /// </summary>
        private static Dictionary<string, long> _CollectedService = new Dictionary<string, long>();
        private bool addNameToSource;
        /// <summary>
        /// Both collectors are created in Run, bound to the same Db, and used by the registry
        /// fallbacks and SetServiceFile.
        /// </summary>
        private FileInfoCollector _FileCollector = null;
        private RegistryCollector _RegCollector = null;

        /// <summary>
        /// Null means Run collects every service and driver. Otherwise only the listed names, masks
        /// and their dependencies are collected.
        /// </summary>
        internal List<ScService> GetServiceList { get; set; }
        internal ScUserGroups _ScUserGroups;
        /// <summary>
        /// Lowercased logon accounts other than the built-in ones. It is refilled by
        /// SetServiceConfig during a run and emptied when Run finishes.
        /// </summary>
        internal List<string> UserList;

        /// <summary>
        /// Merges GetServices (Win32 services) and GetDevices (drivers) into one map keyed by
        /// lowercased name. A duplicate key makes Add throw, and that is swallowed, so the first
        /// entry wins. A failing enumeration is traced, and the other one still runs.
        /// </summary>
        private Dictionary<string, System.ServiceProcess.ServiceController> GetServicesAndDrivers()
        {
            Dictionary<string, System.ServiceProcess.ServiceController> driver_services_found = new Dictionary<string, System.ServiceProcess.ServiceController>();

            try
            {
                System.ServiceProcess.ServiceController[] services_found = ServiceController.GetServices();
                foreach (System.ServiceProcess.ServiceController service_found in services_found)
                {
                    try { driver_services_found.Add(service_found.ServiceName.ToLowerInvariant(), service_found); }
                    catch { }
                }
            }
            catch (Exception ex) { ex.ReportTo(ReportException.To.Trace); }

            try
            {
                System.ServiceProcess.ServiceController[] services_found = ServiceController.GetDevices();
                foreach (System.ServiceProcess.ServiceController service_found in services_found)
                {
                    try { driver_services_found.Add(service_found.ServiceName.ToLowerInvariant(), service_found); }
                    catch { }
                }
            }
            catch (Exception ex) { ex.ReportTo(ReportException.To.Trace); }

            return driver_services_found;
        }

        #region Public Methods
        /// <summary>
        /// Order matters: the collectors need Db inside the open transaction, and all service,
        /// dependency and view rows are written before TransactionEnd. The user-group step runs
        /// after the transaction, and WriteSelectedServices may have changed getUserGroups by then.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            ResetProgress(ProgressModeType.ShowDots, "GetServiceDriver_LT", 100);
            bool collect_all = (GetServiceList == null);

            _ScUserGroups = new ScUserGroups();
            UserList = new List<string>();

            Sql.TransactionBegin(Db);
            _FileCollector = new FileInfoCollector(Db);
            _RegCollector = new RegistryCollector(Db);

            if (collect_all) { WriteAllServices(); }
            else { WriteSelectedServices(); }

            WriteViews();

            Sql.TransactionEnd(Db);

            // Each gathered account becomes a ScGroupUserName whose UserName and Name are both the
            // account. The group collector is then named "<its ToString>.<this Name>" and run
            // through DirectCmd.
            if (getUserGroups)
            {
                ScGroupUserName group_name;
                foreach (string username in UserList)
                {
                    group_name = new ScGroupUserName();
                    group_name.UserName = username;
                    group_name.Name = username;
                    _ScUserGroups.UserNames.Add(group_name);
                }
                _ScUserGroups.Name = _ScUserGroups.ToString() + "." + Name;
                _ScUserGroups.DirectCmd(new ObjectName(), Name, this);
            }
            // Empties the account list so the next Run starts fresh, even though Run also
            // recreates it.
            UserList.Clear();
            return SdCmdTbl.Status.Ok;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Cancellation is checked before each entry. WriteService itself skips names already
        /// collected.
        /// </summary>
        private void WriteAllServices()
        {
            foreach (ServiceController service_ctrl in GetServicesAndDrivers().Values)
            {
                if (IsCanceled) { break; }
                WriteService(service_ctrl);
            }
        }

        private void WriteSelectedServices()
        {
            // Exclude services that have already been collected
            List<string> svcname_found = GetServiceList.ConvertAll(svc => svc.ServiceName.ToLowerInvariant());
            // Names written by any earlier run are dropped up front, so a list made only of those
            // returns at the early exit below.
            svcname_found.RemoveAll(name => _CollectedService.ContainsKey(name));

            // Get user groups for this service instead
            ScService scservice = new ScService();
            scservice.GetLogOnAsGroupMembership = true;
            // Overwrites the flag from the request list. It becomes true only if some entry asks
            // for logon-as group membership. This happens before the early return, so Run's later
            // check follows the list even when nothing new is written.
            getUserGroups = GetServiceList.Exists(svc => svc.GetLogOnAsGroupMembership);

            if (svcname_found.Count == 0) { return; }

            Dictionary<string, System.ServiceProcess.ServiceController> services_available = GetServicesAndDrivers();
            // Dependencies are appended to this queue while it drains, so requested names and
            // their dependencies are processed breadth-first.
            Queue<string> pending_services = new Queue<string>(svcname_found);
            while (pending_services.Count > 0 && !IsCanceled)
            {
                // Dependency names are queued with their original case, so they are lowercased
                // here to match the map keys.
                string svcname_pending = pending_services.Dequeue().ToLowerInvariant();

                // Check for multiple instance masks like "alert*" or "alertnotification"
                List<string> svcname_inst = new List<string>();
                // A trailing * turns the entry into a prefix: "alert*" gives "alert", which
                // matches "alert", "alertnotification" and any other key starting with it. A lone
                // "*" gives an empty prefix that matches every key. A name with no match adds
                // nothing and is silently skipped.
                string svcname_found_mask = (!String.IsNullOrEmpty(svcname_pending) && svcname_pending.EndsWith("*")) ? svcname_pending.Substring(0, svcname_pending.Length - 1) : null;
                if (svcname_found_mask != null)
                {
                    // Looking for multiple instances
                    foreach (string svcname_fnd in services_available.Keys) { if (svcname_fnd.StartsWith(svcname_found_mask)) { svcname_inst.Add(svcname_fnd); } }
                }
                else if (!String.IsNullOrEmpty(svcname_pending) && services_available.ContainsKey(svcname_pending))
                {
                    // Found exact service match
                    svcname_inst.Add(svcname_pending);
                }

                // Process each instance including dependency services
                System.ServiceProcess.ServiceController service_controller;
                foreach (string svcname_inst_found in svcname_inst)
                {
                    if (services_available.TryGetValue(svcname_inst_found, out service_controller))
                    {
                        // Removing the entry means each controller is handled at most once per
                        // call. A name that is queued again as a dependency, or matched by a
                        // second mask, finds nothing, and this also ends dependency cycles.
                        services_available.Remove(svcname_inst_found);

                        // Look for dependency services
                        QueueDependencies(service_controller, pending_services);

                        // Write Service and Objects with ServiceFK
                        WriteService(service_controller);
                    }
                }
            }
        }

        /// <summary>
        /// Enqueues the names of the services this one depends on. A controller whose dependency
        /// list can't be read adds nothing, and a single unreadable entry is skipped.
        /// </summary>
        private void QueueDependencies(ServiceController service, Queue<string> pending_services)
        {
            try { foreach (ServiceController svc_dependent in service.ServicesDependedOn) { try { pending_services.Enqueue(svc_dependent.ServiceName); } catch { } } }
            catch { }
        }

        /// <summary>
        /// Returns true when the list is null or the name can't be read. Otherwise it returns true
        /// only on a case-insensitive ServiceName match.
        /// </summary>
        private bool IsServiceInList(ServiceController serviceController, List<ScService> serviceList)
        {
            if (serviceList != null)
            {
                string service_name = null;
                try { service_name = serviceController.ServiceName; }
                catch { }
                return (service_name != null) ? (serviceList.Find(p => p.ServiceName.Equals(service_name, StringComparison.OrdinalIgnoreCase)) != null) : true;
            }
            return true;
        }

        /// <summary>
        /// Progress shows the display name, or the service name if that fails. Any exception in
        /// this first block, including one while reading the name for the duplicate check, is
        /// swallowed and writing continues.
        /// </summary>
        private void WriteService(ServiceController serviceController)
        {
            try
            {
                // Add service to Progress List as [displayname (servicename)]
                try { IncrementProgress(serviceController.DisplayName); }
                catch (Exception)
                {
                    try { IncrementProgress(serviceController.ServiceName); }
                    catch (Exception) { }
                }

                // Check if already collected
                if (_CollectedService.ContainsKey(serviceController.ServiceName.ToLowerInvariant())) { return; }
            }
            catch (Exception) { }

            // Each setter catches its own failures, so a row is still written with defaults for
            // whatever could not be read.
            Service service = new Service();
            SetDisplayName(service, serviceController);
            SetServiceName(service, serviceController);
            SetServiceStatus(service, serviceController);
            SetServiceType(service, serviceController);
            SetServiceConfig(service, serviceController);
            SetServiceProcess(service, serviceController);
            SetCanPauseAndContinue(service, serviceController);
            SetCanShutdown(service, serviceController);
            SetCanStop(service, serviceController);

            // Write Services
            string usedby_str;
            string dependson_str;
            // The dependency rows are written before the service row, and the joined name lists
            // are stored on it.
            WriteServiceDependency(serviceController, out usedby_str, out dependson_str);
            service.UsedBy = usedby_str;
            service.DependOn = dependson_str;
            try
            {
                service.Write(Db);
                // The key comes from the stored name, which may be "" if the name was unreadable.
                // A duplicate key makes Add throw, which the catch swallows.
                _CollectedService.Add(service.ServiceName.ToLowerInvariant(), service.RowId);
            }
            catch { }
        }

        private void SetDisplayName(Service service, ServiceController serviceController)
        {
            try { service.DisplayName = serviceController.DisplayName; }
            catch { service.DisplayName = ""; }
        }

        private void SetServiceName(Service service, ServiceController serviceController)
        {
            try { service.ServiceName = serviceController.ServiceName; }
            catch { service.ServiceName = ""; }
        }

        private void SetServiceStatus(Service service, ServiceController serviceController)
        {
            // Converts between the two enums by numeric value.
            try { service.ServiceStatus = (ServiceTbl.ServiceStatus)serviceController.Status; }
            catch { service.ServiceStatus = ServiceTbl.ServiceStatus.Unknown; }
        }

        private void SetServiceType(Service service, ServiceController serviceController)
        {
            // Setting both to Unknown first means an exception while reading or casting leaves
            // them Unknown.
            service.ServiceType = ServiceTbl.ServiceType.Unknown;
            service.ServiceTypeBasic = ServiceTbl.ServiceTypeBasic.Unknown;
            try
            {
                service.ServiceType = (ServiceTbl.ServiceType)serviceController.ServiceType;
                // Each type is folded to Driver, Service or InteractiveService (a Service too). The
                // views split on ServiceTypeBasic.Service, so the driver view also lists every
                // Unknown row.
                switch (service.ServiceType)
                {
                    case ServiceTbl.ServiceType.Driver:
                    case ServiceTbl.ServiceType.KernelDriver:
                    case ServiceTbl.ServiceType.FileSystemDriver:
                    case ServiceTbl.ServiceType.RecognizerDriver:
                    case ServiceTbl.ServiceType.DriverInteractive:
                    case ServiceTbl.ServiceType.KernelDriverInteractive:
                        service.ServiceTypeBasic = ServiceTbl.ServiceTypeBasic.Driver;
                        break;
                    case ServiceTbl.ServiceType.Adapter:
                    case ServiceTbl.ServiceType.Win32OwnProcess:
                        service.ServiceTypeBasic = ServiceTbl.ServiceTypeBasic.Service;
                        break;
                    case ServiceTbl.ServiceType.Win32ShareProcess:
                    case ServiceTbl.ServiceType.Win32OwnProcessInteractive:
                    case ServiceTbl.ServiceType.Win32ShareProcessInteractive:
                        service.ServiceTypeBasic = ServiceTbl.ServiceTypeBasic.InteractiveService;
                        break;
                    default:
                        service.ServiceTypeBasic = ServiceTbl.ServiceTypeBasic.Unknown;
                        break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds a comma-separated list of wrapped names: appending "Stop" and then "Pause" gives
        /// "Service_Stop_LT, Service_Pause_LT".
        /// </summary>
        private void AppendToStringBuilder(string value, StringBuilder str)
        {
            if (str.Length > 0) { str.Append(", "); }
            str.Append(AppendLT_Service(value));
        }

        private string AppendLT_Service(string value)
        {
            return "Service_" + value + "_LT";
        }

        /// <summary>
        /// In these three setters, a failed read leaves the Service property at its initial value.
        /// </summary>
        private void SetCanPauseAndContinue(Service service, ServiceController serviceController)
        {
            try { service.CanPauseAndContinue = serviceController.CanPauseAndContinue; }
            catch { }
        }

        private void SetCanShutdown(Service service, ServiceController serviceController)
        {
            try { service.CanShutdown = serviceController.CanShutdown; }
            catch (Exception) { }
        }

        private void SetCanStop(Service service, ServiceController serviceController)
        {
            try { service.CanStop = serviceController.CanStop; }
            catch { }
        }

        /// <summary>
        /// Declaratively demands unmanaged-code permission from callers before the method runs.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        private void SetServiceConfig(Service service, ServiceController serviceController)
        {
            string bin_path = "";
            service.LogonAs = "";
            try
            {
                // The start mode, tag id, logon account and binary path all come from one
                // configuration query.
                WinApi.Service.QUERY_SERVICE_CONFIG query_config = WinApi.Service.GetConfig(serviceController); 
                service.ServiceStartMode = query_config.dwStartType;
                service.TagId = query_config.dwTagId;
                service.LogonAs = query_config.lpServiceStartName;
                bin_path = query_config.lpBinaryPathName;

                // If there is no path in the config, the registry ImagePath is tried. For a kernel
                // or file-system driver named "beep" with neither, the path becomes
                // system32\DRIVERS\beep.sys.
                if (String.IsNullOrEmpty(bin_path))
                {
                    // Registry key stores path info
                    bin_path = GetServiceImagePath(serviceController.ServiceName);

                    // Only drivers would have no path in registry --- assign default
                    if (String.IsNullOrEmpty(bin_path))
                    {
                        if (serviceController.ServiceType == ServiceType.KernelDriver || serviceController.ServiceType == ServiceType.FileSystemDriver)
                        {
                            bin_path = @"system32\DRIVERS\" + serviceController.ServiceName + ".sys";
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // A service removed meanwhile throws here too: the catch below does not take what
                // this handler throws, so it is caught here.
                try
                {
                    // On this fallback, kernel drivers are left without a path. Other entries take
                    // both path and start mode from the registry, and a missing Start value is
                    // cast as -1.
                    if (serviceController.ServiceType != ServiceType.KernelDriver)
                    {
                        bin_path = GetServiceImagePath(serviceController.ServiceName);
                        service.ServiceStartMode = (ServiceTbl.ServiceStartMode)GetServiceStartModeFromRegistry(serviceController.ServiceName);
                    }
                }
                catch { }
            }
            catch { }

            // The path is only resolved to a file when one was found by some route.
            if (!string.IsNullOrEmpty(bin_path)) { SetServiceFile(service, bin_path); }

            // An empty account becomes "LocalSystem" for kernel and file-system drivers and "" for
            // everything else.
            if (String.IsNullOrEmpty(service.LogonAs))
            {
                service.LogonAs = "";
                try
                {
                    if (serviceController.ServiceType == ServiceType.KernelDriver || serviceController.ServiceType == ServiceType.FileSystemDriver)
                    {
                        service.LogonAs = "LocalSystem";
                    }
                }
                catch { }
            }
            else if (getUserGroups && !service.LogonAs.ToLower().Contains("localsystem") && !service.LogonAs.ToLower().Contains("networkservice") && !service.LogonAs.ToLower().Contains("localservice") && !UserList.Contains(service.LogonAs.ToLower()))
            {
                // Reached only with getUserGroups on and an account that contains none of
                // localsystem, networkservice or localservice (case-insensitive). For example, NT
                // AUTHORITY\LocalService is skipped. Each account is stored lowercased and only
                // once.
                UserList.Add(service.LogonAs.ToLower());
            }
        }

        /// <summary>
        /// The service name is appended with Path.Combine to form its key path.
        /// </summary>
        const string RegServicesPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services";

        /// <summary>
        /// Asks the registry collector for the ImagePath value, then looks up the returned id. It
        /// returns "" when the value is absent or anything throws.
        /// </summary>
        private string GetServiceImagePath(string serviceName)
        {
            try
            {
                long value_id = _RegCollector.CollectValue(Path.Combine(RegServicesPath, serviceName), "ImagePath", SystemView.Default);
                StRegValue reg_value = StRegValue.Lookup(_RegCollector.Db, value_id);
                if (reg_value.IsPresent())
                {
                    return reg_value.Value;
                }
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Works like GetServiceImagePath for the Start value, but returns -1 when it is absent or
        /// a step throws.
        /// </summary>
        private int GetServiceStartModeFromRegistry(string serviceName)
        {
            try
            {
                long value_id = _RegCollector.CollectValue(Path.Combine(RegServicesPath, serviceName), "Start", SystemView.Default);
                StRegValue reg_value = StRegValue.Lookup(_RegCollector.Db, value_id);
                if (reg_value.IsPresent())
                {
                   return reg_value.IntValue;
                }
            }
            catch { }
            return -1;
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
        private void SetServiceProcess(Service service, ServiceController serviceController)
        {
            try
            {
                // The exit codes, process id and flags come from one status query. A failure
                // leaves all four at their defaults.
                WinApi.Service.SERVICE_STATUS_PROCESS status_process = WinApi.Service.GetProcessStatus(serviceController);
                service.ExitCode = (int)status_process.dwWin32ExitCode;
                service.ExitCodeSpecific = (int)status_process.dwServiceSpecificExitCode;
                service.ProcessId = (int)status_process.dwProcessId;
                service.ServiceFlag = (int)status_process.dwServiceFlags;
            }
            catch { }
        }

        private void SetServiceFile(Service service, string serviceBinaryPathName)
        {
            // ServiceBinaryFile keeps the raw command line, and ServiceFile and ServiceArg hold
            // its split form.
            service.ServiceBinaryFile = serviceBinaryPathName;
            if (string.IsNullOrEmpty(serviceBinaryPathName)) { return; }
            string exe_path, xargs;
            bool IsNative = false;
            long FileId = 0;
            // A path starting with \??\ is kept whole with no arguments. Otherwise
            // SplitFileCmdLine separates executable from arguments, and if it reports failure the
            // whole string is used as the path.
            if (serviceBinaryPathName.StartsWith(@"\??\")) { exe_path = serviceBinaryPathName; xargs = ""; }
            else if (!WinApi.Path.SplitFileCmdLine(serviceBinaryPathName, out exe_path, out xargs)) { exe_path = serviceBinaryPathName; xargs = ""; }

            try
            {
                // Paths under \systemroot\ and relative paths such as system32\DRIVERS\x.sys are
                // passed through CorrectApiPathSpec.
                if (exe_path.StartsWith(@"\systemroot\", StringComparison.OrdinalIgnoreCase)) { exe_path = SdPath.CorrectApiPathSpec(exe_path); }
                else if (!System.IO.Path.IsPathRooted(exe_path)) { exe_path = SdPath.CorrectApiPathSpec(exe_path); }
            }
            catch { }

            exe_path = WinApi.Path.UnquoteSpaces(exe_path);
            // Quotes are removed before expansion, so "%SystemRoot%\x.exe" becomes an absolute
            // path here.
            exe_path = System.Environment.ExpandEnvironmentVariables(exe_path);

            service.ServiceFile = exe_path;
            service.ServiceArg = xargs;

            try
            {
                // Only rooted paths get file info, so FileId and IsNativePath stay unset
                // otherwise.
                if (System.IO.Path.IsPathRooted(exe_path))
                {
                    // On AMD64, the native view is tried first when the file exists there.
                    // Otherwise, or when that yields id 0, the Wow view is used and IsNative is
                    // false. On other architectures only the Wow view is used.
                    if (App.Current.Architecture == SdOs.OsArchitecture.AMD64 && FileInfoCollector.DoesFileExist(exe_path, SystemView.Default))
                    {
                        FileId = _FileCollector.CollectFileInfo(exe_path, SystemView.Default);
                        IsNative = true;
                    }
                    if (FileId == 0)
                    {
                        FileId = _FileCollector.CollectFileInfo(exe_path, SystemView.Wow);
                        IsNative = false;
                    }
                    service.FileId = FileId;
                    service.IsNativePath = IsNative;
                }
            }
            catch { }
        }

        /// <summary>
        /// Dependent services become Used rows and the UsedBy text, and services depended on become
        /// Depend rows and the DependOn text. The two halves fail independently, so one list can be
        /// empty while the other is filled.
        /// </summary>
        private void WriteServiceDependency(ServiceController serviceController, out string usedByStr, out string dependsOnStr)
        {
            ServiceController[] dependencies;
            StringBuilder usedBy = new StringBuilder();
            StringBuilder dependsOn = new StringBuilder();

            #region Write Used By
            try
            {
                dependencies = serviceController.DependentServices;
                WriteServiceDependency(serviceController.ServiceName, dependencies, ServiceDependencyTbl.Type.Used, usedBy);
            }
            catch { }
            #endregion

            #region Write Depend On
            try
            {
                dependencies = serviceController.ServicesDependedOn;
                WriteServiceDependency(serviceController.ServiceName, dependencies, ServiceDependencyTbl.Type.Depend, dependsOn);
            }
            catch { }
            #endregion
            usedByStr = usedBy.ToString();
            dependsOnStr = dependsOn.ToString();
        }

        /// <summary>
        /// Writes one ServiceDependency row per entry and appends its name, giving text like
        /// "RpcSs, EventLog". An entry that throws is left out of the text without leaving a stray
        /// separator.
        /// </summary>
        private void WriteServiceDependency(string serviceName, ServiceController[] dependList, ServiceDependencyTbl.Type dependType, StringBuilder strList)
        {
            foreach (ServiceController dependService in dependList)
            {
                try
                {
                    ServiceDependency dependency = new ServiceDependency(serviceName, dependService.ServiceName, dependType);
                    dependency.Write(Db);
                    if (strList.Length > 0) { strList.Append(", "); }
                    strList.Append(dependService.ServiceName);
                }
                catch { }
            }
        }
        #endregion Private Methods

        #region Views
        /// <summary>
        /// The flag is set before any view is written, so the views are attempted at most once per
        /// process, even if writing one of them throws.
        /// </summary>
        private void WriteViews()
        {
            if (!_IsViewsWritten)
            {
                ObjectName object_name = new ObjectName(this);
                _IsViewsWritten = true;
                DriverView(object_name);
                ServicesView(object_name);
                SvcHostView(object_name);
            }
        }

        private void DriverView(ObjectName objectName)
        {
            Sql sql = new Sql(Db, ServiceTbl.ToString());
            sql.AddFields(DisplayFields());
            FsFiles.DisplayFileColumns(sql, ServiceTbl.FileIdFK);
            // Selects every row whose basic type is not Service, so this view covers everything
            // the services view leaves out. The same query is registered under two paths.
            sql.Where.And(ServiceTbl.ServiceTypeBasicI, SqlWhere.Operator.NotEq, (int)ServiceTbl.ServiceTypeBasic.Service);
            sql.AddOrderBy(ServiceTbl.DisplayName_LTH, Sql.OrderBy.Asc);
            new ScGridView(sql, objectName, "Os_LT\\Processes_LT\\Drivers_LT").Write(Db);
            new ScGridView(sql, objectName, "Os_LT\\Drivers_LT").Write(Db);
        }

        private void ServicesView(ObjectName objectName)
        {
            Sql sql = new Sql(Db, ServiceTbl.ToString());
            sql.AddFields(DisplayFields());
            FsFiles.DisplayFileColumns(sql, ServiceTbl.FileIdFK);
            // The complement of DriverView's filter, again registered under two tree paths.
            sql.Where.And(ServiceTbl.ServiceTypeBasicI, SqlWhere.Operator.Eq, (int)ServiceTbl.ServiceTypeBasic.Service);
            sql.AddOrderBy(ServiceTbl.DisplayName_LTH, Sql.OrderBy.Asc);
            new ScGridView(sql, objectName, "Os_LT\\Processes_LT\\Services_LT").Write(Db);
            new ScGridView(sql, objectName, "Os_LT\\Services_LT").Write(Db);
        }

        /// <summary>Required fields for views</summary>
        Field[] DisplayFields()
        {
            // These columns are shared by the driver and services views. The file columns are
            // added separately through FileIdFK.
            return new Field[] 
            {
                ServiceTbl.DisplayName_LTH,
                ServiceTbl.ServiceName_LTH,
                ServiceTbl.LogonAs_LTH,
                ServiceTbl.StartMode_LTHD,
                ServiceTbl.Status_LTHD,
                ServiceTbl.ExitCode_LTH,
                ServiceTbl.ServiceTypeBasic_LTHD,
                ServiceTbl.DependOn_LTH,
                ServiceTbl.UsedBy_LTH
            };
        }

        private void SvcHostView(ObjectName objectName)
        {
            Sql sql = new Sql(Db, ServiceTbl.ToString());
            sql.AddFields(SvcHostDisplayFields());
            // The inner join keeps only services whose process id matches a collected process row.
            // Id 0, which belongs to non-running entries, is excluded, and process names must
            // start with SVCHOST in any case.
            sql.Join(Sql.JoinType.Inner, ProcessTbl.ProcessID_LTH, ServiceTbl.ProcessId_LTH);
            FsFiles.DisplayFileColumns(sql, ServiceTbl.FileIdFK);
            sql.Where.And(ServiceTbl.ProcessId_LTH, SqlWhere.Operator.NotEq, 0);
            sql.Where.And(ProcessTbl.ProcessName_LTH, SqlWhere.Operator.StartsWithCaseInsensitive, "SVCHOST");
            sql.AddOrderBy(ServiceTbl.DisplayName_LTH, Sql.OrderBy.Asc);
            new ScGridView(sql, objectName, "Os_LT\\Processes_LT\\SvcHost_LT").Write(Db);
        }

        /// <summary>Required fields for views</summary>
        Field[] SvcHostDisplayFields()
        {
            // The same columns as DisplayFields, with the process name and id placed first.
            return new Field[] 
            {
                ProcessTbl.ProcessName_LTH,
                ServiceTbl.ProcessId_LTH,
                ServiceTbl.DisplayName_LTH,
                ServiceTbl.ServiceName_LTH,
                ServiceTbl.LogonAs_LTH,
                ServiceTbl.StartMode_LTHD,
                ServiceTbl.Status_LTHD,
                ServiceTbl.ExitCode_LTH,
                ServiceTbl.ServiceTypeBasic_LTHD,
                ServiceTbl.DependOn_LTH,
                ServiceTbl.UsedBy_LTH
            };
        }
        #endregion //Views
    }

    public class ServiceInfo
    {
        /// <summary>
        /// Reads one service's stored status by name. Any failure, including an empty result that
        /// cannot convert, returns Unknown.
        /// </summary>
        public static ServiceTbl.ServiceStatus LookupServiceStatus(Db db, string serviceName)
        {
            try
            {
                Sql<ServiceTbl> svc_sql = new Sql<ServiceTbl>(db);
                svc_sql.AddFields(ServiceTbl.StatusI);
                svc_sql.Where.And(ServiceTbl.ServiceName_LTH, SqlWhere.Operator.Eq, serviceName); // use service name for unique row
                return svc_sql.ExecuteScalar<ServiceTbl.ServiceStatus>();
            }
            catch (Exception) { }
            return ServiceTbl.ServiceStatus.Unknown;
        }
    }

    /// <summary>
    /// The XAML content of this element fills the Services list.
    /// </summary>
    [ContentProperty("Services")]
    public class ViewServiceList : ScGridView
    {
        #region Constructors
        /// <summary>
        /// Starts with no query and an empty path. The Sql getter builds the query from Services
        /// instead.
        /// </summary>
        public ViewServiceList() : base((Sql)null, new ObjectName(), "")
        {
            Services = new List<ViewServiceListItem>();
        }
        #endregion
        private static Field[] service_fields = new Field[] 
        {
            ServiceTbl.ServiceName_LTH,
            ServiceTbl.DisplayName_LTH,
            ServiceTbl.ServiceType_LTHD,
            ServiceTbl.ServiceTypeBasic_LTHD,
            ServiceTbl.StartMode_LTHD,
            ServiceTbl.Status_LTHD,
            ServiceTbl.ProcessId_LTH,
            ServiceTbl.ExitCode_LTH,
            ServiceTbl.ExitCodeSpecific_LTH,
            ServiceTbl.DependOn_LTH,
            ServiceTbl.UsedBy_LTH,
            ServiceTbl.ServiceBinaryFile,
            ServiceTbl.ServiceFile,
            ServiceTbl.ServiceArg_LTHD,
            ServiceTbl.LogonAs_LTH,
            ServiceTbl.CanPauseAndContinue_LTH,
            ServiceTbl.CanShutdown_LTH,
            ServiceTbl.CanStop_LTH,
            ServiceTbl.TagId,
            ServiceTbl.ServiceFlag_LTH
        };

        public List<ViewServiceListItem> Services { get; set; }

        /// <summary>
        /// The query is rebuilt on every read and is null when no items are listed. Each item adds
        /// an OR condition: "alert*" becomes a case-insensitive prefix match on "alert%", and any
        /// other name needs an exact match. The setter ignores assigned values.
        /// </summary>
        public override Sql Sql
        {
            get
            {
                if (Services.Count < 1) { return null; }
                Sql sql = new Sql((CommonDb)null, ServiceTbl.ToString());
                sql.AddFields(service_fields);
                foreach (ViewServiceListItem service in Services)
                {
                    if (service.Name.EndsWith("*")) { sql.Where.Or(ServiceTbl.ServiceName_LTH, SqlWhere.Operator.StartsWithCaseInsensitive, service.Name.Substring(0, service.Name.Length - 1) + "%"); }
                    else { sql.Where.Or(ServiceTbl.ServiceName_LTH, SqlWhere.Operator.Eq, service.Name); }
                }

                return sql;
            }
            set { }
        }
    }

    /// <summary>
    /// One requested service name, possibly ending in * to select by prefix.
    /// </summary>
    public class ViewServiceListItem
    {
        public string Name { get; set; }
    }
}
