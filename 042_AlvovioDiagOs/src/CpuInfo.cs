using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;
using Microsoft.Win32;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// The processors of the machine: its packages, cores and logical processors as Windows lays
    /// them out (GetLogicalProcessorInformation), and its CPU models with their counts and speed.
    /// </summary>
    public static class CpuInfo
    {
        [StructLayout(LayoutKind.Sequential)]
        struct SYSTEM_LOGICAL_PROCESSOR_INFORMATION
        {
            public UIntPtr ProcessorMask;
            public int Relationship;
            public ulong Reserved0;
            public ulong Reserved1;
        }

        const int RelationProcessorCore = 0;
        const int RelationProcessorPackage = 3;
        const string CentralProcessorKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor";

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetLogicalProcessorInformation(IntPtr buffer, ref uint returnLength);

        /// <summary>
        /// Writes the processor layout and the CPU models into the session database.
        /// </summary>
        public static void Collect()
        {
            using (var db = UserSdb.Current.OpenDb())
            {
                Sql.TransactionBegin(db);
                WriteLayout(db, ReadLayout());
                foreach (CpuModelInfo model in ReadModels())
                    model.Store(db);
                Sql.TransactionEnd(db);
            }
        }

        /// <summary>
        /// The logical processors (threads) of all CPU models stored.
        /// </summary>
        public static int CountThreads(Db db)
        {
            return CpuModelInfo.LookupAll(db).Sum(model => model.Count);
        }

        /// <summary>
        /// The processor cores stored.
        /// </summary>
        public static int CountCores(Db db)
        {
            var sql = new Sql<CpuCoreFromAPI>(db);
            sql.AddField(CpuCoreFromAPI.AffinityMask_LTH);
            return sql.ExecuteRows().Rows.Count;
        }

        static List<SYSTEM_LOGICAL_PROCESSOR_INFORMATION> ReadLayout()
        {
            var list = new List<SYSTEM_LOGICAL_PROCESSOR_INFORMATION>();
            uint length = 0;
            GetLogicalProcessorInformation(IntPtr.Zero, ref length);
            IntPtr buffer = Marshal.AllocHGlobal((int)length);
            try
            {
                if (!GetLogicalProcessorInformation(buffer, ref length))
                    return list;
                int size = Marshal.SizeOf(typeof(SYSTEM_LOGICAL_PROCESSOR_INFORMATION));
                for (int offset = 0; offset + size <= length; offset += size)
                    list.Add((SYSTEM_LOGICAL_PROCESSOR_INFORMATION)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + offset), typeof(SYSTEM_LOGICAL_PROCESSOR_INFORMATION)));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            return list;
        }

        /// <summary>
        /// One row per package and per core, and one per logical processor giving its package,
        /// core and place in the core (SMT id). All are in processor group 0.
        /// </summary>
        static void WriteLayout(Db db, List<SYSTEM_LOGICAL_PROCESSOR_INFORMATION> layout)
        {
            var packages = layout.Where(p => p.Relationship == RelationProcessorPackage).Select(p => p.ProcessorMask.ToUInt64()).ToList();
            var cores = layout.Where(p => p.Relationship == RelationProcessorCore).Select(p => p.ProcessorMask.ToUInt64()).ToList();

            for (int id = 0; id < packages.Count; id++)
            {
                var package = new Sql<CpuPackageFromAPI>(db);
                package.AddField(CpuPackageFromAPI.Id_LTH, id);
                package.AddField(CpuPackageFromAPI.Group_LTH, 0);
                package.AddField(CpuPackageFromAPI.AffinityMask_LTH, (long)packages[id]);
                package.Insert();
            }

            for (int coreId = 0; coreId < cores.Count; coreId++)
            {
                var core = new Sql<CpuCoreFromAPI>(db);
                core.AddField(CpuCoreFromAPI.Group_LTH, 0);
                core.AddField(CpuCoreFromAPI.AffinityMask_LTH, (long)cores[coreId]);
                core.Insert();

                int smtId = 0;
                for (int bit = 0; bit < 64; bit++)
                {
                    ulong mask = 1UL << bit;
                    if ((cores[coreId] & mask) == 0)
                        continue;
                    var logical = new Sql<CpuLogical>(db);
                    logical.AddField(CpuLogical.PackageId_LTH, packages.FindIndex(p => (p & mask) != 0));
                    logical.AddField(CpuLogical.CoreId_LTH, coreId);
                    logical.AddField(CpuLogical.SmtId_LTH, smtId++);
                    logical.AddField(CpuLogical.Group_LTH, 0);
                    logical.AddField(CpuLogical.AffinityMask_LTH, (long)mask);
                    logical.Insert();
                }
            }
        }

        /// <summary>
        /// The processors the registry describes, one model per name, with how many logical
        /// processors carry it and their speed.
        /// </summary>
        static IEnumerable<CpuModelInfo> ReadModels()
        {
            var models = new List<CpuModelInfo>();
            using (RegistryKey processors = Registry.LocalMachine.OpenSubKey(CentralProcessorKey))
            {
                if (processors == null)
                    return models;
                foreach (string name in processors.GetSubKeyNames())
                {
                    using (RegistryKey processor = processors.OpenSubKey(name))
                    {
                        string model = Convert.ToString(processor.GetValue("ProcessorNameString", "")).Trim();
                        int mhz = Convert.ToInt32(processor.GetValue("~MHz", 0));
                        CpuModelInfo known = models.Find(m => m.Model == model);
                        if (known != null)
                            known.Count++;
                        else
                            models.Add(new CpuModelInfo(1, mhz, model));
                    }
                }
            }
            return models;
        }
    }
}
