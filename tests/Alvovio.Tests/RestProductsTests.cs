extern alias PELVEZO;
extern alias Syvenor;
extern alias Valmebex;
extern alias VipAccess;
using System;
using System.IO;
using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Xunit;
using Category = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Tests
{
    /// <summary>
    /// The product plug-ins PELVEZO.dll, Syvenor.dll, Valmebex.dll and VipAccess.dll:
    /// each product's XML read by ProductFromXml gives its scans, and their scripts load into the product's classes.
    /// </summary>
    public class RestProductsTests
    {
        /// <summary>
        /// Parses the product's XML as ProductWrite does, loads each scan's script from the product's assembly
        /// as the script engine's loader does, and gives per scan the names of the classes the script makes.
        /// </summary>
        static string[][] Scans(ProductWrite product, string dll, params Category[] categories)
        {
            ProductFromXml.Parse(product);
            Assert.Equal(categories, product.ScanList.Select(s => s.Category).ToArray());
            return product.ScanList.Select(scan =>
            {
                var file = Assert.Single(scan.ScriptFileList);
                Assert.Equal(dll, file.ResourceFile);
                var script = (Script)XamlServices.Load(product.Assembly.GetManifestResourceStream(file.ResourceName));
                var items = script.Collectors.Cast<object>().Concat(script.DataFormatters).Concat(script.Reporters).ToList();
                // the product's classes, or a collector of a product it references whose data its checks read
                Assert.All(items, item => Assert.Contains(item.GetType().Assembly.GetName().Name,
                    product.Assembly.GetReferencedAssemblies().Select(r => r.Name).Concat(new[] { product.Assembly.GetName().Name })));
                return items.Select(item => item.GetType().Name).ToArray();
            }).ToArray();
        }

        /// <summary>
        /// A common-issues scan of PELVEZO collects the registry values its debugging and scan-thread checks read,
        /// and the permissions of the CMAF key and folder its user-groups check reads. Its install requirements report
        /// reads the session database when it is made, as in a scan: the scripts load with a session database open.
        /// </summary>
        [Fact]
        public void PelvezosXmlGivesItsScansAndACommonIssuesScanCollectsWhatItsChecksRead()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-rest-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                TestSession.Scan(sdb, new PELVEZO::Alvovio.Diag.Products.PELVEZO(), Category.HealthCheck, Category.BestPractice);
                using (Db db = sdb.OpenDb())
                    Assert.Equal(new[] { "Alvovio.Diag.Os.ScDirsPermission.PELVEZO_HealthCheck", "Alvovio.Diag.Os.ScRegKeysPerm.PELVEZO_HealthCheck",
                        "Alvovio.Diag.Os.ScRegValues.PELVEZO_HealthCheck", "Alvovio.Diag.Os.ScRegValues.PELVEZO_Performance" },
                        Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl where Source_LTH like '%.ScRegValues.%' or Source_LTH like '%Perm%.PELVEZO_%' order by Source_LTH").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
                new MinimalApp();
                var scans = Scans(new PELVEZO::Alvovio.Diag.Products.PELVEZO { Status = ProductStatus.Installed }, "PELVEZO.dll",
                    Category.HealthCheck, Category.BestPractice, Category.PreInstallation);
                Assert.Equal(new[] { "ScRegValues", "PELVEZOSharedDir", "PELVEZOSummaryFormat", "RptInstallReq" }, scans[2]);
                Assert.Equal(new[] { "ScExchangeCmds", "ScRegValues", "ScRegKeysPerm", "ScDirsPermission", "RptLicenseState", "RptLicenseState", "ChkLic", "ChkDefDate", "ChkSep121", "ChkPremiumAntiSpam", "ChkUserGroups", "RHC_PELVEZO_DebuggingStatus", "RHC_TransportAgentPriority", "RptConsolePermissions" }, scans[0]);
            }
            finally
            {
                typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null); // the next test runs without this App
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// PELVEZO's debug settings as the debug page switches them: the defaults turn its logging on; with counter
        /// collection chosen its perfmon action runs before the debug reboot and stores its command, the debug-string
        /// monitor after it (its kernel32 events throw here: an error); turned off, it is disabled.
        /// </summary>
        [Fact]
        public void PelvezosDebugModelTurnsLoggingOnAndRunsItsActionsOnTheirSideOfTheReboot()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-rest-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            new MinimalApp();
            try
            {
                var model = new PELVEZO::Alvovio.Diag.Products.MSMSEDebugModel();
                Assert.Equal(DebugModel.DebugStatus.Disabled, model.Status);
                model.EnableDefaultDebug();
                Assert.Equal(DebugModel.DebugStatus.Default, model.Status);
                model.MSMSEPerfmonModel.CounterCollectionComboBox.SelectedIndex = 1;
                var actions = model.DebugActionsOn.Select(a => new DebugActionList.DebugActionListItem(a)).ToList();
                var perfmon = actions.Single(a => !a.NeedsRunPostReboot);
                var monitor = actions.Single(a => a.Item.RebootType == DebugActionRebootType.Either);
                perfmon.Run(null);
                monitor.Run(null);
                Assert.Equal(Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok, perfmon.Status);
                Assert.Equal(Alvovio.Diag.Tables.SdRptTbl.StatusType.Error, monitor.Status);
                using (Db db = sdb.OpenDb())
                    Assert.Equal(1L, Sql.ExecuteRows(db, "select count(*) from SdCmdTbl where Source_LTH like '%.PELVEZO_PerfMonOn.%'").Rows[0][0]);
                model.DisableDebug();
                Assert.Equal(DebugModel.DebugStatus.Disabled, model.Status);
            }
            finally
            {
                typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null); // the next test runs without this App
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// PELVEZO's key classes: a 10-day key and a trial key are evaluations, a not-for-resale key a
        /// demonstration key, neither counted as production; a plain key with a grace period is production.
        /// </summary>
        [Fact]
        public void PelvezoCountsOnlyFullKeysAsProduction()
        {
            var product = new PELVEZO::Alvovio.Diag.Products.PELVEZO();
            LicenseType Type(Alvovio.Diag.Tables.License key) => product.GetLicenseType(new[] { key });
            Assert.Equal(LicenseType.Eval, Type(new Alvovio.Diag.Tables.License { LicenseName = "Brightmail AntiSpam 10 Day License", GracePeriod = 30 }));
            Assert.Equal(LicenseType.Eval, Type(new Alvovio.Diag.Tables.License { LicenseName = "Brightmail AntiSpam", IsTrial = true, GracePeriod = 30 }));
            Assert.Equal(LicenseType.DemoProd, Type(new Alvovio.Diag.Tables.License { LicenseName = "Brightmail AntiSpam Not For Resale", GracePeriod = 30 }));
            Assert.Equal(LicenseType.Maintenance, Type(new Alvovio.Diag.Tables.License { LicenseName = "Brightmail AntiSpam", GracePeriod = 30 }));
        }

        /// <summary>
        /// Syvenor finds itself installed when the loader starts it (Init), so its XML's scans are taken.
        /// </summary>
        [Fact]
        public void SyvenorStartedGivesItsScans()
        {
            var product = new Syvenor::Alvovio.Diag.Products.Syvenor();
            product.Init(new ObjectName("RestProductsTests"));
            var scans = Scans(product, "Syvenor.dll", Category.ForSupport, Category.HealthCheck, Category.ProactiveServices);
            Assert.Equal(new[] { "ScLiveUpdateParser", "ScLatestVersion", "GetAlphaNumericVersion" }, scans[0]);
            Assert.Equal(new[] { "ScLiveUpdateParser", "ScLatestVersion", "RHC_LatestVersion", "RHC_SecurityAdvisories", "RptDefs", "RptLicenseState", "SYVENOR_DebugOn" }, scans[1]);
        }

        /// <summary>
        /// Syvenor's latest-version collector: an install older than every version listed is not Newer (no listed
        /// version matches it: Unknown); one a build past a listed version is.
        /// </summary>
        [Fact]
        public void SyvenorsLatestVersionCallsOnlyAnInstallPastTheListedVersionsNewer()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-rest-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                foreach (var (version, status) in new[] { ("12.1.6", "Unknown"), ("14.0.2", "Newer") })
                {
                    using (Db db = sdb.OpenDb())
                    {
                        Sql.ExecuteNonScalar(db, "delete from SdProdTbl");
                        new Alvovio.Diag.Tables.SdProd { ShortName = "Syvenor", Name = "Syvenor", Status = ProductStatus.Installed, Version = version }.Write(db);
                        if (version == "12.1.6")
                            new Alvovio.Diag.Tables.SdProdVersion("Syvenor", "14.0", "Syvenor 14", Alvovio.Diag.Tables.SdProdVersionTbl.VersionStatus.Current).Write(db);
                    }
                    var collector = new Syvenor::Alvovio.Diag.Products.ScLatestVersion { ShortName = "Syvenor" };
                    collector.DirectCmd(new ObjectName("RestProductsTests"), "LatestVersion" + version);
                    Assert.Equal(status, collector.ReportData.VersionStatus.ToString());
                }
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// Syvenor's debug check of an item that tests both the debug-on value and the level: with debug on and
        /// the level at its default, the item's test keeps the debug-on error and both rows.
        /// </summary>
        [Fact]
        public void SyvenorsDebugCheckKeepsTheDebugOnFindingWhenTheLevelIsDefault()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-rest-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Syvenor\Debug";
                using (Db db = sdb.OpenDb())
                    TestSession.CollectedRegValue(db, key, "Level", "on");
                var check = new Syvenor::Alvovio.Diag.Products.SYVENOR_DebugOn { Name = "SYVENOR_DebugOn" };
                check.SYVENORDebugItems.Add(new Syvenor::Alvovio.Diag.Products.SYVENORDebugItem
                {
                    RegistryKey = key, RegistryValue = "Level", RegistryView = SystemView.Native, ExpandRegKeyBy = ExpandBy.Default,
                    RegValueType = Alvovio.Diag.Framework.Win.RegValueKind.SZ, DebugOnValue = "on", TestDebugOnValue = true,
                    OnErrorStatus = Alvovio.Diag.Tables.SdRptTbl.StatusType.Error, TestDebugLevelNotDefault = true, DebugOffValue = "verbose",
                });
                check.DirectCmd(new ObjectName("RestProductsTests"));
                var results = typeof(Reporter).GetField("RptTestResults", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(check);
                var result = Assert.Single(((Alvovio.Diag.Framework.TestResults)results).TestResultList);
                Assert.Equal(Alvovio.Diag.Tables.SdRptTbl.StatusType.Error, result.Status);
                Assert.Equal(2, result.Tests.Rows.Count);
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// The VIP certificate test ends on the certificate file before any request: a missing file is
        /// reported by its text key, not by the exception's message.
        /// </summary>
        [Fact]
        public void VipCertTestOfAMissingFileReportsAnInvalidFile()
        {
            var status = new Valmebex::Alvovio.Diag.Products.VipCertStatus("localhost", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".p12"));
            new Valmebex::Alvovio.Diag.Products.TestVipCert(status, null).Test();
            Assert.Equal(Valmebex::Alvovio.Diag.Products.VipCertStatus.StatusType.Error, status.Status);
            Assert.Equal("InvalidVIPFile_LT", status.Result);
        }

        /// <summary>
        /// A common-issues scan (health checks and best practices) of VIP Access runs its health check,
        /// whose services collector stores what its report reads, and not its pre-installation scan.
        /// </summary>
        [Fact]
        public void ACommonIssuesScanOfVipAccessRunsItsServicesCheck()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-rest-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                var ran = TestSession.RunScans(sdb, new VipAccess::Alvovio.Diag.Products.VipAccess(), Category.HealthCheck, Category.BestPractice);
                Assert.Equal(new[] { false, true }, ran.Values);
                using (Db db = sdb.OpenDb())
                {
                    var cmds = Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToList();
                    Assert.Contains(cmds, c => c.Contains("GetVipServices"));
                    Assert.Contains(cmds, c => c.Contains("RptVipServices"));
                }
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }
    }
}
