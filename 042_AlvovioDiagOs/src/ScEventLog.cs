/*
 * Copies Windows event log entries into the database and registers grid views that query them.
 * ScEventLog reads one named log inside a transaction, limited by entry count and age, and then
 * writes the fixed report views. ScEventLogsAll runs one ScEventLog for every log on the machine.
 * Each ViewEventLog builds its query from ViewEventLogFilter objects. Conditions within one filter
 * are ANDed, and the filters themselves are ORed together.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Markup;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
    public class ScEventLog : Collector
    {
        protected override bool AddNameToSource {
            get {
                return true;
            }
        }
        public string LogName { get; set; }
        public string LogSource { get; set; }
        public int MaxEntries { get; set; }
        public uint MaxHours { get; set; }
        public bool AddLogNameView { get; set; }

        public ScEventLog()
        {
            AddLogNameView = false;
        }

        /// <summary>
        /// The views are written even when collection fails, so the report tree exists with
        /// whatever rows are present.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            if (LogName == null) {
                string message = "No event log specified.";
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, message));
                return SdCmdTbl.Status.Failed;
            }
            string exceptionMessage;
            SdCmdTbl.Status status = Collect(out exceptionMessage);
            if (status == SdCmdTbl.Status.Failed) {
                Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, exceptionMessage));
            }

            WriteViews(this.Db);
            if (AddLogNameView) {
                WriteView7();
            }
            return status;
        }

        /// <summary>
        /// Turns any error except cancellation into a Failed status plus a message, rolling back
        /// the rows written so far.
        /// </summary>
        private SdCmdTbl.Status Collect(out string exceptMessage)
        {
            exceptMessage = string.Empty;
            Sql.TransactionBegin(this.Db);

            try {
                Collect();
                Sql.TransactionEnd(this.Db);
                return SdCmdTbl.Status.Completed;
            }
            catch (System.OperationCanceledException) {
                throw;
            }
            catch (System.Exception ex) {
                Sql.TransactionRollBack(this.Db);
                exceptMessage = ex.Message;
            }
            return SdCmdTbl.Status.Failed;
        }

        /// <summary>
        /// Writes the six views shared by every log. It is static and internal, so other collectors
        /// can register the same views.
        /// </summary>
        internal static void WriteViews(Db db)
        {
            WriteView1(db);
            WriteView2(db);
            WriteView3(db);
            WriteView4(db);
            WriteView5(db);
            WriteView6(db);
        }

        private static void WriteView1(Db db)
        {
            (new ViewEventLog("Os_LT\\EventViewer_LT\\All_LT")).Write(db);
        }
        private static void WriteView2(Db db)
        {
            // Type value 1 is what this view treats as an error entry.
            SqlWhere sql =
                new SqlWhere().And(EventLogTbl.EventTypeI, SqlWhere.Operator.EqualTo, 1);

            (new ViewEventLog(sql, "Os_LT\\EventViewer_LT\\Reports_LT\\Errors_LT")).Write(db);
        }
        private static void WriteView3(Db db)
        {
            // The two filters are ORed. Rows match either the listed EventLog service IDs or
            // USER32 event 1074, both from the System log.
            ViewEventLog eView = new ViewEventLog("Os_LT\\EventViewer_LT\\Reports_LT\\NormalStopStart_LT");
            eView.Filters.Add(new ViewEventLogFilter{ LogName = "System", Source = "EventLog", EventIDs = "6005,6006,6009" });
            eView.Filters.Add(new ViewEventLogFilter{ LogName = "System", Source = "USER32", EventIDs = "1074" });
            eView.Write(db);
        }
        private static void WriteView4(Db db)
        {
            ViewEventLog eView = new ViewEventLog("Os_LT\\EventViewer_LT\\Reports_LT\\UnexpectedShutdown_LT");
            eView.Filters.Add(new ViewEventLogFilter{ LogName = "System", Source = "EventLog", EventIDs = "6008" });
            eView.Write(db);
        }
        private static void WriteView5(Db db)
        {
            ViewEventLog eView = new ViewEventLog("Os_LT\\EventViewer_LT\\Reports_LT\\Uptime_LT");
            eView.Filters.Add(new ViewEventLogFilter{ LogName = "System", Source = "EventLog", EventIDs = "6013" });
            eView.Write(db);
        }
        private static void WriteView6(Db db)
        {
            ViewEventLog eView = new ViewEventLog("Os_LT\\EventViewer_LT\\Reports_LT\\WindowsUpdates_LT");
            eView.Filters.Add(new ViewEventLogFilter{ LogName = "System", Source = "Windows Update Agent", EventIDs = "19,20" });
            eView.Write(db);
        }
        private void WriteView7()
        {
            ViewEventLog eView = new ViewEventLog("Os_LT\\EventViewer_LT\\All_LT" + "\\" + LogName);
            eView.Filters.Add(new ViewEventLogFilter { LogName = LogName });
            eView.Write(this.Db);
        }

        /// <summary>
        /// Lower-bound search, assuming entries are in ascending TimeWritten order. It returns the
        /// first index whose time is not earlier than target_date, or Count if all entries are
        /// older. Example: with hours [1,2,4,5] and target 3, mid 2 sets high to 2, mid 1 sets low
        /// to 2, and the result is 2.
        /// </summary>
        private int BinarySearch(EventLogEntryCollection entries, DateTime target_date)
        {
            int low = 0;
            int high = entries.Count;
            while (low < high) {
                int mid = (low + high) / 2;
                if (mid >= high) {
                    return low;
                }
                DateTime mid_date = entries[mid].TimeWritten;
                if (mid_date < target_date) {
                    low = mid + 1;
                }
                else {
                    high = mid;
                }
            }
            return low;
        }

        private void Collect()
        {
            if (!EventLog.Exists(LogName)) {
                string message = "The event log \"" + LogName + "\" doesn't exist.";
                Log(new CmdLogEntry(new ObjectName(this, LogName), SdCmdLogTbl.EntryType.Error, message));
                throw new Exception(message);
            }

            System.Diagnostics.EventLog elog = new System.Diagnostics.EventLog(LogName);
            elog.Source = string.IsNullOrEmpty(LogSource) ? string.Empty : LogSource;

            // A missing log is logged here with the log name and then thrown, so Run also logs the
            // message and returns Failed.
            ResetProgress(Alvovio.Help.ProgressModeType.Unknown, new LtStringEx("GetEventLog_LT", LogName), 100);

            var start = 0;
            var startDate = DateTime.MinValue;

            // With MaxHours at 0, startDate stays MinValue, start stays 0 and the age test in the
            // loop never skips anything.
            if (MaxHours > 0) {
                startDate = DateTime.Now.AddHours(-((long)MaxHours));
                start = BinarySearch(elog.Entries, startDate);
            }

            var count = elog.Entries.Count;
            var skip = 0;
            // MaxEntries keeps only the newest entries. With 1000 entries and MaxEntries 200, skip
            // becomes 800 and count 200.
            if ((MaxEntries > 0) && (count > MaxEntries)) {
                skip = count - MaxEntries;
                count = MaxEntries;
            }
            // The age limit overrides the count limit when it is stricter. Continuing the example,
            // if start is 900, count drops to 100 and reading begins at 900. If start is 500, the
            // 800..999 window stays.
            if (start > skip) {
                count -= (start - skip);
                skip = start;
            }

            ResetProgress(Alvovio.Help.ProgressModeType.Determinate, new LtStringEx("GetEventLog_LT", LogName), count, 13);

            var ProgressItem = App.Current.ProgressSubItem;
            for (int i = skip; i < (skip + count); i++) {
                // The search uses TimeWritten, but this check uses TimeGenerated. Skipped entries
                // neither advance progress nor get written.
                if (elog.Entries[i].TimeGenerated < startDate) {
                    continue;
                }
                ProgressItem.Increment();
                if (ScriptProgress != null) {
                    ScriptProgress.Increment();
                }
                CheckForCancel();
                new Diag.Tables.EventLogEntry(elog.Entries[i], LogName).Write(this.Db);
            }
        }
    }

    /// <summary>
    /// One view condition. Empty LogName, Source or EventIDs leave out that part, so a filter with
    /// only LogName matches the whole log.
    /// </summary>
    public class ViewEventLogFilter
    {
        public string LogName { get; set; }
        public string Source { get; set; }
        public string EventIDs { get; set; }
        public int[] IDs {
            get {
                if (string.IsNullOrEmpty(EventIDs)) {
                    return new int[0];
                }
                // EventIDs is a comma-separated list such as "6005,6006". A non-numeric item makes
                // int.Parse throw.
                string[] IDs = EventIDs.Split(',');
                return Array.ConvertAll<string, int>(IDs, (string id) => int.Parse(id));
            }
        }
        internal SqlWhere Where {
            get {
                SqlWhere where = new SqlWhere();
                if (!string.IsNullOrEmpty(LogName)) {
                    where.And(EventLogTbl.LogName_LTH, SqlWhere.Operator.CaseInsensitiveEqualTo, LogName.ToLowerInvariant());
                }
                if (!string.IsNullOrEmpty(Source)) {
                    where.And(EventLogTbl.Source_LTH, SqlWhere.Operator.CaseInsensitiveEqualTo, Source.ToLowerInvariant());
                }
                // IDs is parsed only to validate the list, and the raw EventIDs string goes into
                // InList. If parsing throws, the ID condition is dropped and only the log and
                // source conditions remain.
                try {
                    if (IDs.Length > 0) {
                        SqlWhere subWhere = new SqlWhere();
                        subWhere.Or(EventLogTbl.EventID_LTH, SqlWhere.Operator.InList, EventIDs);
                        where.And(subWhere);
                    }
                }
                catch {
                }
                return where;
            }
        }
    }


    /// <summary>
    /// ContentProperty lets child elements declared in XAML populate Filters directly.
    /// </summary>
    [ContentProperty("Filters")]
    public class ViewEventLog : ScGridView
    {
        private static Field[] eventlog_fields = { EventLogTbl.Date_LTH, EventLogTbl.LogName_LTH, EventLogTbl.EventType_LTHD,
                                                   EventLogTbl.Source_LTH, EventLogTbl.Computer_LTH, EventLogTbl.User_LTH,
                                                   EventLogTbl.EventID_LTH, EventLogTbl.Message_LTH};

        public override string DisplayedBy {
            get {
                return "SdvData.WinEvtLog";
            }
        }

        public List<ViewEventLogFilter> Filters { get; set; }
        public SqlWhere where { get; set; }

        public ViewEventLog() :
            base(null, new ObjectName(), "")
        {
            Filters = new List<ViewEventLogFilter>();
        }
        public ViewEventLog(string path) :
            this()
        {
            Path = path;
        }
        public ViewEventLog(SqlWhere where, string path = null) :
            this()
        {
            this.where = where;
            Path = path;
        }

        public override Sql Sql {
            get {
                Sql sql = new Sql(null, EventLogTbl.ToString());
                sql.AddFields(eventlog_fields);

                // Each filter and the optional where are ORed into the query. With none of them,
                // no condition is added here, which gives the All view every row.
                foreach (ViewEventLogFilter filter in Filters) {
                    sql.Where.Or(filter.Where);
                }
                if (where != null) {
                    sql.Where.Or(where);
                }
                sql.AddOrderBy(EventLogTbl.Date_LTH, SqlInst.OrderBy.Descending);
                return sql;
            }
            // The query is always rebuilt from Filters and where, so assignments are ignored.
            set { }
        }
    }

    /// <summary>
    /// Collects every event log on the machine with shared MaxEntries and MaxHours limits. It
    /// returns Completed regardless of how each per-log command ends.
    /// </summary>
    public class ScEventLogsAll : Collector
    {
        public int MaxEntries { get; set; }
        public uint MaxHours { get; set; }

        public override SdCmdTbl.Status Run()
        {
            foreach(EventLog log in EventLog.GetEventLogs()) {
                // Each log runs as its own ScEventLog command under a name derived from this item
                // and the log. Cancellation is checked between logs.
                new ScEventLog { LogName = log.Log, MaxEntries = MaxEntries, MaxHours = MaxHours }.DirectCmd(new ObjectName(this, log.Log), log.Log, null);
                CheckForCancel();
            }
            return SdCmdTbl.Status.Completed;
        }
    }
}
