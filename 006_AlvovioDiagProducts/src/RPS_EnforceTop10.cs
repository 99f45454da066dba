/*
 * Builds a composite report whose sections are, in order: top-ten errors and warnings, detection
 * server and incident counts, incidents by source, most violated policies, and top policy
 * violators per channel. RunReport calls one builder per section and adds each result to a
 * collection. The builders query tables and views through the base class's Db, RunSqlReport and
 * RunPieChartSqlReport. Some sections also add a findings block (finding, impact and
 * recommendation paragraphs) when a condition holds: certain event codes seen recently, a million
 * or more incidents, or network incidents above a quarter of the total. The server count from one
 * section is passed into the next through an out parameter.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products {

    /// <summary>
    /// The "Top 10" report.
    /// </summary>
    public class RPS_EnforceTop10 : EnforcePsReport
    {
        /// <summary>
        /// The Title of the report.
        /// </summary>
        public override string Title {
            get {
                // Empty title; each section below sets its own Title.
                return "";
            }
        }

        /// <summary>
        /// Execute the report.
        /// </summary>
        protected override PsReport RunReport() {
            PsReport_Collection report = new PsReport_Collection();

            // 1. Top 10 errors
            report.SubReports.Add(RunErrors());

            // 2. Top 10 warnings
            report.SubReports.Add(RunWarnings());

            // 3. Detection Incident count
            int server_count;
            // Must run before the incident count, which chooses its wording from the server_count
            // this call sets.
            report.SubReports.Add(RunDetectionServerCount(out server_count));
            report.SubReports.Add(RunDetectionIncidentCount(server_count));

            // 4. Top 10 incidents
            report.SubReports.Add(RunIncidentsByType());
            report.SubReports.Add(RunViolatedPolicies());

            // 5. Top 10 policy violators
            report.SubReports.Add(RunPolicyViolators());

            return report;
        }

        /// <summary>
        /// Builds the table query: EVENTCOUNT is summed per code and composed name, only rows with
        /// AGE below the month bound are kept, and the ten largest sums are returned. The name
        /// column joins a fixed prefix, the code and PARAM1/PARAM2 with the SQL || operator into
        /// one pipe-delimited string. Table and months go into the text as they are, so callers
        /// pass only fixed table names.
        /// </summary>
        private string GetTop10TableSql(string table, int months)
        {
            // Caps the bound at 9. For example, 365 days becomes 12 months from the caller and
            // then 9 here, so the query uses AGE < 9.
            months = Math.Min(months, 9);
            return "Select SUM(EVENTCOUNT) EVENTCOUNT, EVENTCODE, "
                + "'| DLPPsEventCode_' || EVENTCODE || '_LT|' || PARAM1 || '|' || PARAM2 as EVENTNAME_LTHD from " + table
                + " where AGE < " + months
                + " group by EVENTCODE, EVENTNAME_LTHD"
                + " order by EVENTCOUNT desc LIMIT 10";
        }

        /// <summary>
        /// Groups by EVENTCODE alone, so the chart gets one slice per code even when the table
        /// query lists the same code under several parameter strings.
        /// </summary>
        private string GetTop10GraphSql(string table, int months)
        {
            months = Math.Min(months, 9);
            return "Select EVENTCODE, SUM(EVENTCOUNT) EVENTCOUNT from " + table
                + " where AGE < " + months
                + " group by EVENTCODE"
                + " order by EVENTCOUNT desc LIMIT 10";
        }

        // Last n days should only go up to 9 months, else will give wrong data because we do not store data beyond 9 months.
        // Last year is completed (years) so, should provide full data.
        private PsReport RunTop10TableReport(string title, string table, int days)
        {
            string subht = LtString.Format(title, days);
            // Integer division turns days into whole months: 90 becomes 3 (AGE < 3) and 365
            // becomes 12, which GetTop10TableSql then caps to 9. The subheader is still formatted
            // with the unrounded day count.
            return base.RunSqlReport(GetTop10TableSql(table, days / 30), null, null, subht, null);
        }

        /// <summary>
        /// Groups an error pie chart plus table for months bound 1 (AGE &lt; 1 only), tables for 90
        /// and 365 days, and then any findings, all under one title.
        /// </summary>
        private PsReport RunErrors()
        {
            PsReport_MultiReport mreport = new PsReport_MultiReport();
            mreport.Title = "SubHeaderTop10Errors_LT";

            // First resides for 30 days
            mreport.SubReports.Add(RunPieChartSqlReport
                (GetTop10TableSql("Sec920_SystemErrorsEnforce90days_old", 1),
                GetTop10GraphSql("Sec920_SystemErrorsEnforce90days_old", 1),
                null, LtString.Format("SubHeaderTop10ErrorsLastNDays_LT", 30), null,
                LtString.Format("SubHeaderTop10ErrorsLastNDays_LT", 30), null));

            mreport.SubReports.Add(RunTop10TableReport("SubHeaderTop10ErrorsLastNDays_LT", "Sec920_SystemErrorsEnforce90days_old", 90));
            mreport.SubReports.Add(RunTop10TableReport("SubHeaderTop10ErrorsLastNDays_LT", "Sec920_SystemErrorsEnforce90days_old", 365));
            // RunErrorsFindings is an iterator, so its code-set queries run only here, while this
            // loop enumerates it.
            foreach (PsReport findings in RunErrorsFindings())
                mreport.SubReports.Add(findings);
            return mreport;
        }

        /// <summary>
        /// Same layout as RunErrors, applied to the warnings table and with warning findings.
        /// </summary>
        private PsReport RunWarnings()
        {
            PsReport_MultiReport mreport = new PsReport_MultiReport();
            mreport.Title = "SubHeaderTop10Warnings_LT";

            // First resides for 30 days
            mreport.SubReports.Add(RunPieChartSqlReport
                (GetTop10TableSql("Sec930_SystemWarningsEnforce90days_old", 1),
                GetTop10GraphSql("Sec930_SystemWarningsEnforce90days_old", 1),
                null, LtString.Format("SubHeaderTop10WarningsLastNDays_LT", 30), null,
                LtString.Format("SubHeaderTop10WarningsLastNDays_LT", 30), null));

            mreport.SubReports.Add(RunTop10TableReport("SubHeaderTop10WarningsLastNDays_LT", "Sec930_SystemWarningsEnforce90days_old", 90));
            mreport.SubReports.Add(RunTop10TableReport("SubHeaderTop10WarningsLastNDays_LT", "Sec930_SystemWarningsEnforce90days_old", 365));
            foreach (PsReport findings in RunWarningsFindings())
                mreport.SubReports.Add(findings);
            return mreport;
        }

        /// <summary>
        /// Returns the distinct event codes with AGE &lt;= days/30. For days 30 that keeps AGE 0
        /// and 1, one more month bucket than the AGE &lt; 1 pie-chart query uses.
        /// </summary>
        private Set<int> GetCodes(string table, int days) {
            using (Sql sql = new Sql(Db, table))
            {
                sql.AddFieldKeyword("EVENTCODE", Sql.Keyword.Distinct);
                sql.Where.And("AGE", SqlWhere.Operator.Le, (days/30).ToString());
                Set<int> codes = new Set<int>();
                foreach (System.Data.DataRow row in sql.ExecuteRows(10).Rows)
                {
                    // A null value turns into an empty string. A DBNull value also prints as
                    // empty, so TryParse fails and the row is skipped, as is any non-numeric code.
                    string cod = (row[0]==null?"":row[0]).ToString();
                    int code;
                    if (int.TryParse(cod, out code))
                        codes.Add(code);
                }
                return codes;
            }
        }

        private Set<int> GetErrorCodes(int days)
        {
            return GetCodes("Sec920_SystemErrorsEnforce90days_old", days);
        }

        private Set<int> GetWarningCodes(int days)
        {
            return GetCodes("Sec930_SystemWarningsEnforce90days_old", days);
        }

        /// <summary>
        /// Checks are made in a fixed order, and each branch that matches stops the iteration, so
        /// at most one finding is yielded. The first match wins: poller codes, then 2424, then
        /// 3100, then 2312/2314.
        /// </summary>
        private IEnumerable<PsReport> RunErrorsFindings()
        {
            Set<int> codes = GetErrorCodes(30);
            Set<int> warning = GetWarningCodes(30);
            // Merges the error codes into the warning set, so the warning set now holds codes from
            // both tables while codes holds error codes only.
            warning.AddRange(codes);

            // At least one of the two codes must be an error, and both must appear in either
            // table. For example, error {1802} plus warning {2301} gives the finding. With error
            // {1802} alone the branch yields nothing and control falls through to the 2424 check.
            if (codes.Contains(1802) || codes.Contains(2301))
            {
                // "DLPServer Config/Directory poller is not running"
                if (warning.Contains(1802) && warning.Contains(2301))
                {
                    yield return new PsReport_Findings
                    {
                        Finding = new PsDoc.Paragraph("DLPPsTop10ErrorsFindings_1802_2301_LT"),
                        PotentialImpacts = new PsDoc.Paragraph("DLPPsTop10ErrorsImpacts_1802_2301_LT"),
                        Recommendation = new PsDoc.Paragraph("DLPPsTop10ErrorsRecommendations_1802_2301_LT")
                    };
                    yield break;
                }
            }
            if (codes.Contains(2424))
            {
                // "System Communication Timeout"
                yield return new PsReport_Findings
                {
                    Finding = new PsDoc.Paragraph("DLPPsTop10ErrorsFindings_2424_LT"),
                    PotentialImpacts = new PsDoc.Paragraph("DLPPsTop10ErrorsImpacts_2424_LT"),
                    Recommendation = new PsDoc.Paragraph("DLPPsTop10ErrorsRecommendations_2424_LT")
                };
                yield break;
            }
            if (codes.Contains(3100))
            {
                // "System Error"
                yield return new PsReport_Findings
                {
                    Finding = new PsDoc.Paragraph("DLPPsTop10ErrorsFindings_3100_LT"),
                    PotentialImpacts = new PsDoc.Paragraph("DLPPsTop10ErrorsImpacts_3100_LT"),
                    Recommendation = new PsDoc.Paragraph("DLPPsTop10ErrorsRecommendations_3100_LT")
                };
                yield break;
            }
            if (codes.Contains(2312) || codes.Contains(2314))
            {
                // "ICAP Agent Not Responding", "ICAP Agent Not Reachable"
                yield return new PsReport_Findings
                {
                    Finding = new PsDoc.Paragraph("DLPPsTop10ErrorsFindings_2312_2314_LT"),
                    PotentialImpacts = new PsDoc.Paragraph("DLPPsTop10ErrorsImpacts_2312_2314_LT"),
                    Recommendation = new PsDoc.Paragraph("DLPPsTop10ErrorsRecommendations_2312_2314_LT")
                };
            }
        }

        /// <summary>
        /// Same ordered checks as RunErrorsFindings, but on warning codes only, and with the same
        /// finding, impact and recommendation identifiers. At most one finding is yielded.
        /// </summary>
        private IEnumerable<PsReport> RunWarningsFindings()
        {
            Set<int> warning = GetWarningCodes(30);

            if (warning.Contains(1802) && warning.Contains(2301))
            {
                    // "DLPServer Config/Directory poller is not running"
                    yield return new PsReport_Findings
                    {
                        Finding = new PsDoc.Paragraph("DLPPsTop10ErrorsFindings_1802_2301_LT"),
                        PotentialImpacts = new PsDoc.Paragraph("DLPPsTop10ErrorsImpacts_1802_2301_LT"),
                        Recommendation = new PsDoc.Paragraph("DLPPsTop10ErrorsRecommendations_1802_2301_LT")
                    };
                    yield break;
            }
            if (warning.Contains(2424))
            {
                // "System Communication Timeout"
                yield return new PsReport_Findings
                {
                    Finding = new PsDoc.Paragraph("DLPPsTop10ErrorsFindings_2424_LT"),
                    PotentialImpacts = new PsDoc.Paragraph("DLPPsTop10ErrorsImpacts_2424_LT"),
                    Recommendation = new PsDoc.Paragraph("DLPPsTop10ErrorsRecommendations_2424_LT")
                };
                yield break;
            }
            if (warning.Contains(3100))
            {
                // "System Error"
                yield return new PsReport_Findings
                {
                    Finding = new PsDoc.Paragraph("DLPPsTop10ErrorsFindings_3100_LT"),
                    PotentialImpacts = new PsDoc.Paragraph("DLPPsTop10ErrorsImpacts_3100_LT"),
                    Recommendation = new PsDoc.Paragraph("DLPPsTop10ErrorsRecommendations_3100_LT")
                };
                yield break;
            }
            if (warning.Contains(2312) || warning.Contains(2314))
            {
                // "ICAP Agent Not Responding", "ICAP Agent Not Reachable"
                yield return new PsReport_Findings
                {
                    Finding = new PsDoc.Paragraph("DLPPsTop10ErrorsFindings_2312_2314_LT"),
                    PotentialImpacts = new PsDoc.Paragraph("DLPPsTop10ErrorsImpacts_2312_2314_LT"),
                    Recommendation = new PsDoc.Paragraph("DLPPsTop10ErrorsRecommendations_2312_2314_LT")
                };
            }
        }

        /// <summary>
        /// Sums TOTAL_INCIDENTS over every row into total, and into network only for rows whose
        /// MESSAGESOURCE is exactly "NETWORK" (case-sensitive). Rows whose count does not parse add
        /// to neither total. Each call runs its own query, and two sections call it.
        /// </summary>
        private void GetIncidentCounts(out long total, out long network)
        {
            total = 0;
            network = 0;
            using (Sql sql = new Sql(Db, "Sec960_IncidentsSortedbyType"))
            {
                sql.AddField("TOTAL_INCIDENTS");
                sql.AddField("MESSAGESOURCE");
                foreach (System.Data.DataRow row in sql.ExecuteRows().Rows)
                {
                    long value;
                    if (long.TryParse((row[0] == null ? "" : row[0]).ToString(), out value))
                    {
                        total += value;
                        if ((row[1] == null ? "" : row[1]).ToString().Equals("NETWORK"))
                            network += value;
                    }
                }
            }
        }

        /// <summary>
        /// Sets count from a single scalar query. A count of exactly 1 uses the singular text; any
        /// other value, zero included, is formatted into the plural text.
        /// </summary>
        private PsReport RunDetectionServerCount(out int count)
        {
            using (Sql sql = new Sql(Db, "Sec940_TotalNumberOfDetectionServers"))
            {
                sql.AddField("NUM_DETECTIONSERVERS");
                count = sql.ExecuteScalar<int>();
            }
            string ltId = count == 1 ? "DLPPsOneDetectionServer_LT" : LtString.Format("DLPPsXDetectionServers_LT", count);
            PsReport_TextOnly report = new PsReport_TextOnly
            {
                Title = "DLPPsCountDetectionServers_LT"
            };
            report.AddParagraph(ltId);
            return report;
        }

        /// <summary>
        /// Chooses one of four texts from whether the server count and the incident total are each
        /// exactly 1. For example, 3 servers and 1 incident gives the XServersOneInc text formatted
        /// with 3, and 1 server and 0 incidents gives the OneServer text formatted with 0.
        /// </summary>
        private PsReport RunDetectionIncidentCount(int server_count)
        {
            long total, network;
            GetIncidentCounts(out total, out network);
            string ltId;
            if (server_count == 1)
            {
                if (total == 1)
                {
                    ltId = "DLPPsCountIncidentsOneServerOneInc_LT";
                }
                else
                {
                    ltId = LtString.Format("DLPPsCountIncidentsOneServer_LT", total);
                }
            }
            else if (total == 1)
            {
                ltId = LtString.Format("DLPPsCountIncidentsXServersOneInc_LT", server_count);
            }
            else
            {
                ltId = LtString.Format("DLPPsCountIncidentsXServers_LT", server_count, total);
            }
            PsReport_TextOnly report = new PsReport_TextOnly
            {
                Title = "DLPPsCountIncidents_LT"
            };
            report.AddParagraph(ltId);

            // Below one million incidents only the text report is returned. At one million or
            // more, it is wrapped with a findings block under the same title.
            if (total < 1000000)
            {
                return report;
            }

            PsDoc.Paragraph recommendation = new PsDoc.Paragraph("DLPPsCountIncidentsRecommendation_LT");
            return new PsReport_MultiReport
            {
                Title = "DLPPsCountIncidents_LT",
                SubReports =
                {
                    report,
                    new PsReport_Findings()
                    {
                        Finding = new PsDoc.Paragraph("DLPPsCountIncidentsFindings_LT"),
                        PotentialImpacts = new PsDoc.Paragraph("DLPPsCountIncidentsImpacts_LT"),
                        Recommendation = recommendation
                    }
                }
            };
        }

        /// <summary>
        /// The pie chart plots incident totals per message source from the same view that
        /// GetIncidentCounts sums.
        /// </summary>
        private PsReport RunIncidentsByType()
        {
            string subht = "SubHeaderIncidentsSortedByType_LT";
            string textHd = "TextIncidentsSortedByType_LT";

            PsReport_WithGraph report = RunPieChartSqlReport("select MESSAGESOURCE, TOTAL_INCIDENTS from Sec960_IncidentsSortedbyType", null,
                subht, null, textHd, null, null);

            long total, network;
            GetIncidentCounts(out total, out network);
            // The comparison uses integer division. With total 10 the limit is 2, so 2 network
            // incidents adds no finding but 3 does. With total 0, network is also 0 and the plain
            // chart is returned.
            if (network <= total / 4) 
                return report;

            return new PsReport_MultiReport
            {
                Title = "SubHeaderIncidentsSortedByType_LT",
                SubReports =
                {
                    report,
                    new PsReport_Findings()
                    {
                        Finding = new PsDoc.Paragraph("DLPPsIncidentsByTypeFindings_LT"),
                        PotentialImpacts = new PsDoc.Paragraph("DLPPsIncidentsByTypeImpacts_LT"),
                        Recommendation = new PsDoc.Paragraph("DLPPsIncidentsByTypeRecommendations_LT")
                    }
                }
            };
        }

        /// <summary>
        /// Lists every row of the view, sorted by incident count; the query itself has no LIMIT.
        /// </summary>
        private PsReport RunViolatedPolicies()
        {
            string subht = "SubHeaderTop10PolicyViolated_LT";
            string textHd = "TextTop10PolicyViolated_LT";
            return RunPieChartSqlReport("select POLICY as POLICYNAME, NUM_INCIDENTS " +
                "from Sec970_PoliciesViolatedLast30Days order by NUM_INCIDENTS desc", null,
                subht, null, textHd, null, null);
        }

        /// <summary>
        /// A text-only parent with one intro paragraph and four pie-chart children in a fixed
        /// order: network, endpoint, then discover with known and unknown file owners.
        /// </summary>
        private PsReport RunPolicyViolators()
        {
            PsReport_TextOnly report = new PsReport_TextOnly
            {
                Title = "SubHeaderTop10PolicyViolators_LT"
            };
            report.AddParagraph("TextTop10PolicyViolators_LT");
            report.SubReports.Add(RunNetworkPolicyViolators());
            report.SubReports.Add(RunEndpointPolicyViolators());
            report.SubReports.Add(RunDiscoverKnownOwnerPolicyViolators());
            report.SubReports.Add(RunDiscoverUnknownOwnerPolicyViolators());

            return report;
        }

        /// <summary>
        /// Selects every column of the view, so the chart's input follows that view's column
        /// layout. The same holds for the three builders below.
        /// </summary>
        private PsReport RunNetworkPolicyViolators()
        {
            string subht = "SubHeaderTop10NetworkPolicyViolators_LT";
            string textHd = "TextTop10NetworkPolicyViolators_LT";
            return RunPieChartSqlReport("select * from Sec981_Top10NetworkPolicyViolators30days", null,
                subht, null, textHd, null, null);
        }

        private PsReport RunEndpointPolicyViolators()
        {
            string subht = "SubHeaderTop10EndpointPolicyViolators_LT";
            string textHd = "TextTop10EndpointPolicyViolators_LT";
            return RunPieChartSqlReport("select * from Sec982_Top10EndpointPolicyViolators30days", null,
                subht, null, textHd, null, null);
        }

        private PsReport RunDiscoverKnownOwnerPolicyViolators()
        {
            string subht = "SubHeaderTop10KnownFilePolicyViolators_LT";
            string textHd = "TextTop10KnownFilePolicyViolators_LT";
            return RunPieChartSqlReport("select * from Sec983_Top10DiscoverPolicyViolatorsKnownFileOwner30days", null,
                subht, null, textHd, null, null);
        }

        private PsReport RunDiscoverUnknownOwnerPolicyViolators()
        {
            string subht = "SubHeaderTop10UnknownFilePolicyViolators_LT";
            string textHd = "TextTop10UnknownFilePolicyViolators_LT";
            return RunPieChartSqlReport("select * from Sec984_Top10DiscoverPolicyViolatorsUnknownFileOwner30days", null,
                subht, null, textHd, null, null);
        }
    }
}
