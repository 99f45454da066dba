/*
 * Builds one combined report on the Oracle database instance: an intro paragraph with a
 * documentation link, any findings tied to the detected Oracle version, and a version details
 * table from the base class. RunReport puts these sub-reports together in that fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    public class RPS_OracleDatabaseFindings : RPS_OracleVersionInformation
    {
        public override string Title
        {
            get
            {
                return "SubHeaderDatabaseInstanceInfo_LT";
            }
        }

        protected override PsReport RunReport()
        {
            PsReport_MultiReport report = new PsReport_MultiReport();
            report.SubReports.Add(RunTextReport());
            // AddRange walks the lazy iterator at this point, so the version lookup in RunFindings
            // runs here.
            report.SubReports.AddRange(RunFindings());
            report.SubReports.Add(RunDbVersionTable(null, LtString.Format("XVersionDetails_LT", "Oracle")));
            return report;
        }

        private PsReport RunTextReport()
        {
            PsReport_TextOnly textReport = new PsReport_TextOnly();
            PsDoc.Paragraph paragraph = new PsDoc.Paragraph("DLPPs_OracleVersionFindingsText_LT", PsDoc.Translate.Yes);
            // An untranslated space keeps the link apart from the translated sentence.
            paragraph.Spans.Add(new PsDoc.Span(" ", PsDoc.Translate.Never));
            paragraph.Spans.Add(new PsDoc.Url() { Uri = "http://docs.oracle.com/cd/B28359_01/install.111/b32006/toc.htm" });
            textReport.Paragraphs.Add(paragraph);
            return textReport;
        }

        private IEnumerable<PsReport> RunFindings()
        {
            string oracleVersion = null;
            // Any failure in the version lookup counts as an unknown version. The switch then
            // matches nothing and no finding is added, so the rest of the report still renders.
            try
            {
                oracleVersion = this.GetOracleVersion();
            }
            catch
            {
                oracleVersion = null;
            }

            switch (oracleVersion)
            {
                case "11.2.0.3.0":
                    yield return new PsReport_Findings()
                    {
                        Finding = new PsDoc.Paragraph(LtString.Format("DLPPs_OracleOutOfDate_LT", "11.2.0.3", "12.5"), PsDoc.Translate.Yes),
                        PotentialImpacts = new PsDoc.Paragraph(LtString.Format("DLPPs_OracleOutOfDateImpact_LT", "11.2.0.3", "14.0", "11.2.0.4"), PsDoc.Translate.Yes),
                        Recommendation = new PsDoc.Paragraph(LtString.Format("DLPPs_OracleOutOfDateUpdate_LT", "11.2.0.4"), PsDoc.Translate.Yes),
                    };
                    break;
            }
        }
    }
}
