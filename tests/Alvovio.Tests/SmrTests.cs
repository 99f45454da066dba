using System;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>The managed side of the threat-scan engine wrapper: engine results mapped to what the scans store and wait on.</summary>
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

        [Fact]
        public void FailedEngineCallThrowsItsCode()
        {
            // the reputation wait loop goes on waiting while the engine answers with a timeout
            const int timeout = unchecked((int)0x800705B4);
            var ex = Assert.Throws<SmrException>(() => ((SmrReturnCode)timeout).Check());
            Assert.Equal(timeout, ex.Code);
            Assert.Equal(SmrReturnCode.S_False, SmrReturnCode.S_False.Check());
        }

        [Fact]
        public void ThreatRebootsResumeAfterTheRelaunch()
        {
            // The session keeps the reboot by name (RebootTypeStr) and the relaunch reads it back: the
            // threat scan's rootkit reboot must be the one the configuration page resumes on (Scan), the
            // removal's reboot the one after which the relaunch scans again (ThreatsDetected).
            Assert.Equal(AppUi.RebootType.Scan, ReadBack(AppUi.RebootType.PublishReportOnStartup));
            Assert.Equal(AppUi.RebootType.ThreatsDetected, ReadBack(AppUi.RebootType.SmrThreatListRemoval));
        }

        private static AppUi.RebootType ReadBack(AppUi.RebootType written)
        {
            AppUi.RebootType read;
            Assert.True(Enum.TryParse(written.ToString(), out read));
            return read;
        }
    }
}
