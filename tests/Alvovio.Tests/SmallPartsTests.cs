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

namespace Alvovio.Tests
{
    /// <summary>
    /// The small plug-ins (DCSServer.dll, MsftSQLNC.dll): the DCS server's scans in their modes, and the
    /// SQL Server versions its SQL report reads.
    /// </summary>
    public class SmallPartsTests
    {
        /// <summary>
        /// A standard data collection runs the DCS server's support data and no check; common issues runs its
        /// health check, whose services report is critical on a machine without the server's services.
        /// </summary>
        [Fact]
        public void DcsServersScansRunInTheirModesAndItsServicesCheckReadsTheCollectedServices()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-dcs-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            try
            {
                var product = new DCSServer();
                Assert.Equal(new[] { ProdScan.CategoryType.ForSupport }, TestSession.Scan(sdb, product, ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport));
                Assert.Equal(new[] { ProdScan.CategoryType.ForSupport, ProdScan.CategoryType.HealthCheck }, TestSession.Scan(sdb, product, ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice));
                using (var db = sdb.OpenDb())
                    Assert.Equal(SdRptTbl.StatusType.Critical, TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.Title == "RHC_DCSServerServices_Title_LT").Status);
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// A server's registry version gives its release and service pack.
        /// </summary>
        [Fact]
        public void SqlServerVersionsGiveTheReleaseAndServicePack()
        {
            string name;
            Assert.Equal(MsftSQL.Versions.SQL_2012_SP2, SqlServerVersion.Find("11.0.5100.0", out name));
            Assert.Equal("Microsoft SQL Server 2012 SP2", name);
            Assert.Equal(MsftSQL.Versions.SQL_2008_R2_SP3, SqlServerVersion.Find("10.50.6000.34", out name));
            Assert.Equal(MsftSQL.Versions.SQL_2016, SqlServerVersion.Find("13.0.1601.5", out name));
            Assert.Equal(MsftSQL.Versions.SQL_Unknown, SqlServerVersion.Find("15.0.2000.5", out name));
        }
    }
}
