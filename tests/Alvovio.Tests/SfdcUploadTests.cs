using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The upload to a support case saves the session as a report file first (the upload page's
    /// SaveFile through AppUi.Save); its progress callback answers false once the user cancels.
    /// </summary>
    public class SfdcUploadTests : IDisposable
    {
        private static readonly string _BinDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-sfdc-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        [Fact]
        public void CancelledUploadWritesNoReport()
        {
            Directory.CreateDirectory(_Dir);
            Db.DbFactory = DbFactory.Init(_BinDir, PlatformId.Unix);
            string session = Path.Combine(_Dir, "Session.SdDb");
            Assert.Equal(CreateDb.Status.Ok, new CreateDb(Path.Combine(_BinDir, "ValreFen.dll"), session).New());
            new MinimalApp { ArchivePath = Path.Combine(_Dir, "Files.7z") };

            string report = Path.Combine(_Dir, "Report.sdbz");
            new ReportSaveTests.HostUi().Save(session, report, new CustomerInfo { Case = "01234567" }, (pos, range) => false);
            Assert.False(File.Exists(report));
        }
    }
}
