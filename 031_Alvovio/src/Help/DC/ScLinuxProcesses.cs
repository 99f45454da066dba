/*
 * Records the running processes. Run logs a Started entry, runs 'ps -axl' and turns each process
 * line into a NixProcesses row. It then writes a grid view over the stored columns and logs
 * Completed. OnPreCollect does nothing, so the snapshot is taken when Run executes, and one Sql
 * object is reused for every row, with its fields cleared after each insert.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using System;

namespace Alvovio.Help.DC
{
    public class ScLinuxProcesses : MultiThreadCollector
    {
        #region Constructors
        public ScLinuxProcesses()
            : base()
        {

        }
        #endregion Constructors

        #region Methods
        public override void OnPreCollect()
        {

        }

        public override SdCmdTbl.Status Run()
        {
            Console.WriteLine("Collecting information on running processes...");

            // The start and completion entries go to a separately opened user database, not to Db;
            // each connection is opened and disposed around its single write.
            using (var sdb = Globals.UserSdb.Current.OpenDb())
            {
                var logStart = new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.Started, "ScLinuxProcesses::Run()");
                logStart.Write(sdb);
            }

            // Gathering running processes
            // F   UID   PID  PPID PRI  NI    VSZ  RSS WCHAN  STAT TTY        TIME COMMAND
            // 4     0     1     0  20   0  42476  3816 -      Ss   ?         10:51 /usr/lib/systemd/systemd --switched-root --system --deserialize 21
            // 4     0     2     0  20   0      0     0 -      S    ?          0:00 [kthreadd]
            // 4     0     3     2  20   0      0     0 -      S    ?          0:01 [ksoftirqd/0]
            // 4     0     4     2  20   0      0     0 -      Ss   ?          0:00 [kauditd]
            string[] output = NixCmd.StringsOut("ps", "-axl", StringSplitOptions.RemoveEmptyEntries);

            if (null != output)
            {
                using (var tbl = new Sql<NixProcesses>(Db))
                {
                    // first line is the column header
                    for (int index = 1; index < output.Length; ++index)
                    {
                        // Splitting on whitespace breaks the command into several columns; they
                        // are joined again below.
                        var columns = NixCmd.SplitOnWhitespace(output[index], StringSplitOptions.RemoveEmptyEntries);
                        // A full line has at least 13 whitespace-separated pieces; shorter lines
                        // are skipped, and every piece from the 13th on belongs to the command.
                        if (columns.Length < 13)
                        {
                            continue;
                        }

                        tbl.AddField(NixProcesses.ProcessFlags_LTH, columns[0]);
                        // UID, PID, PPID and PRI go through Int32.Parse, so non-numeric text in
                        // those columns throws out of Run; the flags and NI are stored as text.
                        tbl.AddField(NixProcesses.UID_LTH, Int32.Parse(columns[1]));
                        tbl.AddField(NixProcesses.PID_LTH, Int32.Parse(columns[2]));
                        tbl.AddField(NixProcesses.PPID_LTH, Int32.Parse(columns[3]));
                        tbl.AddField(NixProcesses.Priority_LTH, Int32.Parse(columns[4]));
                        tbl.AddField(NixProcesses.NiceValue_LTH, columns[5]);

                        // ps gives VSZ and RSS in KiB; FormatSize takes bytes.
                        long size0 = long.Parse(columns[6]) * 1024;
                        // For example, an RSS of 3816 KiB becomes 3,907,584 bytes before
                        // formatting.
                        long size1 = long.Parse(columns[7]) * 1024;
                        tbl.AddField(NixProcesses.VSZ_LTH, SdConvert.FormatSize(size0));
                        tbl.AddField(NixProcesses.RSS_LTH, SdConvert.FormatSize(size1));

                        tbl.AddField(NixProcesses.WChan_LTH, columns[8]);
                        tbl.AddField(NixProcesses.Status_LTH, columns[9]);
                        tbl.AddField(NixProcesses.Tty_LTH, columns[10]);
                        tbl.AddField(NixProcesses.CpuTime_LTH, columns[11]);
                        // Rebuilds the command from piece 12 onward with single spaces, so its
                        // arguments come back in order but any run of spaces inside it collapses
                        // to one.
                        tbl.AddField(NixProcesses.Command_LTH, string.Join(" ", columns, 12, columns.Length - 12));

                        tbl.Insert(DbException.Throw.Yes);
                        tbl.ClearFields();
                    }
                }
            }               

            WriteViewProcesses();

            using (var sdb = Globals.UserSdb.Current.OpenDb())
            {
                var logCompleted = new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.Completed, "ScLinuxProcesses::Run()");
                logCompleted.Write(sdb);
            }

            return SdCmdTbl.Status.OK;
        }

        private void WriteViewProcesses()
        {            
            var sql = new Sql(Db, NixProcesses.ToString());
            // The view leaves out NiceValue and CpuTime, which are stored in the table but not
            // listed.
            sql.AddFields(NixProcesses.Command_LTH, NixProcesses.UID_LTH, NixProcesses.PID_LTH, NixProcesses.PPID_LTH, NixProcesses.Priority_LTH, 
                           NixProcesses.ProcessFlags_LTH, NixProcesses.RSS_LTH, NixProcesses.Status_LTH, NixProcesses.Tty_LTH,
                           NixProcesses.VSZ_LTH, NixProcesses.WChan_LTH);

            var scGrid = new ScGridView(sql, new ObjectName(this), "Os_LT\\Processes_LT\\Processes_LT");
            scGrid.Write(Db);
        }
        #endregion Methods
    }
}
