using System;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The managed side of the threat-scan engine wrapper: engine results mapped to what the scans store.</summary>
    public class SmrTests
    {
        [Fact]
        public void EngineReputationMapsToStoredLevels()
        {
            var seen = new DateTime(2020, 1, 1);
            Assert.Equal(SmrRepTbl.RepType.Good, SmrFileRep.Reputation(75, seen));
            Assert.Equal(SmrRepTbl.RepType.ProbablyGood, SmrFileRep.Reputation(8, seen));
            Assert.Equal(SmrRepTbl.RepType.Unkown, SmrFileRep.Reputation(-14, seen));
            Assert.Equal(SmrRepTbl.RepType.ProbablyBad, SmrFileRep.Reputation(-19, seen));
            Assert.Equal(SmrRepTbl.RepType.BadRep, SmrFileRep.Reputation(-20, seen));
            // no first-seen date from the service (FILETIME zero): the score is not trusted
            Assert.Equal(SmrRepTbl.RepType.Unkown, SmrFileRep.Reputation(100, new DateTime(1601, 1, 1)));
            Assert.Equal(SmrRepTbl.PrevalenceType.Low, SmrFileRep.Prevelance(0));
            Assert.Equal(SmrRepTbl.PrevalenceType.Unkown, SmrFileRep.Prevelance(70));
            Assert.Equal(SmrRepTbl.PrevalenceType.High, SmrFileRep.Prevelance(71));
        }

        [Fact]
        public void LoadPointJoinsWriteTheirKind()
        {
            // SmrScanLP and the load-point grids name joins LeftJoin and JOIN; the SQL must say LEFT JOIN and JOIN
            var sql = new Alvovio.Diag.Framework.Sql(null, SmrLpFileTbl.ToString());
            sql.Join(Alvovio.Diag.Framework.SqlInst.JoinType.LeftJoin, SmrRepTbl.FileIdFK, SmrLpFileTbl.FileIdFK);
            sql.Join(Alvovio.Diag.Framework.SqlInst.JoinType.JOIN, SmrLpServiceTbl.LpFileIdFK, SmrLpFileTbl.FileIdFK);
            Assert.Contains("FROM SmrLpFileTbl LEFT JOIN SmrRepTbl ON SmrRepTbl.FileIdFK = SmrLpFileTbl.FileIdFK JOIN SmrLpServiceTbl ON", sql.StatementSelect, StringComparison.OrdinalIgnoreCase);
        }

        class OtherSessionUi : ReportSaveTests.HostUi
        {
            public OtherSessionUi() { Current = this; }
            public override bool IsSameSession() { return false; }
        }

        /// <summary>The threat list's item (CombinedSmrItem) of a load point whose file row was not stored has no path or hash.</summary>
        [Fact]
        public void LoadPointWithoutItsFileRowHasNoPath()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-smr-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            try
            {
                new MinimalApp();
                new OtherSessionUi();
                using (var db = sdb.OpenDb())
                {
                    var lp = new Sql<SmrLpFileTbl>(db);
                    lp.AddField(SmrLpFileTbl.FileIdFK, 7L);
                    lp.AddField(SmrLpFileTbl.FileName_LTH, "run.exe");
                    lp.Insert();
                    var item = CombinedSmrItem.LookupList(db).Single();
                    Assert.Equal("", item.FilePath);
                    Assert.Equal("", item.SHA256);
                }
            }
            finally
            {
                typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
                typeof(AppUi).GetProperty(nameof(AppUi.Current)).SetValue(null, null);
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>SmrLpTest on the scan's items: an unsigned file without reputation whose file row is not stored cannot finish its tests, and is left untested, not scored from the rows it got.</summary>
        [Fact]
        public void LoadPointFileWhoseTestsFailIsNotScored()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-smr-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            try
            {
                SdFactory.Register<IUiProperties>(UiProperties.Current); // the progress's language
                new MinimalApp();
                typeof(UiProperties).GetProperty(nameof(UiProperties.ExecutionDir)).SetValue(UiProperties.Current, AppDomain.CurrentDomain.BaseDirectory);
                var item = new ThreatScan.Item(7L, ProgramType.File) { sigStatus = SigStatusType.NotSigned };
                var tests = new Alvovio.Diag.Smr.SmrLpTest().Test(new[] { item });
                Assert.Equal(SmrLpFileTbl.StatusType.NotTested, item.LPStatus);
                Assert.Empty(tests);
            }
            finally
            {
                typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
                SdFactory.ClearInstance<IUiProperties>(null);
                TestSession.End(sdb, dir);
            }
        }
    }
}
