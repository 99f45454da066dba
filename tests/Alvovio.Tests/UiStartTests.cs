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
            // the options the debug-logging run acts on
            Assert.Equal(RunMode.DebugLogging, RunModeOf("-DebugLoggingDisable"));
        }

        /// <summary>
        /// A relaunch after a reboot (DoReOpenSdb: SdbFile.OpenFromRelaunch) goes on as the session its
        /// file was made in, so the report's fixes (IsSameSession) are offered again.
        /// </summary>
        [Fact]
        public void RelaunchGoesOnAsTheSessionOfItsFile()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "alvovio-relaunch-" + System.Guid.NewGuid().ToString("N"));
            try
            {
                var before = TestSession.Start(dir);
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
                try { System.IO.Directory.Delete(dir, true); } catch (System.IO.IOException) { }
            }
        }
    }
}
