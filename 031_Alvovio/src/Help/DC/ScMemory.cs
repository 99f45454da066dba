using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using System.Text.RegularExpressions;
using System;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// Reads total and free memory and swap from free -b and writes one Memory record.
    /// </summary>
    public class ScMemory : MultiThreadCollector
    {
        #region Constructors
        public ScMemory()
            : base()
        {

        }
        #endregion Constructors

        #region Fields
        private readonly Memory _Memory = new Memory();

        #endregion Fields

        #region Methods
        public override void OnPreCollect()
        {
            Console.WriteLine("PreCollecting information about installed/available Memory...");

            //
            // # free  
            //               total       used       free     shared    buffers     cached
            // Mem:        785436     772612      12824         96      17496     505188
            // -/+ buffers/cache:     249928     535508
            // Swap:            0          0          0

            string[] output = NixCmd.StringsOut("free", "-b", StringSplitOptions.RemoveEmptyEntries);

            // No null check here, unlike the other collectors, so a null output throws.
            foreach (var memory in output)
            {
                if (memory.StartsWith("Mem:"))
                {
                    SetMemory(memory);
                }
                else if (memory.StartsWith("Swap:"))
                {
                    SetSwap(memory);
                }
            }

            // Text forms are built after both lines are parsed, so they reflect the final values.
            UpdateStrs();
        }

        public override SdCmdTbl.Status Run()
        {
            Console.WriteLine("Collecting information about installed/available Memory...");

            Sql.TransactionBegin(Db);
            {
                _Memory.Write(Db);
            }
            Sql.TransactionEnd(Db);

            return SdCmdTbl.Status.OK;
        }

        /// <summary>
        /// Separate memories out from a split array and
        /// caluate total physical memory, available physical memory, and memory load
        /// </summary>
        /// <param name="str">Split array for the memory</param>
        private void SetMemory(string str)
        {
            // Splitting on non-digits leaves an empty first element for the label, so index 1 is
            // total and index 3 is free.
            string[] arrayStr = Regex.Split(str, @"\D+");

            if (arrayStr.Length == 0)
            {
                return;
            }

            //make sure the order of the output stream
            _Memory.TotalPhys = ulong.Parse(arrayStr[1]);
            // Takes the "free" column, not buffers or cached, as available memory.
            _Memory.AvailPhys = ulong.Parse(arrayStr[3]);

            // Percent used, truncated; 785436 total and 12824 free give 98. A zero total divides
            // by zero and the cast gives an undefined result.
            _Memory.MemoryLoad = (uint)(((double)_Memory.TotalPhys - (double)_Memory.AvailPhys) / _Memory.TotalPhys * 100);
        }


        /// <summary>
        /// Separate virtual memories out from a split array and
        /// caluate total virtual memory, and available virtual memory
        /// </summary>
        /// <param name="str">Split array for the virtual memory</param>
        private void SetSwap(string str)
        {
            // Same layout as the Mem line: index 1 is total swap and index 3 is free swap.
            string[] arrayStr = Regex.Split(str, @"\D+");

            if (arrayStr.Length == 0)
            {
                return;
            }

            //make sure the order of the output stream
            _Memory.TotalPageFile = ulong.Parse(arrayStr[1]);
            _Memory.AvailPageFile = ulong.Parse(arrayStr[3]);
        }

        private void UpdateStrs()
        {
            _Memory.TotalPhysStr = SdConvert.FormatSize((long)_Memory.TotalPhys);
            _Memory.AvailPhysStr = SdConvert.FormatSize((long)_Memory.AvailPhys);
            _Memory.MemoryLoadStr = _Memory.MemoryLoad + "%";
            _Memory.TotalPageFileStr = SdConvert.FormatSize((long)_Memory.TotalPageFile);
            _Memory.AvailPageFileStr = SdConvert.FormatSize((long)_Memory.AvailPageFile);
        }
        #endregion Methods
    }
}
