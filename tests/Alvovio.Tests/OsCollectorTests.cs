using System;
using System.Data;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The Windows OS collectors' logic that runs anywhere: the environment collector feeding the
    /// %name% expansion, the CPU counts the products read, and the rule that names the OS.
    /// </summary>
    public class OsCollectorTests
    {
        /// <summary>
        /// A session database as the console makes it (language database, template, session copy),
        /// the current user session while body runs.
        /// </summary>
        static void InSession(System.Action body)
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-os-" + Guid.NewGuid().ToString("N"));
            var file = TestSession.Start(dir);
            try
            {
                body();
            }
            finally
            {
                TestSession.End(file, dir);
            }
        }

        /// <summary>
        /// OsDosEnvironment run as BeforeProductPlugins runs it (PreCollect, then Collect) keeps
        /// the process environment, which Expand reads back for %name%; the CPU models stored
        /// give CpuInfo's thread count.
        /// </summary>
        [Fact]
        public void EnvironmentCollectorFeedsExpandAndCpuModelsGiveTheThreadCount()
        {
            Environment.SetEnvironmentVariable("ALVOVIO_OS_TEST", @"C:\Data");
            try
            {
                InSession(() =>
                {
                    var collector = new OsDosEnvironment();
                    collector.PreCollect();
                    collector.Collect(new ObjectName());

                    using (var db = UserSdb.Current.OpenDb())
                    {
                        Assert.Equal(@"C:\Data\Logs", Expand.Value(db, ExpandBy.DosProcessVar, @"%ALVOVIO_OS_TEST%\Logs"));
                        // WinFolder reads the process environment by the collectors' ENV name
                        Assert.Equal(@"C:\Data", OsVarTbl.Get<string>(db, OsVarTbl.VarType.ENV, "ALVOVIO_OS_TEST", string.Empty));

                        new CpuModelInfo(4, 2400, "Model A").Store(db);
                        new CpuModelInfo(2, 3000, "Model B").Store(db);
                        Assert.Equal(6, CpuInfo.CountThreads(db));
                        Assert.Equal(0, CpuInfo.CountCores(db));
                    }
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("ALVOVIO_OS_TEST", null);
            }
        }

        /// <summary>
        /// RptServices' verdict on one service from the service table: a stopped service its
        /// item needs running is an error and shows; a missing optional one shows as optional.
        /// </summary>
        [Fact]
        public void ServiceReportJudgesTheCollectedService()
        {
            InSession(() =>
            {
                using (var db = UserSdb.Current.OpenDb())
                {
                    new Service { ServiceName = "Spooler", DisplayName = "Print Spooler", ServiceStatus = ServiceTbl.ServiceStatus.Stopped,
                                  ServiceStartMode = ServiceTbl.ServiceStartMode.AutoStart }.Write(db);

                    var needed = RptService.Create(db, new ScService("Spooler", ScService.StartMode.AutoStart, ScService.ExitCodes.Ok, errorIfNotRunning: true), false);
                    Assert.True(needed.IsDisplayed);
                    TestResult result = needed.Create("RptServices");
                    Assert.Equal(SdRptTbl.StatusType.Error, result.Status);
                    Assert.Equal(LtString.Format("RptServices_StatusBad_LT", "Print Spooler"), result.Result);

                    var running = RptService.Create(db, new ScService("Spooler", ScService.StartMode.AutoStart, ScService.ExitCodes.Ok), false);
                    Assert.False(running.IsDisplayed);

                    var optional = RptService.Create(db, new ScService("Missing", ScService.StartMode.Any, ScService.ExitCodes.Ok, errorIfNotInstalled: false), false);
                    Assert.True(optional.IsDisplayed);
                    Assert.Equal(LtString.Format("RptServices_StatusOptional_LT", "Missing"), optional.Create("RptServices").Result);
                }
            });
        }

        /// <summary>
        /// An exit code is good only when the service's item lists it: 1077 (never started) only
        /// with OkOrNeverRun.
        /// </summary>
        [Fact]
        public void ExitCodeIsJudgedByTheItemsCodes()
        {
            Assert.Equal(SdRptTbl.StatusType.Fatal, new ScService("W3SVC", ScService.StartMode.DemandStart, ScService.ExitCodes.Ok).InterpretExitCode(1077));
            Assert.Equal(SdRptTbl.StatusType.Info, new ScService("HTTP", ScService.StartMode.ManualStart, ScService.ExitCodes.OkOrNeverRun).InterpretExitCode(1077));
        }

        /// <summary>
        /// ScSdSystem names Windows 6.0 and later by major and minor version joined and by
        /// platform.
        /// </summary>
        [Fact]
        public void VersionAndPlatformPickTheOsType()
        {
            var server = SdSystemIdentify.Find("61", SdOs.OsPlatformType.Server);
            Assert.Equal(SdOs.OsType.Win2008R2, server.OsType);
            Assert.Equal("2008 R2", server.Name);
            Assert.Equal(SdOs.OsType.Win7, SdSystemIdentify.Find("61", SdOs.OsPlatformType.Client).OsType);
            Assert.Equal(SdOs.OsType.Win10, SdSystemIdentify.Find("100", SdOs.OsPlatformType.Workstation).OsType);
            Assert.Null(SdSystemIdentify.Find("52", SdOs.OsPlatformType.Server));
        }

        /// <summary>
        /// The network collector (Os.Collectors WriteUdpRow) stores a UDP row's port from its first two bytes;
        /// the row's upper two port bytes are unused and may hold anything.
        /// </summary>
        [Fact]
        public void UdpRowsGiveTheirTwoBytePort()
        {
            var row = new Alvovio.Diag.Framework.WinApi.Network.MIB_UDPROW_OWNER_PID { localAddr = 0x0100007F, localPort1 = 0x01, localPort2 = 0xBB, localPort3 = 0x12, localPort4 = 0x34 };
            Assert.Equal(443, Alvovio.Diag.Framework.WinApi.Network.GetUdp4EndPoint(row).Port);
        }

        /// <summary>
        /// MsftOs, loaded as the program loads a product (its XML read by ProductFromXml), has a scan per
        /// category, each with its script; a data collection of logs only (the wizard's BasicLogs) runs
        /// the OS's basic-logs scan alone, whose event log collectors run and write the event viewer's
        /// views, and no other scan.
        /// </summary>
        [Fact]
        public void LogsOnlyRunsTheOsProductsBasicLogsScanAlone()
        {
            using (new ProductBaseTests.Started())
            {
                var os = new MsftOs();
                os.Init(new ObjectName());
                os.Load(new ObjectName());
                Assert.Equal(new[] { "BasicLogs", "ForSupport", "ExtendedForSupport", "HealthCheck", "BestPractice", "PreInstallation" },
                    os.ScanList.Select(s => s.Category.ToString()));
                // each scan's script loads as the script loader loads it from MsftOs.dll
                foreach (var file in os.ScanList.SelectMany(s => s.ScriptFileList))
                    Assert.NotEmpty(((Script)System.Xaml.XamlServices.Load(os.Assembly.GetManifestResourceStream(file.ResourceName))).Collectors);
                using (var db = UserSdb.Current.OpenDb())
                    SdProdScan.EnableProductScans(db, ProdScan.CategoryType.BasicLogs, new[] { os.ShortName });
                ScriptEngine.Current.Start(false);

                using (var db = UserSdb.Current.OpenDb())
                {
                    var scans = new Sql<SdProdScanTbl>(db);
                    scans.AddFields(SdProdScanTbl.CategoryI, SdProdScanTbl.StatusI);
                    scans.Where.And(SdProdScanTbl.ProdRowIdFK, SqlWhere.Operator.Equal, os.RowId);
                    var status = scans.ExecuteRows().Rows.Cast<DataRow>().ToDictionary(r => (ProdScan.CategoryType)Convert.ToInt32(r[0]), r => (SdProdScanTbl.StatusType)Convert.ToInt32(r[1]));
                    Assert.Equal(SdProdScanTbl.StatusType.HasRun, status[ProdScan.CategoryType.BasicLogs]);
                    Assert.All(status.Where(s => s.Key != ProdScan.CategoryType.BasicLogs), s => Assert.NotEqual(SdProdScanTbl.StatusType.HasRun, s.Value));
                    // the System and Application logs' collectors ran
                    var ran = Sql.ExecuteRows(db, "select Source_LTH from SdCmdTbl where RunStatusI = " + (int)SdCmdTbl.Status.RanOk).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
                    Assert.Contains("Alvovio.Diag.Os.ScEventLog.System", ran);
                    Assert.Contains("Alvovio.Diag.Os.ScEventLog.Application", ran);
                    Assert.DoesNotContain(ran, r => r.Contains("SystemForSupport"));
                    var views = new Sql<SdViewPathTbl>(db);
                    views.AddFields(SdViewPathTbl.Path);
                    Assert.Contains(@"Os_LT\EventViewer_LT\Reports_LT\Errors_LT", views.ExecuteRows().Rows.Cast<DataRow>().Select(r => r[0].ToString()));
                }
            }
        }

        /// <summary>
        /// Each file the user picks (the wizard's additional-files page, in custom-files-only mode or a data
        /// collection's, applies the pending list, then CustomFileItem.EnableCollector) is collected by the run
        /// that follows: the OS product's CustomFile scan, made for it, runs ScCustomFiles, which files it in the
        /// CustomFiles group; a second pick in the same session runs the scan, which has run, again.
        /// </summary>
        [Fact]
        public void EachPickedFileIsCollectedInTheCustomFileScan()
        {
            using (new ProductBaseTests.Started())
            {
                var os = new MsftOs();
                os.Init(new ObjectName());
                os.Load(new ObjectName());
                string dir = Path.GetDirectoryName(UserSdb.Current.Sdb.FileNameInTemp);
                var picked = new[] { "first", "second" }.Select(n => Path.Combine(dir, n + "-" + Guid.NewGuid().ToString("N") + ".log")).ToArray();
                try
                {
                    foreach (string file in picked)
                    {
                        File.WriteAllText(file, "picked");
                        using (var db = UserSdb.Current.OpenDb())
                            DbVar.Set(db, "CustomFiles.Pending", file);
                        CustomFileItem.EnableCollector();
                        ScriptEngine.Current.Start(false);
                    }

                    using (var db = UserSdb.Current.OpenDb())
                    {
                        var grouped = new Sql<SdGroupsTbl>(db);
                        grouped.AddFields(SdGroupsTbl.ItemUID_LTH);
                        grouped.Where.And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.Equal, "CustomFiles");
                        var uids = grouped.ExecuteRows().Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0]));
                        var paths = uids.Select(uid => Alvovio.Diag.Os.FileInfo.Lookup(db, uid).NativePath).ToList();
                        Assert.All(picked, file => Assert.Contains(file, paths));
                    }
                }
                finally
                {
                    foreach (string file in picked)
                        File.Delete(file);
                }
            }
        }

        /// <summary>
        /// RHC_SystemDateTime's time zone line names the zone the system collector stored at the start
        /// (Sd.TimeZone), not Unknown.
        /// </summary>
        [Fact]
        public void SystemDateTimeCheckShowsTheTimeZoneTheSystemCollectorStored()
        {
            using (new ProductBaseTests.Started())
            {
                string zone;
                using (var db = UserSdb.Current.OpenDb())
                {
                    zone = DbVar.Get(db, "Sd.TimeZone", string.Empty);
                    // the clock's offset, as ScDateTimeAccuracy stores it
                    DbVar.Set(db, "TimeOffBySeconds", 30d, new ObjectName());
                }
                Assert.Equal(TimeZone.CurrentTimeZone.StandardName, zone);

                var check = new RHC_SystemDateTime { Name = "Os", ErrorThreshold = 8, WarningThreshold = 2 };
                check.DirectCmd(new ObjectName());
                var tests = (System.Collections.Generic.List<RptTest>)typeof(Reporter).GetField("RptTestList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(check);
                string line = ((RptTestSingleCol)tests.Single(t => t.Id == "TimeZone")).Col1.ToString();
                Assert.Contains(zone, line);
                Assert.DoesNotContain("Unknown_LT", line);
            }
        }

        /// <summary>
        /// Deleting a definition type the session holds none of ends the transaction it began: what the same
        /// database writes next is kept.
        /// </summary>
        [Fact]
        public void DeletingAnAbsentDefinitionTypeEndsItsTransaction()
        {
            InSession(() =>
            {
                using (var db = UserSdb.Current.OpenDb())
                {
                    Assert.Equal(SdCmdTbl.Status.SUCCESS, new SyvenorDefDelete(db).Delete(SyvenorDefTbl.Type.EPClientVirusDefs32));
                    DbVar.Set(db, "AfterDefDelete", 1, new ObjectName());
                }
                using (var db = UserSdb.Current.OpenDb())
                    Assert.Equal(1, DbVar.Get(db, "AfterDefDelete", 0));
            });
        }

        /// <summary>
        /// A binary file item that allows executables, with a size limit and no day or count limit, leaves out
        /// a file larger than its limit.
        /// </summary>
        [Fact]
        public void ABinaryFileOverItsSizeLimitIsLeftOut()
        {
            using (new ProductBaseTests.Started())
            {
                string file = Path.Combine(Path.GetDirectoryName(UserSdb.Current.Sdb.FileNameInTemp), "large.bin");
                File.WriteAllText(file, "more than eight bytes");
                var item = new ScBinaryFile { Path = file, ExpandBy = ExpandBy.None, AllowExecutables = true, SizeLimit = 8 };
                new ScBinaryFiles { Items = { item } }.DirectCmd(new ObjectName(), "SizeLimit");
                File.Delete(file);
                Assert.Empty(item.ItemUIDs);
            }
        }

        /// <summary>
        /// A hosts file line that separates the address from the host name with a tab, or that is indented (the
        /// sample entries uncommented), gives both columns.
        /// </summary>
        [Fact]
        public void AHostsLineSplitByATabOrIndentedGivesTheHostName()
        {
            InSession(() =>
            {
                string hosts = Path.Combine(Path.GetDirectoryName(UserSdb.Current.Sdb.FileNameInTemp), "hosts");
                File.WriteAllLines(hosts, new[] { "10.0.0.1\tserver1", "      10.0.0.2     server2" });
                using (var db = UserSdb.Current.OpenDb())
                {
                    new HostFileParser(db, hosts).Execute();
                    Assert.Equal(new[] { "10.0.0.1 server1", "10.0.0.2 server2" }, Sql.ExecuteRows(db, "select IPAddress_LTH, HostName_LTH from HostFileTbl")
                        .Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
                }
            });
        }
    }
}
