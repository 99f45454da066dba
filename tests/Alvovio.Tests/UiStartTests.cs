using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The diagnostic UI's start (059 DalreLinStartup.AppStartup): the start-up it makes reads the
    /// run mode from the program's command line, and the start acts on that mode.
    /// </summary>
    public class UiStartTests
    {
        /// <summary>As AppStartup starts it: the UI's command line, StartupBrileRo, Initialize.</summary>
        static RunMode RunModeOf(params string[] args)
        {
            ProductBaseTests.Started.ClearRegistrations();
            var commandLine = new Alvovio.Diag.Framework.CmdLine(args);
            var start = new StartupBrileRo(commandLine);
            var uiProperties = new UiProperties("Alvovio Diagnostic Tool", commandLine, UiDotNet.DotNet4);
            try
            {
                start.Initialize(uiProperties);
                return start.RunMode;
            }
            finally
            {
                uiProperties.Dispose();
                ProductBaseTests.Started.ClearRegistrations();
            }
        }

        [Fact]
        public void RunModeComesFromTheCommandLine()
        {
            Assert.Equal(RunMode.None, RunModeOf());
            Assert.Equal(RunMode.Silent, RunModeOf("-silent"));
            Assert.Equal(RunMode.File, RunModeOf("report.sdbz"));
            // a relaunch names its session file, and is no opening of a report file
            Assert.Equal(RunMode.Relaunch, RunModeOf("-relaunch", "/tmp/x.SdDb"));
            Assert.Equal(RunMode.ExtractFiles, RunModeOf("-ExtractFiles", "report.sdbz"));
            Assert.Equal(RunMode.ExtractEvtLogs, RunModeOf("-ExtractEvents", "report.sdbz"));
            // a value the code reads is no data: the files extraction's report stays its first data, "fr" and "d" no report or filter
            Assert.Equal(new[] { "report.sdbz" }, new Alvovio.Diag.Framework.CmdLine(new[] { "-iso", "fr", "-ExtractFiles", "report.sdbz", "-Destination", "d" }).CommandData);
            // the options the debug-logging run acts on
            Assert.Equal(RunMode.DebugLogging, RunModeOf("-DebugLoggingDisable"));
            // the short form of the events extraction is the option the extraction reads
            Assert.Equal(RunMode.ExtractEvtLogs, RunModeOf("-ExtractEvt", "report.sdbz"));
            Assert.Equal("report.sdbz", new Alvovio.Diag.Framework.CmdLine(new[] { "-ExtractEvt", "report.sdbz" }).GetCmdOption<string>(CmdLineOption.ExtractEvents));
            // the launcher (046 LaunchGui) hands on its whole command line, its own path and switches first
            const string launcher = @"C:\Users\me\AppData\Local\Temp\stsfx01ab\RunSymDiag.exe";
            Assert.Equal(RunMode.None, RunModeOf(launcher, "-net4"));
            // typed at a prompt without its extension
            Assert.Equal(RunMode.None, RunModeOf("RunSymDiag"));
            Assert.Equal("report.sdbz", new Alvovio.Diag.Framework.CmdLine(new[] { launcher, "-NET3", "report.sdbz" }).OpenFilename);
        }

        /// <summary>
        /// The files extraction takes each further argument as a partial filter (CmdLineFileExtractor) on
        /// the report's file paths: one from a folder's root or with a doubled separator still matches.
        /// </summary>
        [Fact]
        public void ExtractFilesFiltersMatchTheReportsFilePaths()
        {
            string path = @"C:\ProgramData\Logs\setup.log";
            Assert.True(new PathFilter(@"\ProgramData\Logs\*.log", true).Matches(path));
            Assert.True(new PathFilter(@"Logs\\setup.log", true).Matches(path));
        }

        /// <summary>
        /// A -silent run holds for no box: a report to the user (SEPAnalyzerScan's, BasicMetadata's catch) is
        /// logged and written to the console.
        /// </summary>
        [Fact]
        public void ASilentRunShowsNoBox()
        {
            SdMessageBox.IsDisplayedByConsole = false;
            RunModeOf("-silent");
            var shown = new System.IO.StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(shown);
            try { new System.Exception("no engine").ReportTo(ReportException.To.User); }
            finally { System.Console.SetOut(console); }
            Assert.Contains("no engine", shown.ToString());
        }

        /// <summary>The main window opens the scan wizard for a scan asked for on the command line (CreateMainUi).</summary>
        [Fact]
        public void AThreatScanIsAScanCommand()
        {
            Assert.True(new Alvovio.Diag.Framework.CmdLine(new[] { "-threatscan" }).IsAnyScanCmd());
            Assert.False(new Alvovio.Diag.Framework.CmdLine(new[] { "-iso:fr" }).IsAnyScanCmd());
        }

        /// <summary>The Lang menu's check marks (LanguageMenuItem binds UiProperties.Iso) follow the language chosen.</summary>
        [Fact]
        public void ChoosingALanguageAnnouncesIt()
        {
            var uiProperties = new UiProperties("Alvovio Diagnostic Tool", new Alvovio.Diag.Framework.CmdLine(new string[0]), UiDotNet.DotNet4);
            try
            {
                string changed = null;
                uiProperties.PropertyChanged += (s, e) => changed = e.PropertyName;
                uiProperties.Iso = "fr";
                Assert.Equal("Iso", changed);
            }
            finally
            {
                uiProperties.Dispose();
            }
        }

        /// <summary>
        /// A menu entry shows when the open report's state shares a flag with the states it is
        /// shown for (SdMenuItem.UpdateVisibility).
        /// </summary>
        static bool Shows(OpenReportFileStatus status, OpenReportFileStatus visibleFor)
        {
            return (status & visibleFor) != 0;
        }

        /// <summary>
        /// DLP's Enforce proactive-service entry (EnforcePsMenuItem starts its scan on this machine)
        /// shows in this machine's session, not for an opened report.
        /// </summary>
        [Fact]
        public void TheEnforceProactiveServiceEntryShowsInThisMachinesSession()
        {
            ProductBaseTests.Started.ClearRegistrations();
            var uiProperties = new UiProperties("Alvovio Diagnostic Tool", new Alvovio.Diag.Framework.CmdLine(new string[0]), UiDotNet.DotNet4);
            try
            {
                Alvovio.Diag.SdFactory.RegisterAllInterfaces(uiProperties);
                var create = typeof(Alvovio.Diag.Products.EnforceWin).Assembly.GetType("Alvovio.Diag.Products.EnforceProactiveServiceMenu")
                    .GetMethod("Create", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                var mode = ((CustomMenuItems)create.Invoke(null, new object[] { true })).MenuItems[0].Mode;
                Assert.True(Shows(OpenReportFileStatus.Done, mode));
                Assert.False(Shows(OpenReportFileStatus.Opened, mode));
            }
            finally
            {
                uiProperties.Dispose();
                ProductBaseTests.Started.ClearRegistrations();
            }
        }

        /// <summary>
        /// After the start (StartupBrileRo: Initialize, DetectInstalledProducts, the initial collection) the
        /// screens' text ids resolve through App.OpenDbLang in the local context (ViewModel.UpdateIsoText:
        /// the language database the start registers as UiSdb), and the collected files go into and come
        /// out of the session's archive, which App.OpenFiles7z asks for in that context.
        /// </summary>
        [Fact]
        public void AfterTheStartTextIdsAndCollectedFilesAreReadInTheLocalContext()
        {
            using (new ProductBaseTests.Started())
            {
                using (DbLang lang = App.Current.OpenDbLang(TranslationContext.Local))
                    Assert.Equal("Open_LT / 3", lang.Text(LtString.Format("{1} / {2}", "Open_LT", 3)));

                // the private temp folder, which an earlier test's program properties may have deleted
                string file = System.IO.Path.Combine(System.IO.Directory.CreateDirectory(App.Current.PrivateTempDir).FullName, "collected.txt");
                System.IO.File.WriteAllText(file, "collected");
                Assert.True(App.Current.OpenFiles7z().AddFile(file, "collected.txt"));
                Assert.True(App.Current.OpenFiles7z().ExtractFile("collected.txt", file + ".out"));
                Assert.Equal("collected", System.IO.File.ReadAllText(file + ".out"));
            }
        }

        /// <summary>A report file on the command line (BeginOpenSdb): its collected files are read through the archive.</summary>
        [Fact]
        public void AReportFilesArchiveIsOpenedAfterItsStart()
        {
            ProductBaseTests.Started.ClearRegistrations();
            var commandLine = new Alvovio.Diag.Framework.CmdLine(new[] { "report.sdbz" });
            var start = new StartupBrileRo(commandLine);
            var uiProperties = new UiProperties("Alvovio Diagnostic Tool", commandLine, UiDotNet.DotNet4);
            try
            {
                start.Initialize(uiProperties);
                start.BeginOpenSdb();
                Assert.NotNull(BrileRo.Current.OpenFiles7z());
            }
            finally
            {
                UserSdb.Current.Sdb = null;
                uiProperties.Dispose();
                ProductBaseTests.Started.ClearRegistrations();
            }
        }

        /// <summary>
        /// A relaunch after a reboot (DoReOpenSdb: SdbFile.OpenFromRelaunch) goes on as the session its
        /// file was made in, so the report's fixes (IsSameSession) are offered again.
        /// </summary>
        [Fact]
        public void RelaunchGoesOnAsTheSessionOfItsFile()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "alvovio-relaunch-" + System.Guid.NewGuid().ToString("N"));
            var before = TestSession.Start(dir);
            try
            {
                before.Settings.Write(before);
                string session = before.Settings.SessionId;
                before.Dispose();

                // the new run: a session id of its own, the file named on its command line
                PingSingleton.Current.SessionId = SdGuid.Guid();
                BrileRoProperties.Current.InstanceCmdLine = new Alvovio.Help.DC.Nix.CmdLine(new[] { "-relaunch", before.FileNameInTemp });
                var after = new Alvovio.Help.DC.SdbFile().OpenFromRelaunch();
                after.Dispose();

                Assert.Equal(before.FileNameInTemp, after.FileNameInTemp);
                Assert.Equal(session, after.Settings.SessionId);
                Assert.Equal(session, PingSingleton.Current.SessionId);
            }
            finally
            {
                TestSession.End(before, dir);
            }
        }
    }
}
