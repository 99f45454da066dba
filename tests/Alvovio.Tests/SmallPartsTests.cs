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
    /// The small plug-ins (DCSServer.dll, MsftSQLNC.dll, MsftExchange.dll): the DCS server's scans in their modes, the
    /// SQL Server versions its SQL report reads, and the Exchange checks over the cmdlet output stored.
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
        /// A DCS server's version gives the build id of its release: 6.5 MP1 and 6.6 have their own.
        /// </summary>
        [Fact]
        public void ADcsServerVersionGivesTheBuildIdOfItsRelease()
        {
            var server = new DCSServer { Version = "6.5.0.470", Status = ProductStatus.Installed };
            server.ReadProduct();
            Assert.Equal(64897, server.RVersion);
            server.Version = "6.6.0.605";
            server.ReadProduct();
            Assert.Equal(64679, server.RVersion);
        }

        /// <summary>
        /// Exchange's best-practice checks read every mailbox database that Get-MailboxDatabase -Status gave (one
        /// node of rows each, as ScExchangeCmd stores them): the unmounted, busy or unsaved one is the second.
        /// </summary>
        [Fact]
        public void ExchangeChecksReadEveryMailboxDatabaseTheCmdletGave()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-mse-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            try
            {
                string script = Path.Combine(dir, "MsftExchange_Reporter.xaml");
                File.WriteAllText(script, "<Script xmlns=\"clr-namespace:Alvovio.Diag.Framework;assembly=ScriptEngine\" xmlns:p=\"clr-namespace:Alvovio.Diag.Products;assembly=MsftExchange\"><Script.Reporters>"
                    + "<p:RBP_RecentBackup ScExchangeCmdName=\"MailboxDatabaseStatus\" DaysSinceLastBackup=\"3\" /><p:RBP_BackupInProgress ScExchangeCmdName=\"MailboxDatabaseStatus\" />"
                    + "<p:RBP_MountState ScExchangeCmdName=\"MailboxDatabaseStatus\" /></Script.Reporters></Script>");
                using (var db = sdb.OpenDb())
                {
                    new SdProd { ShortName = "MsftPowerShell", Name = "MsftPowerShell", Status = ProductStatus.Installed }.Write(db);
                    new SdProdVar("PowerShellPlugin", "Version", SdProdVarTbl.ValueType.String, "14.3.123.4").Write(db);
                    string now = DateTime.Now.ToString();
                    string[] keys = { "Server", "Name", "Mounted", "BackupInProgress", "LastFullBackup", "LastIncrementalBackup", "LastDifferentialBackup", "LastCopyBackup" };
                    // node 1 is read last by the mount and progress checks (nodes descending), node 2 by the backup check
                    var nodes = new[] { new[] { "EX1", "DB1", "False", "True", now, now, now, now }, new[] { "EX1", "DB2", "True", "False", "", "", "", "" } };
                    for (int n = 0; n < nodes.Length; n++)
                        for (int k = 0; k < keys.Length; k++)
                        {
                            var row = new Sql<MSExchangeTbl>(db);
                            row.AddField(MSExchangeTbl.sKey_LTH, keys[k]);
                            row.AddField(MSExchangeTbl.sValue_LTH, nodes[n][k]);
                            row.AddField(MSExchangeTbl.iNodeNumber_LTH, n + 1);
                            row.AddField(MSExchangeTbl.sCmdName_LTH, "MailboxDatabaseStatus");
                            row.Insert();
                        }
                }
                TestSession.RunScript(sdb, Path.Combine(dir, "MsftExchange.dll"), script, ProdScan.CategoryType.BestPractice);
                using (var db = sdb.OpenDb())
                {
                    var reports = TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere());
                    SdRptTbl.StatusType Status(string title) => reports.Single(r => r.Title.Contains(title)).Status;
                    Assert.Equal(SdRptTbl.StatusType.Fail, Status("RptMountStateFinal_"));
                    Assert.Equal(SdRptTbl.StatusType.WARNING, Status("RBP_BackupInProgressFinal_"));
                    Assert.Equal(SdRptTbl.StatusType.Risk, Status("RBP_RecentBackupFinal_"));
                }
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
