using System;
using System.IO;
using System.Linq;
using System.Xaml;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Products;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The Endpoint Protection client plug-in (EPClient.dll): its scripts run by the script engine
    /// from the assembly's resources, and the rules its reports apply to what the collectors stored.
    /// </summary>
    public class EPClientTests : IDisposable
    {
        private static readonly string _BinDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-ep-" + Guid.NewGuid().ToString("N"));
        private readonly DbFile _Sdb;

        public EPClientTests()
        {
            _Sdb = TestSession.Start(_Dir);
        }

        public void Dispose()
        {
            TestSession.End(_Sdb, _Dir);
            SdFactory.ClearTypes(TranslationContext.Sdb); // the next test starts without the collectors a test registered
        }

        /// <summary>
        /// Runs one script of EPClient.dll in a scan, as a product scan stores it.
        /// </summary>
        private void RunScript(string resourceName)
        {
            TestSession.RunScript(_Sdb, Path.Combine(_BinDir, "EPClient.dll"), resourceName, ProdScan.CategoryType.Reporter);
        }

        /// <summary>
        /// A data collection runs the client's logs and support data, no check; common issues runs its health
        /// checks and best practices, and the malware best practice finds the real-time scan settings wrong when
        /// none of them was collected.
        /// </summary>
        [Fact]
        public void EachModeRunsItsScansAndCommonIssuesFindsTheMissingRealTimeScanSettings()
        {
            var product = new EPClient();
            Assert.Equal(new[] { ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport },
                TestSession.Scan(_Sdb, product, ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport));
            using (var db = _Sdb.OpenDb())
                Assert.Empty(TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()));

            Assert.Equal(new[] { ProdScan.CategoryType.BasicLogs, ProdScan.CategoryType.ForSupport, ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice },
                TestSession.Scan(_Sdb, product, ProdScan.CategoryType.HealthCheck, ProdScan.CategoryType.BestPractice));
            using (var db = _Sdb.OpenDb())
            {
                var report = TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.Title == "EpApSettingsError_LT");
                Assert.Equal(SdRptTbl.StatusType.Critical, report.Status);
            }
        }

        /// <summary>
        /// Common issues collects the statistics of the three folders the disk-usage check sizes (the client's user and
        /// machine antivirus logs, its virus definitions), as the client maps them; here through the Linux file collector.
        /// </summary>
        [Fact]
        public void CommonIssuesCollectsTheStatisticsOfTheFoldersTheDiskUsageCheckSizes()
        {
            new RegisterLinuxTypes().BackgroundRegister(); // as StartupBrileRo registers this OS's collectors
            var folders = new[] { "AVUserLogDir", "AVLogDir", "CommonVirusDefsDir" };
            var uids = new long[folders.Length];
            using (var db = _Sdb.OpenDb())
                for (int i = 0; i < folders.Length; i++)
                {
                    string dir = Path.Combine(_Dir, folders[i]);
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(Path.Combine(dir, "a.log"), new string('x', 1000 * (i + 1)));
                    uids[i] = SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Database, db).CollectDirectoryInfo(dir, SystemView.WOW);
                    new FsRegMap("EPClient.Folder." + folders[i], uids[i], FsRegMapTbl.LinkType.FileInfo, SystemView.WOW, "EPClient").Write(db); // as ProductWrite.MapDir
                }

            TestSession.Scan(_Sdb, new EPClient(), ProdScan.CategoryType.HealthCheck);
            using (var db = _Sdb.OpenDb())
                for (int i = 0; i < folders.Length; i++)
                {
                    FsDirectoryStats stats = FsDirectoryStats.Lookup(db, uids[i], true);
                    Assert.Equal(1000 * (i + 1), stats.TotalFileSize);
                    Assert.True(stats.TotalSizeOnDisk > 0, folders[i]);
                }
        }

        /// <summary>
        /// A best-practice scan of a client without its policy files (serdef.dat, cltdef.dat, items of the script
        /// in auto-error mode) gives the script's checks their no-data result: the IPS status check is NA.
        /// </summary>
        [Fact]
        public void ABestPracticeScanWithoutThePolicyFilesReportsItsIpsCheckNotApplicable()
        {
            new RegisterLinuxTypes().BackgroundRegister(); // as StartupBrileRo registers this OS's collectors
            TestSession.Scan(_Sdb, new EPClient(), ProdScan.CategoryType.BestPractice);
            using (var db = _Sdb.OpenDb())
                Assert.Equal(SdRptTbl.StatusType.NA, TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.Title.StartsWith("EPClient_RBP_StatusIPS_")).Status);
        }

        [Fact]
        public void PtpErrorsReportIsAnErrorForAPtsErrorCodeInTheAntivirusEvents()
        {
            using (var db = _Sdb.OpenDb())
            {
                // an Application event of the antivirus as the event log collector stores it
                var row = new Sql<EventLogTbl>(db);
                row.AddField(EventLogTbl.LogName_LTH, "Application");
                row.AddField(EventLogTbl.Source_LTH, "Alvovio AntiVirus");
                row.AddField(EventLogTbl.EventID_LTH, 74L);
                row.AddField(EventLogTbl.Date_LTH, DateTime.Now);
                row.AddField(EventLogTbl.Message_LTH, "PTS failed with error code 14: access denied");
                row.Insert();
            }

            RunScript("Alvovio.Diag.Products.Scripts.EPClient_PreInstallation.xaml");

            using (var db = _Sdb.OpenDb())
            {
                var report = TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.ShortName == "EPClient" && r.Title.Contains("RPI_PTPErrors"));
                Assert.Equal("| EPClient_RPI_PTPErrors_TitleError_LT| ", report.Title);
                Assert.Equal(SdRptTbl.StatusType.Error, report.Status);
            }
        }

        /// <summary>
        /// The problem scan's network share check finds a missing administrative share: the share table holds C$ and
        /// ADMIN$ but no IPC$, so IPC$ is not present and the check warns.
        /// </summary>
        [Fact]
        public void NetworkSharesCheckWarnsOfAShareMissingFromTheShareTable()
        {
            using (var db = _Sdb.OpenDb())
                foreach (string share in new[] { "C$", "ADMIN$" })
                {
                    var row = new Sql<NetworkShareTbl>(db);
                    row.AddField(NetworkShareTbl.Name_LTH, share);
                    row.Insert();
                }

            RunScript("Alvovio.Diag.Products.Scripts.EPClient_Problem.xaml");

            using (var db = _Sdb.OpenDb())
                Assert.Equal(SdRptTbl.StatusType.Warning, TableRow<SdRpt, SdRptTbl>.LookupList(db, new SqlWhere()).Single(r => r.Title.Contains("RPI_ChkNetworkShares")).Status);
        }

        /// <summary>
        /// A policy node read by the client's group link (GetPolicyNodePerGroupLink, in server control mode from
        /// serdef.dat) is the node whose name holds the link: the second group's policy, not the first node's.
        /// </summary>
        [Fact]
        public void APolicyNodeReadByTheGroupLinkIsTheLinkedGroupsPolicy()
        {
            _Sdb.Settings.Write(_Sdb); // as SdbFile.CreateNew stores a new session's platform
            new RegisterLinuxTypes().BackgroundRegister(); // as StartupBrileRo registers this OS's collectors
            string serdef = Path.Combine(_Dir, "serdef.dat");
            File.WriteAllText(serdef, "<TridentConfig><Profile><GlobalGroups><HPPPolicyZone>"
                + "<HPPPolicy Name=\"Group A\"><BASHPolicy Enabled=\"0\" /></HPPPolicy>"
                + "<HPPPolicy Name=\"Group B\"><BASHPolicy Enabled=\"1\" /></HPPPolicy>"
                + "</HPPPolicyZone></GlobalGroups></Profile></TridentConfig>");
            // the file collected first
            string collect = "<fs:ScTextFiles><fs:ScTextFile Name=\"serdef\" Path=\"" + serdef + "\" ExpandBy=\"None\" /></fs:ScTextFiles>";
            string files = Path.Combine(_Dir, "EPClient_Files.xaml"), script = Path.Combine(_Dir, "EPClient_Policy.xaml");
            File.WriteAllText(files, "<Script xmlns=\"clr-namespace:Alvovio.Diag.Framework;assembly=ScriptEngine\" xmlns:fs=\"clr-namespace:Alvovio.Diag.Os;assembly=FileSystem\">"
                + "<Script.Collectors>" + collect + "</Script.Collectors></Script>");
            File.WriteAllText(script, "<Script xmlns=\"clr-namespace:Alvovio.Diag.Framework;assembly=ScriptEngine\" xmlns:fs=\"clr-namespace:Alvovio.Diag.Os;assembly=FileSystem\" xmlns:p=\"clr-namespace:Alvovio.Diag.Products;assembly=EPClient\">"
                + "<Script.Collectors>" + collect + "</Script.Collectors><Script.DataFormatters><p:GetPolicyNodePerGroupLink VarName=\"HPPPolicy\" "
                + "Node1=\"/TridentConfig/Profile/GlobalGroups/HPPPolicyZone/HPPPolicy\" PolicyLink=\"HPPPolicyLink\" /></Script.DataFormatters></Script>");
            TestSession.RunScript(_Sdb, "Missing.dll", files, ProdScan.CategoryType.ForSupport);
            using (var db = _Sdb.OpenDb())
            {
                DbVar.Set<string>(db, "EPClient.Policy.ClientControlMode", "GPCCM_Server_LT"); // as GetPolicyClientControlMode stores it
                DbVar.Set<string>(db, "EPClient.Policy.HPPPolicyLink", "Group B");
            }
            TestSession.RunScript(_Sdb, "Missing.dll", script, ProdScan.CategoryType.ForSupport);

            using (var db = _Sdb.OpenDb())
            {
                string policy = DbVar.Get<string>(db, "EPClient.Policy.HPPPolicy");
                Assert.Contains("Group B", policy);
                Assert.Contains("Enabled=\"1\"", policy);
            }
        }

        /// <summary>
        /// A saved WPP trace level restored as a number (the level's value, as saved state holds it) reaches the
        /// autologger's option: the verbose level 5 is the level the WPP logging starts with.
        /// </summary>
        [Fact]
        public void ASavedTraceLevelRestoredAsANumberIsTheAutologgersLevel()
        {
            var model = new SepAutoLoggingModel();
            model.LoadValues(new System.Collections.Generic.Dictionary<string, object> { { "Autolog.WPPLogTraceLevel", 5 } });
            Assert.Equal(Alvovio.Diag.Framework.WinApi.EventTracing.TraceLevel.Verbose, model.RegValue_Enabled.LogTraceLevel);
        }

        /// <summary>
        /// The advanced debug options open on the client's model with its default debug (AdvDebugOptsVM: DisableDebug,
        /// EnableDefaultDebug, which set each submodel's values; here the SMC submodel's, as the whole model's Windows
        /// autologger reads TEMP): the SMC switch holds the uint 1 that the panel's CMEnable (ToBool, in the WPF
        /// EPClientUi3) reads as ticked, and the log-level box, which reads only a uint as well, shows the level 0 the
        /// model sets.
        /// </summary>
        [Fact]
        public void DefaultDebugOpensWithTheSmcLoggingOnAndItsLevel()
        {
            var smc = new EpSMCModel2();
            smc.SetDisabledValue();
            smc.SetDefaultEnabledValue();
            Assert.Equal(1, ((Alvovio.Diag.Ui.RegValueComboBox)smc.RegValue_LogLevel).SelectedIndex);
            Assert.Equal(1u, Assert.IsType<uint>(smc.RegValue_DebugLogOn.DisplayValue));
        }
    }
}
