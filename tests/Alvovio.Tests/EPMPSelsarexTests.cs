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

        /// <summary>
        /// The pre-installation system requirements of NIS and N360 judge the memory by the limits of the stored OS, on
        /// a fresh report: 768 MB on 32-bit Windows 7 is below NIS's 1024 MB and above N360's 512 MB.
        /// </summary>
        [Fact]
        public void PreInstallationRequirementsJudgeTheMemoryByTheStoredOsLimits()
        {
            SdFactory.ClearInstance<IUiProperties>(null); // not an earlier test's
            SdFactory.Register<IUiProperties>(UiProperties.Current); // the run's progress
            new MinimalApp(); // the products read the stored system from beside the program
            typeof(UiProperties).GetProperty(nameof(UiProperties.ExecutionDir)).SetValue(UiProperties.Current, AppDomain.CurrentDomain.BaseDirectory);
            var cachedOs = new[] { typeof(NIS), typeof(N360) }.Select(t => t.GetField("_InstalledOS", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)).ToArray();
            using (var db = _Sdb.OpenDb())
            {
                new Alvovio.Diag.Os.SdSystem { OsType = SdOs.OsType.Windows7, Architecture = SdOs.OsArchitecture.x86, Name = "Windows 7", ServicePack = "Service Pack 1" }.Write(db);
                new Alvovio.Diag.Os.Memory { TotalPhys = 768UL << 20 }.Write(db);
            }
            Func<Reporter, SdRptTbl.StatusType> memory = check =>
            {
                check.DirectCmd(new ObjectName());
                var tests = (System.Collections.Generic.List<RptTest>)typeof(Reporter).GetField("RptTestList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(check);
                return Assert.Single(tests, t => t.Id == "Mem").Status;
            };
            try
            {
                foreach (var field in cachedOs)
                    field.SetValue(null, null); // the system of this session, not an earlier one's
                Assert.Equal(SdRptTbl.StatusType.Error, memory(new RPI_NISInstallReq()));
                Assert.Equal(SdRptTbl.StatusType.Good, memory(new RPI_N360InstallReq()));
            }
            finally
            {
                foreach (var field in cachedOs)
                    field.SetValue(null, null);
                typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
                SdFactory.ClearInstance<IUiProperties>(null);
            }
        }
    }
}
