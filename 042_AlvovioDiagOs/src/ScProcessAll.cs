using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using WinApi = Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Collects the running processes: one ProcessTbl row each (its image file collected as FileId),
    /// its modules (ProcessModule) and threads (ProcessThread), and the three grid views. With a
    /// ProcessList, only the processes that host the listed services.
    /// </summary>
    public class ScProcessAll : Collector
    {
        public ScProcessAll() { }
        public ScProcessAll(BackgroundWorker workerThread) : base(workerThread) { }

        public List<ScProcess> ProcessList { get; set; }

        /// <summary>The process columns that lead the module and thread views.</summary>
        public static Field[] ProcessFirstFields()
        {
            return new Field[] { ProcessTbl.ProcessName_LTH, ProcessTbl.ProcessID_LTH };
        }

        /// <summary>
        /// Collects the minidump files (*.dmp) a product leaves in path, with its subdirectories when
        /// includeSubdirs is set.
        /// </summary>
        public static void AddMinidumpPath(Db db, string path, bool includeSubdirs)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return;
            var collector = new FileInfoCollector(db);
            foreach (string file in Directory.GetFiles(path, "*.dmp", includeSubdirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                collector.CollectFileInfo(file, SystemView.Default);
        }

        public override SdCmdTbl.Status Run()
        {
            var dcFile = new FileInfoCollector(Db);
            Sql.TransactionBegin(Db);
            foreach (System.Diagnostics.Process process in SelectProcesses())
            {
                using (process)
                {
                    CheckForCancel();
                    Write(dcFile, process);
                }
            }
            Sql.TransactionEnd(Db);

            Sql sql = new Sql(Db, ProcessTbl.ToString());
            sql.AddFields(ProcessFirstFields());
            sql.AddFields(new Field[] { ProcessTbl.Bit_LTH, ProcessTbl.MainWindowTitle_LTH, ProcessTbl.PriorityClass_LTHD,
                                        ProcessTbl.HandleCount_LTH, ProcessTbl.ModuleCount_LTH, ProcessTbl.ThreadCount_LTH,
                                        ProcessTbl.WorkingSet64_LTH, ProcessTbl.PrivateMemorySize64_LTH, ProcessTbl.StartTime_LTH,
                                        ProcessTbl.TotalProcessorTimeSecs_LTH });
            FsFiles.DisplayFileColumns(sql, ProcessTbl.FileIdFK, false);
            new ScGridView(sql, new ObjectName(this), "Os_LT\\Processes_LT\\Processes_LT").Write(Db);
            ProcessModule.WriteViewModules(Db);
            ProcessThread.WriteViewThreads(Db);
            return SdCmdTbl.Status.RanOk;
        }

        private IEnumerable<System.Diagnostics.Process> SelectProcesses()
        {
            System.Diagnostics.Process[] all = System.Diagnostics.Process.GetProcesses();
            if (ProcessList == null || ProcessList.Count == 0)
                return all;
            var ids = new HashSet<int>();
            foreach (ScProcess item in ProcessList)
            {
                try
                {
                    using (var service = new ServiceController(item.ServiceName))
                        ids.Add((int) WinApi.Service.GetProcessStatus(service).dwProcessId);
                }
                catch (Exception) { }
            }
            return all.Where(p => ids.Contains(p.Id));
        }

        private void Write(FileInfoCollector dcFile, System.Diagnostics.Process process)
        {
            int bit = Read(() => WinApi.Process.IsWow64Process(process) || !Environment.Is64BitOperatingSystem ? 32 : 64, 0);
            var row = new Alvovio.Diag.Tables.Process
            {
                ProcessId = process.Id,
                Name = Read(() => process.ProcessName, string.Empty),
                WindowTitle = Read(() => process.MainWindowTitle, string.Empty),
                Bit = bit,
                PriorityClass = Read(() => process.PriorityClass, default(System.Diagnostics.ProcessPriorityClass)),
                HandleCount = Read(() => process.HandleCount, 0),
                ModuleCount = Read(() => process.Modules.Count, 0),
                ThreadCount = Read(() => process.Threads.Count, 0),
                MaxWorkingSet = Read(() => (int) process.MaxWorkingSet, 0),
                MinWorkingSet = Read(() => (int) process.MinWorkingSet, 0),
                NonpagedSystemMemorySize = Read(() => process.NonpagedSystemMemorySize64, 0L),
                PagedMemorySize = Read(() => process.PagedMemorySize64, 0L),
                PeakPagedMemorySize = Read(() => process.PeakPagedMemorySize64, 0L),
                PeakVirtualMemorySize = Read(() => process.PeakVirtualMemorySize64, 0L),
                PeakWorkingSet = Read(() => process.PeakWorkingSet64, 0L),
                PrivateMemorySize = Read(() => process.PrivateMemorySize64, 0L),
                VirtualMemorySize = Read(() => process.VirtualMemorySize64, 0L),
                WorkingSet = Read(() => process.WorkingSet64, 0L),
                ProcessorAffinityMask = Read(() => (int) process.ProcessorAffinity, 0),
                IsUiResponding = Read(() => process.Responding, false),
                SessionId = Read(() => process.SessionId, 0),
                StartTime = Read(() => process.StartTime, default(DateTime)),
                PrivilegedProcessorTimeSecs = Read(() => (long) process.PrivilegedProcessorTime.TotalSeconds, 0L),
                TotalProcessorTimeSecs = Read(() => (long) process.TotalProcessorTime.TotalSeconds, 0L),
                UserProcessorTimeSecs = Read(() => (long) process.UserProcessorTime.TotalSeconds, 0L),
            };
            // The first module is the image; its file id is the process's.
            row.FileId = ProcessModule.Write(Db, dcFile, process, process.Id, bit, BackgroundWorker);
            ProcessThread.Write(Db, process, process.Id, BackgroundWorker);
            row.Write(Db);
        }

        /// <summary>A process that has ended or is not open to this one gives orElse for what cannot be read.</summary>
        private static T Read<T>(Func<T> read, T orElse)
        {
            try
            {
                return read();
            }
            catch (Exception)
            {
                return orElse;
            }
        }
    }
}
