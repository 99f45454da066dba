using System;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Reads the memory status of Windows (GlobalMemoryStatusEx) and writes one Memory record.
    /// </summary>
    public class ScMemory : MultiThreadCollector
    {
        [StructLayout(LayoutKind.Sequential)]
        class MEMORYSTATUSEX
        {
            public uint dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX buffer);

        private readonly Memory _Memory = new Memory();

        public override void OnPreCollect()
        {
            var status = new MEMORYSTATUSEX();
            if (!GlobalMemoryStatusEx(status))
                return;
            _Memory.MemoryLoad = status.dwMemoryLoad;
            _Memory.TotalPhys = status.ullTotalPhys;
            _Memory.AvailPhys = status.ullAvailPhys;
            _Memory.TotalPageFile = status.ullTotalPageFile;
            _Memory.AvailPageFile = status.ullAvailPageFile;
            _Memory.TotalVirtual = status.ullTotalVirtual;
            _Memory.AvailVirtual = status.ullAvailVirtual;
            _Memory.AvailExtendedVirtual = status.ullAvailExtendedVirtual;

            _Memory.MemoryLoadStr = _Memory.MemoryLoad + "%";
            _Memory.TotalPhysStr = SdConvert.FormatSize((long)_Memory.TotalPhys);
            _Memory.AvailPhysStr = SdConvert.FormatSize((long)_Memory.AvailPhys);
            _Memory.TotalPageFileStr = SdConvert.FormatSize((long)_Memory.TotalPageFile);
            _Memory.AvailPageFileStr = SdConvert.FormatSize((long)_Memory.AvailPageFile);
            _Memory.TotalVirtualStr = SdConvert.FormatSize((long)_Memory.TotalVirtual);
            _Memory.AvailVirtualStr = SdConvert.FormatSize((long)_Memory.AvailVirtual);
            _Memory.AvailExtendedVirtualStr = SdConvert.FormatSize((long)_Memory.AvailExtendedVirtual);
        }

        public override SdCmdTbl.Status Run()
        {
            Sql.TransactionBegin(Db);
            _Memory.Write(Db);
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.RanOk;
        }
    }
}
