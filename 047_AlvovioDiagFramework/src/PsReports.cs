/*
 * Holds one product's proactive-service reports as a list. Load rebuilds it from the report rows
 * and their serialized PsRptInfo blobs in a given database file. Merge folds another report's
 * content into a matching loaded entry. SendProactiveServicePing scores the list, sends either a
 * score or an error ping, and stores the running score. Load must run before Merge, since Merge
 * never adds entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Reporting;
using Alvovio.Help.Pings;
using StatusType = Alvovio.Diag.POScore.StatusType;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Represent data structure of PsReports xml file for PsDoc
    /// </summary>
    public class PsReports : List<PsReport>
    {
        /// <summary>
        /// The database file read by Load and attached to each loaded report; the parameterless
        /// constructor takes the current user database.
        /// </summary>
        private readonly DbFile _DbFile;

        public PsReports()
        {
            _DbFile = UserSdb.Current.Sdb;
        }
        public PsReports(DbFile dbFile)
        {
            _DbFile = dbFile;
        }

        /// <summary>
        /// Load PsReport[] in to PsReports(List)
        /// </summary>
        /// <param name="product_short_name"></param>
        /// <returns></returns>
        public PsReports Load(string product_short_name)
        {
            using (var db = _DbFile.OpenDb())
            {
                // Clearing first makes Load a full replace, so calling it twice does not duplicate
                // entries.
                this.Clear();
                try
                {
                    var sdPsRpts = SdPsRpt.LookupList(db, product_short_name);
                    if (sdPsRpts != null)
                    {
                        foreach (var sdPsRpt in sdPsRpts)
                        {
                            // Convert BLOB to PsReport with just one liner method
                            var obj = SdVarClass.Lookup<PsRptInfo>(db, sdPsRpt.RptInfoRowId, App.Current.ExecutionDir);
                            // A row whose blob does not yield a PsRptInfo with a report is skipped
                            // rather than failing the load.
                            if (obj != null && obj.PsRpt != null)
                            {
                                obj.PsRpt.DbFile = _DbFile;
                                this.Add(obj.PsRpt);
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure empties the list, so callers see either every readable report or
                    // none.
                    this.Clear(); // keep it consistent
                }
            }
            return this;
        }

        public void Merge(PsReport psReport)
        {
            if (!psReport.HasMergeableContent)
            {
                return; // Skip should not be merged
            }

            // A report with no matching Id or Title in the list is dropped, not appended.
            var sameReport = FindReport(psReport);
            if (sameReport == null)
            {
                return; // for merge, all Ids should be pre-seeded
            }

            sameReport.Merge(psReport);
        }

        private PsReport FindReport(PsReport psReport)
        {
            // Id wins: when the incoming report has an Id, only Id is compared, even if no entry
            // matches and a Title would; a report with neither gives null.
            if(!psReport.Id.IsNullOrEmpty())
            {
                return this.Find(p => p.Id == psReport.Id);
            }

            if (!psReport.Title.IsNullOrEmpty())
            {
                return this.Find(p => p.Title == psReport.Title);
            }

            return null;
        }

        public void SendProactiveServicePing(PsDoc.Display context, string productShortName, StatusType status = StatusType.Normal)
        {
            var segmentations = new List<NameValuePair>();

            double score = 0;
            string sessionId;
            using (var db = App.Current.Sdb.OpenDb())
            {
                // Only a Normal status is recomputed; ComputeAverageScore sets the score and may
                // return another status, while in every other case the score stays 0.
                if (status == StatusType.Normal)
                {
                    status = PsReportScore.ComputeAverageScore(this, context, segmentations, db, out score);
                }
                sessionId = App.Current.Sdb.Settings.SessionId;
            }

            // NoPing skips both the ping and the stored score.
            if (status == StatusType.NoPing)
            {
                return;
            }
            if (status == StatusType.Normal)
            {
                var psScore = new PsScore
                {
                    Score = score,
                    SessionId = sessionId,
                    ShortName = productShortName,
                    Type = context.ToCanonicalString()
                };
                JsonPing.SendSecure(psScore);
            }
            else
            {
                JsonPing.Send(new ReportOnError
                                  {
                                      Source = ReportOnError.ErrorSource.Reporting,
                                      Module = productShortName,
                                      Error = status.ToString()
                                  });
            }

            // keep running score
            using (var db = App.Current.Sdb.OpenDb())
            {
                // Written for every status except NoPing, with score 0 when no average was
                // computed, e.g. when a caller passes an error status.
                var v = new POScore {ProductShortName = productShortName, Score = score, Status = status};
                v.Write(db);
            }
        }
    }
}
