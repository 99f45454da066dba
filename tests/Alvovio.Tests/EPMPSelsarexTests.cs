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
        public void NISsHealthChecksRunInCommonIssuesAndTheToolbarCheckIsOk()
        {
            var report = ScanBothModes(new NIS()).Single(r => r.Title.StartsWith("RHC_NISToolBar"));
            Assert.Equal(SdRptTbl.StatusType.Ok, report.Status);
        }
    }
}
