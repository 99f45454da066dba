using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    public static class ReportException
    {
        /// <summary>
        /// Where an exception is reported; callers combine targets with |. Nowhere drops the report.
        /// </summary>
        [Flags]
        public enum To : long
        {
            Nowhere = 0,
            Log = 1L << 0,
            LOG_FILE = Log,
            Info = 1L << 1,
            Alvovio = 1L << 2,
            StdErr = 1L << 3,
            Internal = 1L << 4,
            ReportErrorFile = 1L << 5,
            Exception = 1L << 6,
            SymDiag = 1L << 7,
            Db = 1L << 8,
            Database = Db,
            SereSilent = 1L << 9,
            LocalServer = 1L << 10,
            Error = 1L << 11,
            Diaglog = 1L << 12,
            DebugLog = 1L << 13,
            Debug = 1L << 14,
            User = 1L << 15,
            Trace = 1L << 16,
            RptCrashLog = 1L << 17,
            LogIntSlfDbg = 1L << 18,
            Local = 1L << 19,
            BrileRo = 1L << 20,
            Window = 1L << 21,
            UnExpected = 1L << 22,
            RptTestResultLog = 1L << 23,
            Report = 1L << 24,
            NATIVE_ERROR = 1L << 25,
            LiveDoc = 1L << 26,
            Email = 1L << 27,
            ContextString = 1L << 28,
            Cat = 1L << 29,
            App = 1L << 30,
            Both = Log | Alvovio,
            BOTH = Both,
            BothPingAndLog = Both,
            All = -1L,
        }
    }

    public enum ExceptionReportType
    {
        Auto,
        All,
        BrileRo,
    }
}

namespace Alvovio
{
    using Alvovio.Help;

    /// <summary>
    /// In namespace Alvovio, so that callers anywhere under it see the ReportTo* methods without a
    /// using (several call them with no using of Alvovio.Help).
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Writes the exception (after info, if any) as an Exception entry into the session
        /// database's log; without a database it goes to the trace listeners. The User target
        /// (named, not as part of All) also shows info and the exception's message to the user.
        /// </summary>
        public static void ReportTo(this Exception e, ReportException.To to, Db Db = null, string info = null)
        {
            if (to == ReportException.To.Nowhere)
                return;
            string message = string.IsNullOrEmpty(info) ? e.ToString() : info + "\n" + e;
            if (Db != null)
                DbLog.Entry(Db, DbLog.EntryType.Exception, new ObjectName(e.GetType().FullName), message);
            else
                System.Diagnostics.Trace.TraceError(message);
            if (to != ReportException.To.All && (to & ReportException.To.User) != 0)
                SdMessageBox.Show(string.IsNullOrEmpty(info) ? e.Message : info + "\n" + e.Message);
        }

        public static void ReportTo(this Exception e, ReportException.To to, string info)
        {
            e.ReportTo(to, null, info);
        }

        public static void ReportTo(this Exception e, Db Db = null)
        {
            e.ReportTo(ReportException.To.Log, Db);
        }

        public static void ReportToDb(this Exception e, Db db, string source)
        {
            e.ReportTo(ReportException.To.Db, db, source);
        }

        public static void ReportToAlvovio(this Exception e, Db db = null, string info = null)
        {
            e.ReportTo(ReportException.To.Alvovio, db, info);
        }

        public static void ReportToAlvovio(this Exception e, string info, string source = null, ExceptionReportType type = ExceptionReportType.Auto, bool silent = false)
        {
            e.ReportTo(ReportException.To.Alvovio, null, string.IsNullOrEmpty(source) ? info : source + ": " + info);
        }

        /// <summary>
        /// Shows the report to the user, unless silent: then it is only logged.
        /// </summary>
        public static void ReportToUser(this Exception e, string message = null, bool silent = false)
        {
            e.ReportTo(silent ? ReportException.To.Log : ReportException.To.User, null, message);
        }

        /// <summary>
        /// Hands the exception to report (such as a database's LogReportException) without telling
        /// the user.
        /// </summary>
        public static void ReportSereSilent(this Exception e, Action<Exception> report)
        {
            report(e);
        }
    }
}
