/*
 * Refreshes the SEPM_VulnerableClientVersions table, then builds the client version pie chart with
 * its explanatory paragraphs and, for flow documents, a score. The refresh opens its own database,
 * loads the "EPClient" security advisories, and reads the distinct AgentVersion values from
 * SEPM_Clients. It checks each version against each advisory and records matching advisory ids
 * plus a count of unpatchable ones. The old table rows are deleted and the new ones inserted. Any
 * failure in that chain is swallowed, so the chart is built even when the refresh fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework;
using Db = Alvovio.Diag.Framework.Db;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.PS;
using System.Reflection;
using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Diag.Products
{
    public class RPS_ClientVersionDistribution : EPConsolePsReport
    {
        public override string Title { get { return "ClientVersions_LT"; } }
        protected override bool AddNameToSource { get { return true; } }

        protected override PsReport RunReport()
        {
            // Runs before the chart query, so the table holds this run's mapping by the time the
            // report is built.
            MapEPClientAdvisories();
            var title = Title;
            var text1 = LtString.Format("SEPMClientVersionsText1_LT", "SEP");
            // Here the chart query goes in the first argument and the second is null, unlike the
            // client/server report, which passes separate table and chart queries.
            var report = RunPieChartSqlReport(PsEpConsoleSql.FindReportSql("SemSite_ServerClient.ClientVersionChart").Sql,
                null, title, null, text1);
            report.AddParagraphAfter(LtString.Format("SEPMClientVersionsText2_LT",
                "Alvovio Endpoint Protection"));
            report.AddParagraphAfter("SEPMClientVersionsText3_LT");
            // The "\r\n" span is marked Translate.Never so only the line break is emitted, placing
            // the link on its own line.
            report.ParagraphsAfter.Add(new Paragraph
            {
                Spans = {
                    new Span(LtString.Format("SEPMClientVersionsText4_LT", "Alvovio Endpoint Protection 12.1.x")),
                    new Span("\r\n", Translate.Never),
                    new Url {Uri="http://www.vendor.example/docs/HOWTO101888"}
                }
            });

            report.ParagraphsAfter.Add(new Paragraph
            {
                Spans = {
                    new Span(LtString.Format("SEPMClientVersionsText5_LT", "Endpoint Protection")),
                    new Span("\r\n", Translate.Never),
                    new Url {Uri="http://www.vendor.example/docs/TECH163829"}
                }
            });
            // Scoring is only attached when the output is a flow document.
            if (Display.IsFlowDoc())
            {
                AddScore(report, "SemSite_ServerClient.ClientVersionChart");
                // Picks one of three reasons. NoData gives "Missing Data", a score below 1.0 gives
                // "Vulnerable", and anything else gives "Good". For example, a score of 0.5 is
                // recorded as Vulnerable, and 1.0 as Good.
                if (report.Score.Status == POScore.StatusType.NoData)
                    report.Score.AddData(Db, "Client", new ScoreReason("Missing Data"));
                else if (report.Score.Score < 1.0) // vulnerable
                    report.Score.AddData(Db, "Client", new ScoreReason("Vulnerable"));
                else
                    report.Score.AddData(Db, "Client", new ScoreReason("Good"));
            }

            return report;
        }

        /// <summary>
        /// This method maps the advisories in SdInfoDb to a client version.
        /// </summary>
        private void MapEPClientAdvisories()
        {
            try
            {
                // Uses a database from App.Current.Sdb rather than the report's Db property. The
                // same connection serves both lookup and save and is disposed when the block ends.
                using (var db = App.Current.Sdb.OpenDb())
                {
                    var counts = FindVulnerableVersions(db);
                    SaveVulnerableVersions(counts, db);
                }
            }
            // if there is someerror, don't crash the entire thing.
            catch
            {
            }
        }

        /// <summary>
        /// Gets the count of returns from the following query.
        /// </summary>
        private int GetRowCount(string query)
        {
            // Counts rows by walking the result set one by one. Any exception returns 0, so a
            // result of 0 can mean either no rows or a failed query.
            try
            {
                var count = 0;
                using (var s = new Sql(Db) {SelectStr = query})
                {
                    var rows = s.ExecuteRows();
                    foreach (var row in rows.Rows)
                        count++;
                    return count;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// This method maps the EP versions in the database to their sices in the EPClientAdvisory table
        /// </summary>
        private List<VersionAdvisory> FindVulnerableVersions(Db db)
        {
            // The advisory list is loaded once, filtered to Product "EPClient", and reused for
            // every version.
            var advisories = new List<VersionAdvisory>();
            var eps = TableRow<SdSecurityAdvisory, SdSecurityAdvisoryTbl>.LookupList(db,
                new SqlWhere().And(SdSecurityAdvisoryTbl.Product, SqlWhere.Operator.Equals, "EPClient"));
            var versions = GetClientVersions(db);
            // Checks each version against every advisory. An exception on one advisory skips only
            // that advisory, and one on the version skips only that version.
            foreach (var v in versions)
            {
                try
                {
                    var sb = new StringBuilder();
                    // Count the number of unpatchable advisories. This does nothing to
                    // affect the scoring, and is an artifiact of how the advisories 
                    // are  stored - not by client version.
                    var count_unpatched = 0;
                    foreach (SdSecurityAdvisory x in eps)
                    {
                        try
                        {
                            if (x.AppliesToVersion(v))
                            {
                                // Matching advisory ids are joined with ", " as the delimiter into
                                // one string per version.
                                sb.AppendDelimited(x.AdvisoryId, ", ");
                                // Counts the matching advisories for which this version is not
                                // patchable; this count is stored alongside the ids.
                                if (!x.IsVersionPatchable(v)) count_unpatched++;
                            }
                        }
                        catch { }
                    }
                    // Versions that match no advisory get no row at all.
                    if (sb.Length>0) advisories.Add(new VersionAdvisory(v,sb.ToString(), count_unpatched));

                }
                catch { continue; }
            }
            return advisories;
        }

        /// <summary>
        /// Gets a set of all client versions (distinct AgentVersions)
        /// </summary>
        private Set<string> GetClientVersions(Db db) {
            // The Distinct keyword and the Set both keep each AgentVersion once; rows whose first
            // column is null are skipped.
            var set = new Set<string>();
            using (var s = new Sql(db, "SEPM_Clients"))
            {
                s.AddFieldKeyword("AgentVersion", SqlInst.Keyword.Distinct);
                var versions = s.ExecuteRows();
                object version;
                foreach (var r in versions.Rows)
                {
                    version = ((DataRow)r)[0];
                    if (version!=null) set.Add(version.ToString());
                }
            }
            return set;
        }

        /// <summary>
        /// Saves the EP version vulnerabilities into the SEPM_VulnerableClientVersions table.
        /// </summary>
        private void SaveVulnerableVersions(List<VersionAdvisory> versions, Db db)
        {
            // The column names and types mirror VersionAdvisory, and values are written by index
            // in the same order below.
            var data = new DataTable("SEPM_VulnerableClientVersions");
            data.Columns.Add(new DataColumn("Version", typeof(string)));
            data.Columns.Add(new DataColumn("Advisories", typeof(string)));
            data.Columns.Add(new DataColumn("Unpatched", typeof(int)));

            DataRow row;
            foreach (var v in versions) {
                row = data.NewRow();
                row[0] = v.Version;
                row[1] = v.Advisories;
                row[2] = v.Unpatched;
                data.Rows.Add(row);
            }
            
            try
            {
                // Passing null deletes every row, so the table holds only this run's versions. A
                // failed delete is ignored, and the insert still runs.
                Sql.DeleteRows(db, "SEPM_VulnerableClientVersions", null);
            } catch { }
            // An exception here is not caught locally; it reaches the empty catch in
            // MapEPClientAdvisories.
            DataTableExtensions.Insert(data, db);
        }

        /// <summary>
        /// Internal class which references a client version and its advisories.
        /// </summary>
        private class VersionAdvisory
        {
            public string Version { get; set; }
            public string Advisories { get; set; }
            public int Unpatched { get; set; }
            public VersionAdvisory(string version, string advisories, int count_unpatched){
                this.Version = version;
                this.Advisories = advisories;
                this.Unpatched = count_unpatched;
            }
        }
    }
}
