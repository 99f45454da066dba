using System;
using System.Collections.Generic;
using System.ComponentModel;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Process = System.Diagnostics.Process;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Collects the running processes (with their modules and threads) into the process tables and
    /// writes their views. With ProcessList given, only the processes of those services.
    /// </summary>
    public class ScProcessAll : Collector
    {
        public List<ScProcess> ProcessList { get; set; }

        /// <summary>
        /// The columns every process view starts with.
        /// </summary>
        public static Field[] ProcessFirstFields()
        {
            return new Field[] { ProcessTbl.ProcessID_LTH, ProcessTbl.ProcessName_LTH };
        }

        /// <summary>
        /// Collects the minidump files (*.dmp) a product leaves in path, with its subdirectories when
        /// includeSubdirs is set (as the corerest branch had it; EPClient and EPMP call it).
        /// </summary>
        public static void AddMinidumpPath(Db db, string path, bool includeSubdirs)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.Directory.Exists(path))
                return;
            var collector = new FileInfoCollector(db);
            foreach (string file in System.IO.Directory.GetFiles(path, "*.dmp", includeSubdirs ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly))
                collector.CollectFileInfo(file, SystemView.Default);
        }

        public override SdCmdTbl.Status Run()
        {
            HashSet<int> serviceProcessIds = ServiceProcessIds();
            Process[] processes = Process.GetProcesses();
            ResetProgress(ProgressModeType.Total, (LtStringEx)"GetProcesses_LT", processes.Length);

            Sql.TransactionBegin(Db);
            var dcFile = new FileInfoCollector(Db);
            foreach (Process process in processes)
            {
                IncrementProgress();
                if (serviceProcessIds != null && !serviceProcessIds.Contains(process.Id))
                    continue;
                Write(dcFile, process, BackgroundWorker);
            }

            WriteView();
            ProcessModule.WriteViewModules(Db);
            ProcessThread.WriteViewThreads(Db);
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.RanOk;
        }

        /// <summary>
        /// The process ids of the services in ProcessList, as the service table holds them; null
        /// (every process) when no list is given.
        /// </summary>
        private HashSet<int> ServiceProcessIds()
        {
            if (ProcessList == null || ProcessList.Count == 0)
                return null;
            var ids = new HashSet<int>();
            foreach (ScProcess item in ProcessList)
            {
                Service service = Service.Lookup(Db, item.ServiceName);
                if (service != null && service.ProcessId != 0)
                    ids.Add(service.ProcessId);
            }
            return ids;
        }

        private void Write(FileInfoCollector dcFile, Process process, BackgroundWorker worker)
        {
            var row = new Alvovio.Diag.Tables.Process { ProcessId = process.Id, Name = process.ProcessName };
            // a process that ends or denies access while it is read keeps what was read so far
            try
            {
                row.Bit = Alvovio.Diag.Framework.WinApi.Process.IsWow64Process(process) || IntPtr.Size == 4 ? 32 : 64;
                row.WindowTitle = process.MainWindowTitle;
                row.HandleCount = process.HandleCount;
                row.ThreadCount = process.Threads.Count;
                row.SessionId = process.SessionId;
                row.NonpagedSystemMemorySize = process.NonpagedSystemMemorySize64;
                row.PagedMemorySize = process.PagedMemorySize64;
                row.PeakPagedMemorySize = process.PeakPagedMemorySize64;
                row.PeakVirtualMemorySize = process.PeakVirtualMemorySize64;
                row.PeakWorkingSet = process.PeakWorkingSet64;
                row.PrivateMemorySize = process.PrivateMemorySize64;
                row.VirtualMemorySize = process.VirtualMemorySize64;
                row.WorkingSet = process.WorkingSet64;
                row.PriorityClass = process.PriorityClass;
                row.MaxWorkingSet = (int)process.MaxWorkingSet;
                row.MinWorkingSet = (int)process.MinWorkingSet;
                row.ProcessorAffinityMask = (int)process.ProcessorAffinity;
                row.IsUiResponding = process.Responding;
                row.ModuleCount = process.Modules.Count;
                row.StartTime = process.StartTime;
                row.TotalProcessorTimeSecs = (long)process.TotalProcessorTime.TotalSeconds;
                row.PrivilegedProcessorTimeSecs = (long)process.PrivilegedProcessorTime.TotalSeconds;
                row.UserProcessorTimeSecs = (long)process.UserProcessorTime.TotalSeconds;
            }
            catch (Exception)
            {
            }
            row.FileId = ProcessModule.Write(Db, dcFile, process, process.Id, row.Bit, worker);
            ProcessThread.Write(Db, process, process.Id, worker);
            row.Write(Db);
        }

        private void WriteView()
        {
            Sql sql = new Sql(Db, ProcessTbl.ToString());
            sql.AddFields(ProcessFirstFields());
            sql.AddFields(ProcessTbl.Bit_LTH, ProcessTbl.MainWindowTitle_LTH, ProcessTbl.PriorityClass_LTHD, ProcessTbl.HandleCount_LTH,
                          ProcessTbl.ThreadCount_LTH, ProcessTbl.ModuleCount_LTH, ProcessTbl.WorkingSet64_LTH, ProcessTbl.PrivateMemorySize64_LTH,
                          ProcessTbl.SessionId_LTH, ProcessTbl.StartTime_LTH, ProcessTbl.TotalProcessorTimeSecs_LTH);
            FsFiles.DisplayFileColumns(sql, ProcessTbl.FileIdFK, false);
            sql.AddOrderBy(ProcessTbl.ProcessName_LTH, SqlInst.OrderBy.Ascending);
            new ScGridView(sql, new ObjectName(this), "Os_LT\\Processes_LT\\Processes_LT").Write(Db);
        }
    }
}
