/*
 * Builds the client/server distribution section: one stored query feeds the table and another
 * feeds the pie chart, both passed to RunPieChartSqlReport with the title and an intro text key. A
 * second text key is then added before the report.
 */
using Alvovio.Diag.Framework;
using Db = Alvovio.Diag.Framework.Db;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RPS_ClientServerDistribution : EPConsolePsReport
    {
        protected override bool AddNameToSource { get { return true; } }

        public override string Title { get { return "ClientServerDistribution_LT"; } }

        protected override PsReport RunReport()
        {
            var title = Title;
            var text1 = "SEPMClientServerDistText1_LT";
            var chartsql = PsEpConsoleSql.FindReportSql("SemSite_ServerClient.ServerClientChart").Sql;
            // The table query comes first and the chart query second; null is passed for the
            // fourth argument.
            var report = RunPieChartSqlReport(PsEpConsoleSql.FindReportSql("SemSite_ServerClient.ServerClientTable").Sql,
                chartsql, title, null, text1);
            report.AddParagraphBefore("SEPMClientServerDistText2_LT");
            return report;
        }
    }
}
