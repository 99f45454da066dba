/*
 * Assembles a protection overview from six pie-chart sections, one per protection feature. Each
 * section looks up a stored SQL query by key and builds a chart report with a title key and a text
 * key. AddScore then records a score reason under a short feature key. The IPS section also gets
 * explanatory paragraphs and a link paragraph placed before its chart. Sections are added in a
 * fixed order, and that order is kept in the text-only parent report.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PS;
using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Diag.Products
{
    public class RPS_ProtectionOverview : EPConsolePsReport
    {
        #region Report Creator API
        public override string Title
        {
            get
            {
                return "ProtectionOverview_LT";
            }
        }

        protected override PsReport RunReport()
        {
            // Add all reports to a TextOnly report
            PsReport_TextOnly rprtProtectionOverview = new PsReport_TextOnly();
            rprtProtectionOverview.SubReports.Add(RunAvReport());                   
            rprtProtectionOverview.SubReports.Add(RunFirewallReport());
            rprtProtectionOverview.SubReports.Add(RunIpsReport());
            rprtProtectionOverview.SubReports.Add(RunSonarReport());
            rprtProtectionOverview.SubReports.Add(RunDownloadInsightReport());
            rprtProtectionOverview.SubReports.Add(RunTamperProtectionReport());
            return rprtProtectionOverview;
        }
        #endregion

        #region report helpers

        private PsReport RunAvReport()
        {
            string AvTitle = "AntVirusSpyWare_LT";
            string AvText = "AntVirusSpyWareText_LT";
            // The key used to find the query is also passed to AddScore as datakey, so each score
            // is tied to the same data as its chart.
            PsReport_WithGraph rprtAv = RunPieChartSqlReport(PsEpConsoleSql.FindReportSql("SemSite_ServerClient.AVStatusChart").Sql, title : AvTitle, text1 : AvText);
            AddScore(rprtAv, key : "AV", datakey : "SemSite_ServerClient.AVStatusChart");
            return rprtAv;
        }

        private PsReport RunFirewallReport()
        {
            string FwTitle = "Firewall_LT";
            string FwText = "FirewallText_LT";
            PsReport_WithGraph rprtFw = RunPieChartSqlReport(PsEpConsoleSql.FindReportSql("SemSite_ServerClient.FWStatusChart").Sql, title : FwTitle, text1 : FwText);
            AddScore(rprtFw, key : "FW", datakey : "SemSite_ServerClient.FWStatusChart");
            return rprtFw;
        }

        private PsReport RunIpsReport()
        {
            string IpsTitle = "IPS_LT";
            string IpsText = "IPSText_LT";
            PsReport_WithGraph rprtIps = RunPieChartSqlReport(PsEpConsoleSql.FindReportSql("SemSite_ServerClient.IPSStatusChart").Sql, title: IpsTitle,text1: IpsText);

            // Paragraphs before the chart keep the order in which they are added: the note, then
            // the link paragraph, then the second text. The link paragraph is flagged
            // KeepWithNext.
            rprtIps.AddParagraphBefore("IPSTextNote_LT");
            rprtIps.ParagraphsBefore.Add(new Paragraph
            {
                Spans = 
                    {
                        new Url { Uri = "http://support.example/docs/TECH162135"},
                    },
                KeepWithNext = true
            });
            rprtIps.AddParagraphBefore("IPSText2_LT");

            AddScore(rprtIps, key: "IPS", datakey: "SemSite_ServerClient.IPSStatusChart");
            return rprtIps;
        }

        private PsReport RunSonarReport()
        {
            string sonarTitle = "Sonar_LT";
            string sonarText = "SonarText_LT";
            PsReport_WithGraph rprtIps = RunPieChartSqlReport(PsEpConsoleSql.FindReportSql("SemSite_ServerClient.BASHStatusChart").Sql,title: sonarTitle,text1: sonarText);
            AddScore(rprtIps, key : "BASH", datakey : "SemSite_ServerClient.BASHStatusChart");
            return rprtIps;
        }

        private PsReport RunDownloadInsightReport()
        {
            string diTitle = "Downloadinsight_LT";
            string diText = "DownloadinsightText_LT";
            PsReport_WithGraph rprtIps = RunPieChartSqlReport(PsEpConsoleSql.FindReportSql("SemSite_ServerClient.DAStatusChart").Sql, title: diTitle, text1: diText);
            AddScore(rprtIps, key: "DA", datakey: "SemSite_ServerClient.DAStatusChart");
            return rprtIps;
        }

        private PsReport RunTamperProtectionReport()
        {
            string tpTitle = "TamperProtection_LT";
            string tpText = "TamperProtectionText_LT";
            PsReport_WithGraph rprtIps = RunPieChartSqlReport(PsEpConsoleSql.FindReportSql("SemSite_ServerClient.TPStatusChart").Sql, title: tpTitle, text1: tpText);
            AddScore(rprtIps, key: "Tamper", datakey: "SemSite_ServerClient.TPStatusChart");
            return rprtIps;
        }

        /// <summary>
        /// The two-argument overload is called first, so that report.Score is set from the data
        /// before its status is checked. Any status other than Good records a "Missing Data" reason
        /// under the feature key. Good records the score as text from SdConvert.FormatPercentage.
        /// The key passed here, such as "AV" or "Tamper", is separate from the query key used for
        /// the chart data.
        /// </summary>
        private void AddScore(PsReport report, string key, string datakey)
        {
            AddScore(report, datakey);
            if (report.Score.Status != POScore.StatusType.Good)
                report.Score.AddData(Db, key, new ScoreReason("Missing Data"));
            else
                report.Score.AddData(Db, key, new ScoreReason(SdConvert.FormatPercentage(report.Score.Score, 0, true)));
        }
        #endregion
    }
}
