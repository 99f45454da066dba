/*
 * Builds the executive summary: an italic placeholder paragraph followed by high, medium and low
 * severity finding tables. RunFindingReport runs once per severity. It stages one row per matching
 * finding in one of two in-memory DataTables, chosen by the finding's CanMerge flag. It then gives
 * the table report a SQL data source that reads those rows back from database tables of the same
 * names. After the three table reports are built, RunReport clears the database tables and inserts
 * the staged rows. The rows a table shows therefore depend on that insert having run before its
 * query is evaluated. Both DataTables are recreated on each run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PS;
using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Diag.Products
{
    public class RPS_ExecutiveSummary : EPConsolePsReport
    {
        /// <summary>
        /// Staging tables for mergeable and non-mergeable findings. They are filled by
        /// RunFindingReport and written to the database at the end of RunReport.
        /// </summary>
        private DataTable _MergeableFindings;
        private DataTable _NonMergeableFindings;

        public override string Title
        {
            get
            {
                return "ExecutiveSummary_LT";
            }
        }

        protected override bool AddNameToSource
        {
            get
            {
                return true;
            }
        }

        protected override PsReport RunReport()
        {
            _MergeableFindings = CreateTable("SEPM_MergeableFindings");
            _NonMergeableFindings = CreateTable("SEPM_NonMergeableFindings");

            PsReport_MultiReport multiReport = new PsReport_MultiReport();

            PsReport_TextOnly textReport = new PsReport_TextOnly();
            textReport.Paragraphs.Add(new PsDoc.Paragraph(LtString.Format("<{1}>", new object[] { "ExecutiveSummaryPlaceholder_LT" }), PsDoc.Translate.Append) { Style = new PsDoc.FontStyle { Italic = true } });
            multiReport.SubReports.Add(textReport);

            // The same filter as the detailed findings report: only Word-document findings whose
            // status is not Healthy.
            List<PsFinding> findings = new List<PsFinding>(PsEpConsoleCollection._Findings);
            findings.RemoveAll(finding => !finding.Display.IsWordDocBCSPremiere());
            findings.RemoveAll(finding => finding.Status == PsFinding.StatusType.Healthy);

            // These calls must come before the inserts below, because they are what fills the
            // staging tables.
            multiReport.SubReports.Add(RunHighFindingReport(findings));
            multiReport.SubReports.Add(RunMedFindingReport(findings));
            multiReport.SubReports.Add(RunLowFindingReport(findings));

            // Rows left from an earlier run are deleted only when the table already exists; the
            // Insert calls then write this run's rows.
            if (Db.IsValidTable(_MergeableFindings.TableName))
                Sql.DeleteRows(Db, _MergeableFindings.TableName);
            if (Db.IsValidTable(_NonMergeableFindings.TableName))
                Sql.DeleteRows(Db, _NonMergeableFindings.TableName);

            _MergeableFindings.Insert(Db);
            _NonMergeableFindings.Insert(Db);

            return multiReport;
        }

        /// <summary>
        /// These column names are the ones the query in RunFindingReport selects, and their order
        /// matters because rows are filled by index.
        /// </summary>
        private static DataTable CreateTable(string name)
        {
            var table = new DataTable(name);
            table.Columns.Add(new DataColumn("Section_LT", typeof(string)));
            table.Columns.Add(new DataColumn("Finding_LTHD", typeof(string)));
            table.Columns.Add(new DataColumn("Severity_LTHD", typeof(string)));
            table.Columns.Add(new DataColumn("LevelOfEffort_LTHD", typeof(string)));
            return table;
        }

        private PsReport RunHighFindingReport(List<PsFinding> findings)
        {
            // The empty check applies to the whole filtered list, not to findings of this
            // severity. If only low-severity findings exist, this still builds a high-severity
            // table, and its query returns no rows.
            if (findings.Count == 0)
                return new PsReport_Empty { Id = "EpConsolePsHighSeverityFindings_LT" };

            // Only the high-severity table is built with isMergedTable true, which names the
            // mergeable table as its MergeTable.
            PsReport_WithTable highfindingReport = RunFindingReport(findings, "EpConsolePsHighSeverityFindings_LT", PsFinding.Rating.High, isMergedTable: true);

            highfindingReport.ParagraphsBefore.Add(new Span("EpConsolePsHighSeverityFindings_LT"));
            highfindingReport.ParagraphsAfter.Add(new Paragraph());

            return highfindingReport;
        }

        private PsReport RunMedFindingReport(List<PsFinding> findings)
        {
            if (findings.Count == 0)
                return new PsReport_Empty { Id = "EpConsolePsMedSeverityFindings_LT" };

            PsReport_WithTable Medfindingreport = RunFindingReport(findings, "EpConsolePsMedSeverityFindings_LT", PsFinding.Rating.Medium, isMergedTable: false);

            Medfindingreport.ParagraphsBefore.Add(new Span("EpConsolePsMedSeverityFindings_LT"));
            Medfindingreport.ParagraphsAfter.Add(new Paragraph());

            return Medfindingreport;
        }

        private PsReport RunLowFindingReport(List<PsFinding> findings)
        {
            if (findings.Count == 0)
                return new PsReport_Empty { Id = "EpConsolePsLowSeverityFindings_LT" };

            // Unlike the high and medium reports, no empty paragraph is appended after the
            // low-severity table.
            PsReport_WithTable Lowfindingreport = RunFindingReport(findings, "EpConsolePsLowSeverityFindings_LT", PsFinding.Rating.Low, isMergedTable: false);

            Lowfindingreport.ParagraphsBefore.Add(new Span("EpConsolePsLowSeverityFindings_LT"));

            return Lowfindingreport;
        }

        private PsReport_WithTable RunFindingReport(List<PsFinding> findings, string id, PsFinding.Rating severity, bool isMergedTable)
        {
            PsReport_WithTable textReport = new PsReport_WithTable { Id = id };

            foreach (PsFinding psFinding in findings)
            {
                // Each finding of the requested severity becomes one row. Severity and effort are
                // stored as their Append() text, which is the value the query's WHERE clause
                // compares against.
                if (psFinding.Severity == severity)
                {
                    // add table
                    var table = psFinding.CanMerge ? _MergeableFindings : _NonMergeableFindings;
                    var row = table.NewRow();
                    row[0] = psFinding.SectionTitle;
                    row[1] = psFinding.SectionTitle;
                    row[2] = psFinding.Severity.Append();
                    row[3] = psFinding.Effort.Append();
                    table.Rows.Add(row);
                }
            }

            // The query combines both staged tables filtered on the same severity text. UNION ALL
            // keeps duplicate rows and lists non-mergeable rows first. Column 0 supplies the
            // section id used to build section links.
            textReport.Table = new PsDoc.Table
            {
                AlternateStyle = true,
                DataSource = new PsDoc.SqlDataSourceWithSectionLinks
                {
                    Sql = "select Section_LT, Finding_LTHD, Severity_LTHD, LevelOfEffort_LTHD from SEPM_NonMergeableFindings where Severity_LTHD='" + severity.Append() + "' union all select Section_LT, Finding_LTHD, Severity_LTHD, LevelOfEffort_LTHD from SEPM_MergeableFindings where Severity_LTHD='" + severity.Append() + "'",
                    SectionIdColumn = 0,
                    MergeTable = isMergedTable ? "SEPM_MergeableFindings" : null
                }
            };
            textReport.CanMerge = isMergedTable;

            return textReport;
        }
    }
}
