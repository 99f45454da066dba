/*
 * Builds the threat detection summary as a text-only parent with one intro paragraph and five
 * bar-graph subreports. The subreports cover infected clients, top detections, detections by
 * client, detections by scan type and top actions taken. Each subreport runs a stored chart query,
 * passing null for both the table SQL and the table key. Only the infected-clients report adds
 * extra paragraphs.
 */
using Alvovio.Diag.Products;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    // Threat Detection Summary
    public class RPS_ThreatDetectionSummary : EPConsolePsReport
    {
        public override string Title
        {
            get { return "ThreatDetectionSummary_LT"; }
        }

        /// <summary>
        /// Subreports appear in the order they are added here.
        /// </summary>
        protected override PsReport RunReport()
        {
            PsReport_TextOnly report = new PsReport_TextOnly();

            report.AddParagraph("ThreatDetectionSummaryText_LT");

            report.SubReports.Add(RunInfectedClientsReport());
            report.SubReports.Add(RunTopDetectionsReport());
            report.SubReports.Add(RunDetectionsByClientReport());
            report.SubReports.Add(RunDetectionsByScanTypeReport());
            report.SubReports.Add(RunTopActionsTakenReport());

            return report;
        }

        /// <summary>
        /// Same pattern as the other chart reports, plus two paragraphs placed before the graph.
        /// </summary>
        private PsReport RunInfectedClientsReport()
        {
            PsReport_WithGraph report;
            
            const string title = "InfectedClients_LT";
            const string description = "InfectedClientsText_LT";
            string sql = PsEpConsoleSql.FindReportSql("SemSite_Virus_Table.TopInfectedGroupChart").Sql;

            // Chart SQL is passed as the first argument with null graph SQL and null table key,
            // unlike the server reports that pass separate table and graph queries.
            report = RunBarGraphSqlReport(sql,null, title,null, description);

            report.AddParagraphBefore("InfectedClientsText2_LT");
            report.AddParagraphBefore("InfectedClientsText3_LT");
            return report;
        }

        private PsReport RunTopDetectionsReport()
        {
            const string title = "TopDetections_LT";
            const string description = "TopDetectionsText_LT";
            string sql = PsEpConsoleSql.FindReportSql("SemSite_Virus_Table.TopDetectionsChart").Sql;

            return RunBarGraphSqlReport(sql, null, title, null, description);
        }

        private PsReport RunDetectionsByClientReport()
        {
            const string title = "DetectionsbyClient_LT";
            const string description = "DetectionsbyClientText_LT";
            string sql = PsEpConsoleSql.FindReportSql("SemSite_Virus_Table.TopInfectorsChart").Sql;

            return RunBarGraphSqlReport(sql, null, title, null, description);
        }

        private PsReport RunDetectionsByScanTypeReport()
        {
            const string title = "DetectionsbyScanType_LT";
            const string description = "DetectionsbyScanTypeText_LT";
            string sql = PsEpConsoleSql.FindReportSql("SemSite_Virus_Table.TopDetectionTypeChart").Sql;

            return RunBarGraphSqlReport(sql, null, title, null, description);
        }

        private PsReport RunTopActionsTakenReport()
        {
            const string title = "TopActionsTaken_LT";
            const string description = "TopActionsTakenText_LT";
            string sql = PsEpConsoleSql.FindReportSql("SemSite_Virus_Table.TopDetectionActionsChart").Sql;

            return RunBarGraphSqlReport(sql, null, title, null, description);
        }
    }
}
