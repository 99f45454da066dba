using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// A session saved as a report file (.sdbz) as the Save page saves it (AppUi.Save, with the
    /// customer's details) opens again: the opener finds its version, its database and the files
    /// collected in the session.
    /// </summary>
    public class ReportSaveTests : IDisposable
    {
        /// <summary>The UI host; the save asks nothing of its pages.</summary>
        internal class HostUi : AppUi
        {
            public override bool Navigate(string pageName) { throw new NotSupportedException(); }
            public override bool Navigate(string pageName, string subCommand) { throw new NotSupportedException(); }
            public override bool IsSameMachine() { throw new NotSupportedException(); }
            public override bool IsSameSession() { throw new NotSupportedException(); }
            public override bool EnableReboot(RebootType rebootType, bool blocking) { throw new NotSupportedException(); }
            public override bool CloseReport() { throw new NotSupportedException(); }
            public override void OpenReport(string filename, System.ComponentModel.BackgroundWorker bw) { throw new NotSupportedException(); }
            public override void OnReportOpened() { throw new NotSupportedException(); }
            public override void Shutdown() { throw new NotSupportedException(); }
        }

        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-save-" + Guid.NewGuid().ToString("N"));
        private DbFile _Sdb;

        public void Dispose()
        {
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null); // the next test runs without this App
            TestSession.End(_Sdb, _Dir);
        }

        [Fact]
        public void SavedSessionOpensAgainWithItsCollectedFiles()
        {
            _Sdb = TestSession.Start(_Dir);
            string session = _Sdb.FileNameInTemp;
            using (var db = _Sdb.OpenDb())
                DbVar.Set(db, "Version.Sd", "2.1.7");
            string files = Path.Combine(_Dir, "Files.7z");
            File.WriteAllText(files, "collected");
            new MinimalApp { ArchivePath = files };

            string report = Path.Combine(_Dir, "HOST.sdbz");
            ulong written = 0;
            new HostUi().Save(session, report, new CustomerInfo { Name = "Ann", Case = "00123" }, (pos, range) => { written = pos; return true; });
            Assert.True(written > 0);

            var opened = new ReportFile(report, false);
            Assert.True(opened.TryOpenFile());
            Assert.True(opened.TryCopySdbToTemp(null, false));
            Assert.Equal("collected", File.ReadAllText(opened.Sd7zFile));
            using (var db = new Db(opened.SdbFileInTemp, new ObjectName(), true))
                Assert.Equal("00123", CustomerInfo.Lookup(db).Case);
        }
    }
}
