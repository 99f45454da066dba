using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The upload to a support case saves the session as a report file first (the upload page's
    /// SaveFile through AppUi.Save); its progress callback answers false once the user cancels.
    /// </summary>
    public class SfdcUploadTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-sfdc-" + Guid.NewGuid().ToString("N"));
        private DbFile _Sdb;

        public void Dispose()
        {
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
            TestSession.End(_Sdb, _Dir);
        }

        [Fact]
        public void CancelledUploadWritesNoReport()
        {
            _Sdb = TestSession.Start(_Dir);
            string session = _Sdb.FileNameInTemp;
            new MinimalApp { ArchivePath = Path.Combine(_Dir, "Files.7z") };

            string report = Path.Combine(_Dir, "Report.sdbz");
            new ReportSaveTests.HostUi().Save(session, report, new CustomerInfo { Case = "01234567" }, (pos, range) => false);
            Assert.False(File.Exists(report));
        }
    }
}
