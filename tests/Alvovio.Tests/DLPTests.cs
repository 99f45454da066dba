using System;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The DLP plug-in (DLP.dll): its product XML, scans and scripts, and on Linux the Detection server
    /// found by its install folders and scanned into the session database.
    /// </summary>
    public class DLPTests
    {
        [Fact]
        public void FindsTheLinuxDetectionServerByItsFoldersAndRunsItsScansIntoTheSession()
        {
            const string root = "/opt/AlvovioDLP";
            const string logs = "/var/log/AlvovioDLP";
            bool made = !Directory.Exists(root), madeLogs = !Directory.Exists(logs);
            Directory.CreateDirectory(logs);
            string update = Path.Combine(root, "Protect/updates/update-id-7");
            Directory.CreateDirectory(update);
            File.WriteAllText(Path.Combine(root, "Protect/monitor.ver"), "14.5.0.24034\n");
            File.WriteAllText(Path.Combine(update, "Monitor.ver"), "14.5.0.24034\n");
            // a start-up registers the proxy settings once per process: drop an earlier start-up's
            SdFactory.ClearInstance<ProxyProperties>(null);
            try
            {
                // the tool started as the diagnostic UI starts it: plugins.config's Unix plug-ins detect and write their products
                using (new ProductBaseTests.Started())
                {
                    IProductPlugin detection = PelnoFenucts.Current.Plugins["Detection"];
                    Assert.True(detection.IsInstalled);
                    Assert.Equal("14.5.0.24034", detection.InstalledVersion.ToString());

                    // a standard data collection, then common issues, as the scan wizard enables their categories
                    foreach (var mode in new[] { new[] { ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport }, new[] { ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice } })
                    {
                        using (var db = UserSdb.Current.OpenDb())
                            foreach (var category in mode)
                                SdProdScan.EnableProductScans(db, category, new[] { "Detection" });
                        ScriptEngine.Current.Start(false);
                    }

                    using (var db = UserSdb.Current.OpenDb())
                    {
                        // ScUpgradeId found the newest update folder under the install folder detection mapped
                        Assert.Equal(update, SdProdVar.Get<string>(db, "Detection.UpdatePath", "Detection"));
                        var scan = new Sql<SdProdScanTbl>(db);
                        scan.AddField(SdProdScanTbl.StatusI);
                        scan.Where.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equal, (int)((ProductWrite)detection).FindScan("ForSupport_LT").Category);
                        Assert.Equal((int)SdProdScanTbl.StatusType.HasRun, scan.ExecuteScalar<int>());
                        // the report of its services ran (none of them is on this machine), the clock's wrote its result
                        Assert.Equal((long)SdCmdTbl.Status.RanOk, Convert.ToInt64(Sql.ExecuteRows(db,
                            "select RunStatusI from SdCmdTbl where Source_LTH like '%.RptDetectionServices.RptDetectionServices'").Rows[0][0]));
                        var reports = new Sql<SdRptTbl>(db);
                        reports.AddField(SdRptTbl.Source);
                        Assert.Contains(reports.ExecuteRows().Rows.Cast<System.Data.DataRow>(), r => r[0].ToString().Contains("RptDetectionSystemDateTime"));
                    }
                }
            }
            finally
            {
                SdFactory.ClearInstance<ProxyProperties>(null);
                if (made)
                    Directory.Delete(root, true);
                if (madeLogs)
                    Directory.Delete(logs, true);
            }
        }

        /// <summary>
        /// The endpoint agent: a standard data collection runs its log and support data and no check; common issues
        /// runs its health checks, whose clock report offers the fix that the agent's plug-in gives for its id.
        /// </summary>
        [Fact]
        public void EdpasScansRunInTheirModesAndItsClockReportsFixIsTheAgentsOwn()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-edpa-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            string cwd = Directory.GetCurrentDirectory(); // ScDecryptEDPALog leaves the agent's folder current when its native call fails
            try
            {
                var product = new EDPA();
                new RegisterLinuxTypes().BackgroundRegister(); // as StartupBrileRo registers this OS's collectors
                using (var db = sdb.OpenDb()) // the agent's folder with its status log, as ProductWrite.MapDir maps it
                {
                    Directory.CreateDirectory(Path.Combine(dir, "agent"));
                    File.WriteAllText(Path.Combine(dir, "agent", "edpa0.log"), "12/14/2026 10:00:00|1000|INFO|SystemEventLogger|Category:a.Policy,Subcategory:b.Update,Value:c.Applied\n");
                    new FsRegMap("EDPA.InstallPath", SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Database, db).CollectDirectoryInfo(Path.Combine(dir, "agent"), SystemView.WOW), FsRegMapTbl.LinkType.FileInfo, SystemView.WOW, "EDPA").Write(db);
                }
                Assert.Equal(new[] { ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport }, TestSession.Scan(sdb, product, ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport));
                using (var db = sdb.OpenDb()) // the status log's record, parsed into the agent status table
                    Assert.Equal("SystemEventLogger", Sql.ExecuteScalar<string>(db, "select Module_LTH from DLPAgentStatusTbl"));
                Assert.Equal(new[] { ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport, ProdScan.CategoryType.HealthCheck }, TestSession.Scan(sdb, product, ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice));
                using (var db = sdb.OpenDb())
                    Assert.Equal(SdRptTbl.StatusType.Ok, TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.ShortName == "EDPA").Status);
                // as the report page finds a fix: "EDPA|RHC_SystemDateTime" asks the EDPA plug-in for it
                Assert.IsType<RHC_SystemDateTime.Autofix>(Assert.IsAssignableFrom<IAutofixProductPlugin>(product).LookupFix("RHC_SystemDateTime"));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
                TestSession.End(sdb, dir);
                SdFactory.ClearTypes(TranslationContext.Sdb);
            }
        }

        [Fact]
        public void TheProactiveServiceScanOfAnEnforceServerRunsPsEnforceWhichEndsWithoutItsDatabaseCredential()
        {
            const string root = "/opt/AlvovioDLP";
            bool made = !Directory.Exists(root);
            Directory.CreateDirectory(Path.Combine(root, "Protect"));
            File.WriteAllText(Path.Combine(root, "Protect/manager.ver"), "14.5.0.24034\n");
            SdFactory.ClearInstance<ProxyProperties>(null);
            try
            {
                using (new ProductBaseTests.Started())
                {
                    IProductPlugin enforce = PelnoFenucts.Current.Plugins["Enforce"];
                    Assert.True(enforce.IsInstalled);
                    // as the proactive-service wizard enables its categories (ScanOverlayVM.GetScanCategories)
                    using (var db = UserSdb.Current.OpenDb())
                    {
                        SdProdScan.EnableProductScans(db, Alvovio.Diag.Database.ProdScan.CategoryType.ProactiveServices, new[] { "Enforce" });
                        SdProdScan.EnableProductScans(db, Alvovio.Diag.Database.ProdScan.CategoryType.HealthCheck, new[] { "Enforce" });
                    }
                    ScriptEngine.Current.Start(false);

                    using (var db = UserSdb.Current.OpenDb())
                    {
                        // no Oracle credential was given: PsEnforce ends in its own failure path, and the reports it gates do not run
                        Assert.Equal((long)SdCmdTbl.Status.CredentialInvalid, Convert.ToInt64(Sql.ExecuteRows(db,
                            "select RunStatusI from SdCmdTbl where Source_LTH like '%.PsEnforce%'").Rows[0][0]));
                        Assert.Equal((long)SdCmdTbl.Status.RanOk, Convert.ToInt64(Sql.ExecuteRows(db,
                            "select RunStatusI from SdCmdTbl where Source_LTH like '%.IsPsReportRun%'").Rows[0][0]));
                        Assert.Equal(0, Sql.ExecuteRows(db, "select * from SdCmdTbl where Source_LTH like '%.RPS_%'").Rows.Count);
                    }
                }
            }
            finally
            {
                SdFactory.ClearInstance<ProxyProperties>(null);
                if (made)
                    Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// The Enforce agent's connection checks read the agent's connection events: an auth_failure after the last
        /// connection_active is the latest word, so each check fails with the failure's text.
        /// </summary>
        [Fact]
        public void AnAgentsAuthFailureAfterItsLastConnectionFailsItsConnectionChecks()
        {
            var log = new System.Data.DataTable();
            log.Columns.Add("Category"); log.Columns.Add("Subcategory"); log.Columns.Add("Value");
            log.Columns.Add("DateStamp", typeof(DateTime));
            log.Rows.Add("connection_status", "connection_active", "agent7", new DateTime(2020, 5, 1, 10, 0, 0));
            log.Rows.Add("connection_status", "auth_failure", "agent7 failed to authenticate", new DateTime(2020, 5, 1, 10, 5, 0));
            foreach (string name in new[] { "AgentAuthenticationLC", "AgentUpdateTimeoutLC", "AgentIncompatibleLC" })
            {
                var condition = (SdLogCondition)Activator.CreateInstance(typeof(Detection).Assembly.GetType("Alvovio.Diag.Products." + name), true);
                condition.Execute(log);
                Assert.Equal(SdLogCondition.Code.Red, condition.ResultCode);
                Assert.Equal("agent7 failed to authenticate", condition.ResultText);
            }
        }

        /// <summary>
        /// The agent's status log held open by its writer alone cannot be read: the status collector's run fails, and
        /// the session keeps that failure as the collector's result.
        /// </summary>
        [Fact]
        public void AnAgentStatusLogThatCannotBeReadLeavesTheCollectorsFailureInTheSession()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-edpa-" + Guid.NewGuid().ToString("N"));
            var sdb = TestSession.Start(dir);
            try
            {
                new RegisterLinuxTypes().BackgroundRegister();
                string log = Path.Combine(dir, "edpa0.log");
                File.WriteAllText(log, "12/14/2026 10:00:00|1000|INFO|SystemEventLogger|Category:a.Policy,Subcategory:b.Update,Value:c.Applied\n");
                using (var db = sdb.OpenDb())
                    new FsRegMap("EDPA.InstallPath", SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Database, db).CollectDirectoryInfo(dir, SystemView.WOW), FsRegMapTbl.LinkType.FileInfo, SystemView.WOW, "EDPA").Write(db);
                using (File.Open(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    new ScAgentStatusLogParser().DirectCmd(new ObjectName("DLPTests"));
                using (var db = sdb.OpenDb())
                    Assert.Equal((long)SdCmdTbl.Status.Exception, Convert.ToInt64(Sql.ExecuteRows(db,
                        "select RunStatusI from SdCmdTbl where Source_LTH like '%ScAgentStatusLogParser%'").Rows[0][0]));
            }
            finally
            {
                TestSession.End(sdb, dir);
                SdFactory.ClearTypes(TranslationContext.Sdb);
            }
        }

        [Fact]
        public void ADetectionServerVersionGivesTheBuildIdOfItsMajorMinor()
        {
            var detection = new Detection { Version = "12.0.1.01064" };
            detection.ReadProduct();
            Assert.Equal(56535, detection.RId);
            Assert.Equal(62532, detection.RVersion);
        }
    }
}
