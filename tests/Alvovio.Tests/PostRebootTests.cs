using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os.ServiceInstaller;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// What runs after a reboot: the post-reboot autofix program's start (001 App: the session named
    /// on its command line reopened, the post-reboot tasks run) and its helper service's removal.
    /// </summary>
    public class PostRebootTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-reboot-" + Guid.NewGuid().ToString("N"));
        private DbFile _Sdb;

        public void Dispose()
        {
            if (_Sdb != null)
                TestSession.End(_Sdb, _Dir);
            ProductBaseTests.Started.ClearRegistrations();
        }

        private static long ReturnsFromReboot()
        {
            using (Db db = UserSdb.Current.OpenDb())
            {
                return Sql.ExecuteScalar<long>(db, "SELECT COUNT(*) FROM SdCmdLogTbl WHERE EntryTypeI = " + (int)DbLog.EntryType.ReturnFromReboot);
            }
        }

        /// <summary>
        /// As App.StartupFramework starts the program after the reboot (its session on the command
        /// line), then the post-reboot clean-up it registers: the session is the one named, and its
        /// log records the return from the reboot. A run the reboot did not start records none.
        /// </summary>
        [Fact]
        public void AfterTheReboot_TheReopenedSessionRecordsTheReturn()
        {
            _Sdb = TestSession.Start(_Dir);
            string session = _Sdb.FileNameInTemp;
            UiProperties.Current.Dispose();
            ProductBaseTests.Started.ClearRegistrations();

            var c = new Alvovio.Diag.Framework.CmdLine(new[] { "-relaunch", session });
            var sh = new StartupBrileRo(c);
            sh.Initialize(new UiProperties("Alvovio Diagnostic Tool", c, UiDotNet.v35), RunMode.Compact);
            sh.DetectInstalledProducts();
            sh.DoReOpenSdb();

            Assert.Equal(session, UserSdb.Current.Sdb.FileNameInTemp);
            SdRebooter.IsRebooting = true;
            SdRebooter.ExecutePostRebootTasks();
            Assert.False(SdRebooter.IsRebooting);
            Assert.Equal(1, ReturnsFromReboot());

            BrileRoProperties.Current.InstanceCmdLine = new Alvovio.Diag.Framework.CmdLine(new string[0]);
            SdRebooter.ExecutePostRebootTasks();
            Assert.Equal(1, ReturnsFromReboot());
        }

        /// <summary>
        /// App's worker removes the helper service before the program may end: without BrileRoSvc.exe
        /// beside the program (no part builds it) the removal ends and does not throw.
        /// </summary>
        [Fact]
        public void WithoutTheHelperService_ItsRemovalEnds()
        {
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrileRoSvc.exe")));
            new BrileRoSvc().Uninstall(false);
        }
    }
}
