using System;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;
using Category = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Tests
{
    /// <summary>
    /// The EPMP (EPMP.dll) and Selsarex (Selsarex.dll: NIS, N360) plug-ins: each product's scans run in the mode of
    /// their kind, and a check reads what its scan collected.
    /// </summary>
    public class EPMPSelsarexTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-epmp-" + Guid.NewGuid().ToString("N"));
        private readonly DbFile _Sdb;

        public EPMPSelsarexTests()
        {
            _Sdb = TestSession.Start(_Dir);
        }

        public void Dispose()
        {
            TestSession.End(_Sdb, _Dir);
        }

        /// <summary>Scans in standard data collection, then in common issues, and gives the reports written.</summary>
        private SdRpt[] ScanBothModes(ProductWrite product)
        {
            Assert.Equal(new[] { Category.ForSupport }, TestSession.Scan(_Sdb, product, Category.BasicLogs, Category.ForSupport));
            Assert.Equal(new[] { Category.ForSupport, Category.HealthCheck }, TestSession.Scan(_Sdb, product, Category.HealthCheck, Category.BestPractice));
            using (var db = _Sdb.OpenDb())
                return TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).ToArray();
        }

        [Fact]
        public void EPMPsHealthChecksRunInCommonIssuesAndTheBfeCheckReadsItsCollectedService()
        {
            var report = ScanBothModes(new EPMP()).Single(r => r.Title.StartsWith("BFE_"));
            Assert.Equal("SCS", report.ShortName);
        }

        [Fact]
        public void NISsHealthChecksRunInCommonIssuesAndTheToolbarCheckReadsTheCollectedToolbarEntries()
        {
            // the toolbar's entry and the browser's version, as a machine with the toolbar holds them (this one has no registry)
            using (var db = _Sdb.OpenDb())
            {
                TestSession.CollectedRegValue(db, @"HKEY_LOCAL_MACHINE\Software\Microsoft\Internet Explorer\Toolbar", "{7FEBEFE3-6B19-4349-98D2-FFB09D4B49CA}", "Selsarex ToolBar");
                TestSession.CollectedRegValue(db, @"HKEY_LOCAL_MACHINE\Software\Microsoft\Internet Explorer", "Version", "11.0.9600.18860");
            }
            var report = ScanBothModes(new NIS()).Single(r => r.Title.StartsWith("RHC_NISToolBar"));
            using (var db = _Sdb.OpenDb())
            {
                var cmds = Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToList();
                Assert.Contains("Alvovio.Diag.Os.ScRegKeys.NIS_Tools", cmds);
                Assert.Contains("Alvovio.Diag.Os.ScRegValues.NIS_Tools", cmds);
            }
            // the check finds the toolbar in the collected entries and then reads its per-user settings from the live
            // registry, which this machine lacks: it reports that it could not collect them (Error), not the toolbar absent (Ok)
            Assert.Equal(SdRptTbl.StatusType.Error, report.Status);
        }

        [Fact]
        public void NISsToolbarCheckWithIE8FindsTheStoredUserNameProcessVariable()
        {
            // IE 8 and the toolbar's entry; the user's process variables as the environment collector stores them
            using (var db = _Sdb.OpenDb())
            {
                TestSession.CollectedRegValue(db, @"HKEY_LOCAL_MACHINE\Software\Microsoft\Internet Explorer\Toolbar", "{7FEBEFE3-6B19-4349-98D2-FFB09D4B49CA}", "Selsarex ToolBar");
                TestSession.CollectedRegValue(db, @"HKEY_LOCAL_MACHINE\Software\Microsoft\Internet Explorer", "Version", "8.0.6001.18702");
                new OsVar { VarType = OsVarTbl.VarType.Dos_Process, SystemView = SystemView.Local, Name = "USERNAME", Value = "jdoe" }.Write(db);
                new OsVar { VarType = OsVarTbl.VarType.Dos_Process, SystemView = SystemView.Local, Name = "USERDOMAIN", Value = "CORP" }.Write(db);
            }
            var report = ScanBothModes(new NIS()).Single(r => r.Title.StartsWith("RHC_NISToolBar"));
            // the user is found and has no collected SID: IE reports the toolbar's settings not present (not Error: not found)
            Assert.Equal(SdRptTbl.StatusType.Ok, report.Status);
        }
    }
}
