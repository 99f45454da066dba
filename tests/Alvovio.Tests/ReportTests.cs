using System;
using System.IO;
using System.Linq;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Reporting;
using Xunit;

namespace Alvovio.Tests
{
    public class ReportTests
    {
        [Fact]
        public void PingTableGetsPingColumnsOnlyWhenAsked()
        {
            var ping = new ReportTable("psscore") { Options = ReportTable.OptionsType.PingColumns | ReportTable.OptionsType.InheritProperties };
            Assert.Contains(ReportTableOptions.GetFor(ping), c => c.Name == "session" && c.Size == 40);
            Assert.Throws<ArgumentException>(() => ReportTableOptions.GetFor(new ReportTable("x") { Options = ReportTable.OptionsType.InheritProperties }));
        }
    
        [Fact]
        public void CheckStatusRollsUpToTheWorstOfItsTests()
        {
            // a check starts with no status; its tests' statuses, by any of their names, roll up
            var status = SdRptTbl.StatusType.None;
            status = SdRptTbl.UpdateStatus(status, SdRptTbl.StatusType.Info);
            Assert.Equal(SdRptTbl.StatusType.Information, status);
            foreach (var test in new[] { SdRptTbl.StatusType.Pass, SdRptTbl.StatusType.Warn, SdRptTbl.StatusType.OK })
                status = SdRptTbl.UpdateStatus(status, test);
            Assert.Equal(SdRptTbl.StatusType.Warning, status);
            Assert.Equal(SdRptTbl.StatusType.Error, SdRptTbl.UpdateStatus(status, SdRptTbl.StatusType.Failed));
        }

        [Fact]
        public void ResultsWithoutKbsAndATableWithoutTitleStillShow()
        {
            var results = new TestResults();
            results.Add(new TestResultEx("Defs", "EPClient") { Status = SdRptTbl.StatusType.Warning, Result = "Old definitions" });
            results.FillGridWithResults();
            Assert.Equal(1, results.Grid.Rows.Count);

            var table = new RptTestMultipleCol("Components");
            table.Translate(null, "en");
            Assert.Null(table.Title);
        }

        [Fact]
        public void ReportedExceptionIsReadBackFromTheSessionLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-rpt-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            using (var db = sdb.OpenDb())
            {
                new InvalidOperationException("drive gone").ReportTo(ReportException.To.Nowhere, db);
                new InvalidOperationException("drive gone").ReportToDb(db, "Collecting drives");
                var dt = Sql.ExecuteRows(db, "select EntryTypeI, Entry_LTH from SdCmdLogTbl");
                Assert.Equal(1, dt.Rows.Count);
                Assert.Equal((long)DbLog.EntryType.Exception, Convert.ToInt64(dt.Rows[0][0]));
                Assert.StartsWith("Collecting drives\nSystem.InvalidOperationException: drive gone", (string)dt.Rows[0][1]);
            }
            TestSession.End(sdb, dir);
        }

        [Fact]
        public void FindingsWrapperIsLeftOutUntilAFindingShows()
        {
            var category = new PsReport_TextOnly { Title = "General_LT", OmitIfNoSubReports = true };
            var wrapper = new PsReport_TextOnly { Title = "Infrastructure_LT", OmitIfNoSubReports = true };
            wrapper.AddParagraph("intro");
            wrapper.SubReports.Add(category);
            Assert.Empty(wrapper.Sections);

            var finding = new PsReport_TextOnly { Title = "Finding" };
            finding.AddParagraph("text");
            category.SubReports.Add(finding);
            var section = wrapper.Sections.Single();
            Assert.Equal("General_LT", section.Subsections.Single().Title.Text);
        }

        [Fact]
        public void ProactiveServiceReportFillsItsDocumentFromRows()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-rpt-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            try
            {
                using (var db = sdb.OpenDb())
                {
                    new SdVar { Name = "Beta", Value = "2", VarType = SdVarTbl.VarType.DbVar }.Write(db);
                    new SdVar { Name = "Alpha", Value = "1", VarType = SdVarTbl.VarType.DbVar }.Write(db);
                }
                var report = new PsReport_WithTable { Title = "Variables", Table = new Diag.Framework.PsDoc.Table { DataSource = new SqlDataSource { Sql = "select Name, Value from SdVarTbl order by Name" } } };
                var preface = new PsReport_WithTable { Title = "About", IsPreface = true };
                var doc = new Document();
                Assert.True(doc.CreateFrom(new PsReport[] { report, preface }, Display.DEFAULT));

                Assert.Equal("About", doc.Preface.Single().Title.Text);
                var section = doc.Sections.Single();
                Assert.Equal("Variables", section.Title.Text);
                var table = (Diag.Framework.PsDoc.Table)section.Elements.Single();
                Assert.Equal(new[] { "Name", "Value" }, table.DataSource.Columns.Select(c => c.Text));
                Assert.Equal(new[] { "Alpha=1", "Beta=2" }, table.DataSource.Rows.Select(r => string.Join("=", r.Select(Convert.ToString))));
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// A product scan report that can be updated is written like any other: run twice, it leaves
        /// the second run's row.
        /// </summary>
        [Fact]
        public void UpdatableProductScanReportIsWritten()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-rpt-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            try
            {
                for (int run = 0; run < 2; run++)
                    new UpdatablePsReport { Name = "Updatable", RunTitle = "Run " + run }.DirectCmd(new ObjectName("ReportTests"));
                using (var db = sdb.OpenDb())
                    Assert.Equal("Run 1", Assert.Single(Sql.ExecuteRows(db, "select Title_LTHD from SdPsRptTbl where ShortNameFK = 'Updatable'").Rows.Cast<System.Data.DataRow>())[0]);
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        private class UpdatablePsReport : PsReporter
        {
            public UpdatablePsReport() { CheckForDuplicateCmd = false; }
            public override string ShortName { get { return "Updatable"; } }
            public string RunTitle { get; set; }
            public override string Title { get { return RunTitle; } }
            protected override bool CanBeUpdated { get { return true; } }
            protected override PsReport RunReport() { return new PsReport_TextOnly { Title = Title }; }
        }
    }
}
