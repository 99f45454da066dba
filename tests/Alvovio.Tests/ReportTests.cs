using System;
using System.Collections.Generic;
using System.ComponentModel;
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

        class StoredOption : DebugOption
        {
            readonly Dictionary<string, object> _Store;
            public StoredOption(Dictionary<string, object> store) { _Store = store; InterpretIfMissingValue = 0; InitialDisabledValue = 0; DefaultDebugEnabledValue = 1; }
            StoredOption(StoredOption that) : base(that) { _Store = that._Store; }
            public override void ReadFromSystem() { object v; Value = _Store.TryGetValue("Level", out v) ? v : null; }
            public override void Commit() { _Store["Level"] = Value; }
            public override DebugOption Clone() { return new StoredOption(this); }
        }

        class StoredSubmodel : DebugSubmodel
        {
            public StoredSubmodel(Dictionary<string, object> store) { Controls.Add(new StoredOption(store)); }
            public StoredSubmodel(StoredSubmodel that) : base(that) { }
        }

        class StoredModel : DebugModel
        {
            readonly StoredSubmodel _Sub;
            public StoredModel(Dictionary<string, object> store) { _Sub = new StoredSubmodel(store); }
            StoredModel(StoredModel that) { _Sub = new StoredSubmodel(that._Sub); }
            protected override IEnumerable<DebugSubmodel> Submodels { get { return new DebugSubmodel[] { _Sub }; } }
            public override DebugModel Clone() { return new StoredModel(this); }
        }

        [Fact]
        public void DebugModelSwitchesOnAndOffAgainstStoredValues()
        {
            var store = new Dictionary<string, object>();
            var model = new StoredModel(store);
            model.ReadFromSystem();
            Assert.Equal(DebugModel.DebugStatus.Disabled, model.Status);

            var previous = model.Clone();
            model.EnableDefaultDebug();
            model.Commit(false);
            Assert.Equal(1, store["Level"]);
            var reread = new StoredModel(store);
            reread.ReadFromSystem();
            Assert.Equal(DebugModel.DebugStatus.Default, reread.Status);
            Assert.False(reread.Equals(previous));

            reread.DisableDebug();
            reread.Commit(false);
            Assert.Equal(0, store["Level"]);
            model.ReadFromSystem();
            Assert.Equal(DebugModel.DebugStatus.Disabled, model.Status);
        }

        class GuardedOption : StoredOption
        {
            public bool Keep;
            public GuardedOption(Dictionary<string, object> store) : base(store) { }
            public override void PreCommit() { if (Keep) Value = NoChange; }
        }

        [Fact]
        public void OptionSetToNoChangeBeforeCommitKeepsTheSystemValue()
        {
            var store = new Dictionary<string, object> { { "Level", 5 } };
            var sub = new StoredSubmodel(store);
            var option = new GuardedOption(store) { Keep = true };
            sub.Controls[0] = option;
            sub.SetDefaultEnabledValue();
            sub.Commit();
            Assert.Equal(5, store["Level"]);
            option.Keep = false;
            sub.SetDefaultEnabledValue();
            sub.Commit();
            Assert.Equal(1, store["Level"]);
        }

        class FailingAction : DebugActionItem
        {
            public FailingAction() : base(DebugActionRebootType.None) { }
            public override string Name { get { return "fail"; } }
            public override string StatusText { get { return RunStatus.ToString(); } }
            protected override SdCmdTbl.Status OnTakeAction(BackgroundWorker bw) { throw new InvalidOperationException(); }
        }

        [Fact]
        public void DebugActionThatThrowsEndsAsError()
        {
            var action = new FailingAction();
            Assert.Equal(SdRptTbl.StatusType.HasNotRun, action.Status);
            int updates = 0;
            Assert.Equal(SdCmdTbl.Status.RanError, action.Run(() => updates++, null));
            Assert.Equal(SdRptTbl.StatusType.Error, action.Status);
            Assert.Equal(2, updates);
        }

        class RebootAction : FailingAction, DebugActionList.IRebootAction { }
        class WppAction : DebugActionItem
        {
            public WppAction() : base(DebugActionRebootType.Reboot) { }
            public override string Name { get { return "wpp"; } }
            public override string StatusText { get { return RunStatus.ToString(); } }
            protected override SdCmdTbl.Status OnTakeAction(BackgroundWorker bw) { return SdCmdTbl.Status.RanOk; }
        }

        [Fact]
        public void DebugRebootRunsEachActionOnceOnItsSide()
        {
            var wpp = new DebugActionList.DebugActionListItem(new WppAction());
            var service = new DebugActionList.DebugActionListItem(new FailingAction { StopOnFailure = true });
            var reboot = new DebugActionList.DebugActionListItem(new RebootAction());
            Assert.True(wpp.Item.IsPreReboot() && !wpp.NeedsRunPostReboot);
            Assert.True(!service.Item.IsPreReboot() && service.NeedsRunPostReboot);
            Assert.True(reboot.IsReboot && !reboot.NeedsRunPostReboot && !wpp.IsReboot);

            wpp.Run(null);
            service.Run(null);
            Assert.False(wpp.HasNotRun);
            Assert.Equal(SdRptTbl.StatusType.Success, wpp.Status);
            Assert.True(service.Status == SdRptTbl.StatusType.Error && service.IsStopOnFailure);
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
    }
}
