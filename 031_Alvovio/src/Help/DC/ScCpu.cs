/*
 * Gathers CPU details from the lscpu and dmidecode commands before the collection pass and stores
 * them in the Run step. OnPreCollect first calls CmdLscpu. It matches each 'label: value' line
 * against the _Lscpu table, queues the value as a field of the pending NixCpuInfo insert, and
 * copies the CPU count and clock into _CpuModelInfo. CmdDmidecode then takes the processor model.
 * Run writes _CpuModelInfo and inserts the single NixCpuInfo row in one transaction, so
 * OnPreCollect must come first or the row has no fields.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;

namespace Alvovio.Help.DC
{
    class ScCpu : MultiThreadCollector
    {
        #region Constructors

        public ScCpu()
            : base()
        {

        }

        #endregion Constructors

        #region Fields
        /// <summary>
        /// Created without a database so that fields can be queued during OnPreCollect; Run
        /// attaches Db just before the insert.
        /// </summary>
        private readonly Sql<NixCpuInfo> _NixCpuInfo = new Sql<NixCpuInfo>((CommonDb)null);
        private class CmdOutput
        {
            public string Name { get; private set; }
            public Field Field { get; private set; }
            public CmdOutput(string name, Field field) { Name = name; Field = field; }
        }

        /// <summary>
        /// Maps lscpu labels, compared case-insensitively in the current culture, to the NixCpuInfo
        /// column each value fills; labels not listed here are ignored.
        /// </summary>
        private static List<CmdOutput> _Lscpu = new List<CmdOutput>()
        {
            new CmdOutput("architecture", NixCpuInfo.Architecture_LTH),
            new CmdOutput("CPU op-mode(s)", NixCpuInfo.CpuOperationModes_LTH),
            new CmdOutput("byte order", NixCpuInfo.ByteOrder_LTH),
            new CmdOutput("CPU(s)", NixCpuInfo.CpuCounts_LTH),
            new CmdOutput("Thread(s) per core", NixCpuInfo.ThreadsPerCore_LTH),
            new CmdOutput("Core(s) per socket", NixCpuInfo.CorePerSocket_LTH),
            new CmdOutput("Vendor ID", NixCpuInfo.VenderId_LTH),
            new CmdOutput("CPU MHz", NixCpuInfo.CpuMhz_LTH),
            new CmdOutput("Virtualization type", NixCpuInfo.Virtulization_LTH),
            new CmdOutput("Socket(s)", NixCpuInfo.NumberofSockets_LTH),
        };

        private readonly CpuModelInfo _CpuModelInfo = new CpuModelInfo(0, 0, string.Empty);

        #endregion Fields

        #region Methods
        public override void OnPreCollect()
        {
            Console.WriteLine("PreCollecting CPU infomation...");

            CmdLscpu();
            CmdDmidecode();
        }

        public override SdCmdTbl.Status Run()
        {
            Console.WriteLine("Collecting CPU infomation...");

            Sql.TransactionBegin(Db);
            {
                _CpuModelInfo.Store(Db);

                // Write out CPU info
                _NixCpuInfo.Db = Db;
                _NixCpuInfo.Insert(DbException.Throw.Yes);
            }
            Sql.TransactionEnd(Db);

            return SdCmdTbl.Status.OK;
        }

        private void CmdLscpu()
        {
            string[] output = NixCmd.StringsOut("lscpu", "", StringSplitOptions.RemoveEmptyEntries);
            if (null == output)
            {
                return;
            }

            foreach (var line in output)
            {
                // Splitting on every colon keeps only the first two pieces, so a value that itself
                // holds a colon is cut there, and a line with nothing after its colon is skipped.
                string[] columns = line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length < 2)
                {
                    continue;
                }

                columns[0] = columns[0].Trim();
                columns[1] = columns[1].Trim();

                var match = _Lscpu.Find(p => (p.Name.Equals(columns[0], StringComparison.CurrentCultureIgnoreCase)));
                if (null != match)
                {
                    _NixCpuInfo.AddField(match.Field, columns[1]);

                    //Check coluimns[0] = "CPU(s)", then we can get CPU counts
                    if (match.Name == "CPU(s)")
                    {
                        int count;
                        if (Int32.TryParse(columns[1], out count))
                        {
                            _CpuModelInfo.Count = count;
                        }
                    }

                    //Check coluimns[0] = "CPU MHz", then we can get CPU MHz
                    else if (match.Name == "CPU MHz")
                    {
                        double value;
                        if (Double.TryParse(columns[1], out value))
                        {
                            // The fractional part is truncated, for example '2394.998' gives 2394.
                            _CpuModelInfo.MHz = (int)value;
                        }
                    }
                }
            }
        }

        private void CmdDmidecode()
        {
            string[] output = NixCmd.StringsOut("dmidecode", "-t 4", StringSplitOptions.RemoveEmptyEntries);
            if (null == output)
            {
                return;
            }

            foreach (var line in output)
            {
                // Only the first 'Version:' line is taken and the loop stops, so the model comes
                // from the first processor record that dmidecode lists.
                if (line.Contains("Version:", StringComparison.OrdinalIgnoreCase))
                {
                    string[] columns = line.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    columns[0] = columns[0].Trim();
                    columns[1] = columns[1].Trim();

                    _CpuModelInfo.Model = columns[1];

                    break;
                }
            }
        }

        #endregion Methods
    }
}
