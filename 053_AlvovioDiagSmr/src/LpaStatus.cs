/*
 * Tracks the load-point analysis run through the integer database variable "LpaReport" and counts
 * stored load-point files by status. Save writes the status and a knowledge-base link, then always
 * sends a usage ping with counts per status source. Reads fall back to NotRun or 0 on errors
 * caught inside the try blocks. The static constructor registers HasLpaRun with App the first time
 * the class is used.
 */
namespace Alvovio.Diag.Smr
{
    using System;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Reporting;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;
    using Alvovio.Help.Pings;

    public class LpaStatus
    {
        // DB variables for smr
        public const string LpaReport = "LpaReport";
        /// <summary>
        /// Name of the variable holding the knowledge-base link that Save writes beside the status.
        /// </summary>
        public const string KbLink = LpaReport + ".KbLink";

        /// <summary>
        /// Only three stored values exist: 0, 1 and 2. The other names are aliases, so a value read
        /// back compares equal to any alias of the same number.
        /// </summary>
        public enum StatusType
        {
            NotRun = 0,
            NeedReputation = 1,
            Completed = 2,
            // A run whose local steps finished without the reputation service (SmrScanLP, ThreatScan).
            Partial = NeedReputation,
            CompletedOffline = NeedReputation,
            // the threat status pages (051): no load-point file yet, a run without the reputation database
            NoFile = NotRun,
            NoRepDbAccess = NeedReputation,
            // the home page's load-point widget: no reputation database reached, results to show
            NoRepDb = NeedReputation,
            Results = Completed,
            // 051's load-point page: the report finished, the reputation update included
            Complete = Completed,
        };

        static LpaStatus()
        {
            App.HasLpaRun = HasLpaRun;
        }

        /// <summary>
        /// Any exception, including a failure to open the database, reports that no run has
        /// happened.
        /// </summary>
        private static bool HasLpaRun()
        {
            try
            {
                return new LpaStatus().Status != StatusType.NotRun;
            }
            catch { }
            return false;
        }

        public StatusType Status
        {
            get
            {
                return ReportStatus(LpaReport);
            }
        }

        public int CountBad
        {
            get
            {
                return CountFiles(SmrLpFileTbl.StatusType.Bad);
            }
        }

        /// <summary>
        /// Counts the same two statuses that LpaReport lists as files to submit.
        /// </summary>
        public int CountInvestigate
        {
            get
            {
                return CountFiles(SmrLpFileTbl.StatusType.Undetermined) + CountFiles(SmrLpFileTbl.StatusType.Downgraded);
            }
        }

        /// <summary>
        /// Returns 0 if the query fails. A failure to open the database happens outside the try and
        /// is not caught here.
        /// </summary>
        private int CountFiles(SmrLpFileTbl.StatusType type)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
                    sql.Where.And(SmrLpFileTbl.StatusI, SqlWhere.Operator.Equals, (int)type);
                    return sql.RowCount();
                }
                catch { }
                return 0;
            }
        }
        /// <summary>
        /// Saves the status of a later reputation update of the files (051 LpaNoRepDb).
        /// </summary>
        public void Save(StatusType status)
        {
            Save(status, RepOnlineStatus.OnlineUpdate);
        }

        /// <summary>
        /// Opens its own database connection and disposes it after saving and pinging.
        /// </summary>
        public void Save(StatusType status, RepOnlineStatus repOnlineStatus)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                Save(db, status, repOnlineStatus);
            }
        }

        /// <summary>
        /// Variable write errors are swallowed, but PingStats still runs afterwards. Its counting
        /// queries have no try, so their exceptions reach the caller.
        /// </summary>
        public void Save(Db db, StatusType status, RepOnlineStatus repOnlineStatus)
        {
            ObjectName sdVar = new ObjectName();
            try
            {
                DbVar.Set(db, LpaReport, (int)status, sdVar);
                DbVar.Set(db, KbLink, CED.UrlForCedKb(LpaReport, 0), sdVar);
            }
            catch (Exception) { }

            PingStats(db, repOnlineStatus);
        }

        /// <summary>
        /// Sends the total file count plus counts per status source (Unknown, Tests, Reputation,
        /// Av) with the given online status.
        /// </summary>
        private void PingStats(Db db, RepOnlineStatus repOnlineStatus)
        {
            ThreatScanStats stats = new ThreatScanStats()
            {
                RepOnlineStatus = repOnlineStatus,
                Files = new Sql<SmrLpFileTbl>(db).RowCount(),
                None = Cnt(db, SmrLpFileTbl.StatusSourceType.Unknown),
                LpaTests = Cnt(db, SmrLpFileTbl.StatusSourceType.Tests),
                Reputations = Cnt(db, SmrLpFileTbl.StatusSourceType.Reputation),
                Signatures = Cnt(db, SmrLpFileTbl.StatusSourceType.Av),
            };
            new JsonPing<ThreatScanStats>(stats).Send();
        }
        private int Cnt(Db db, SmrLpFileTbl.StatusSourceType statusSourceType)
        {
            Sql<SmrLpFileTbl> sql = new Sql<SmrLpFileTbl>(db);
            sql.Where.And(SmrLpFileTbl.SourceStatusI, SqlWhere.Operator.Equals, (int)statusSourceType);
            return sql.RowCount();
        }
        /// <summary>
        /// Casts the stored integer straight to StatusType. A missing or unreadable variable gives
        /// NotRun.
        /// </summary>
        internal static StatusType ReportStatus(string osVarName)
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                try
                {
                    return (StatusType)DbVar.Get<int>(db, osVarName);
                }
                catch (Exception) { }
            }
            return StatusType.NotRun;
        }
    }
}
