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
    /// SaveFile through App.Save), with the case it goes to written into the report.
    /// </summary>
    public class SfdcUploadTests : IDisposable
    {
        class ConsoleUiProperties : UiProperties
        {
            public ConsoleUiProperties() { Current = this; }
        }

        private static readonly string _BinDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-sfdc-" + Guid.NewGuid().ToString("N"));
        private readonly string _Session;

        public SfdcUploadTests()
        {
            Directory.CreateDirectory(_Dir);
            Db.DbFactory = DbFactory.Init(_BinDir, PlatformId.Unix);
            _Session = Path.Combine(_Dir, "Session.SdDb");
            Assert.Equal(CreateDb.Status.Ok, new CreateDb(Path.Combine(_BinDir, "ValreFen.dll"), _Session).New());
            new ConsoleUiProperties().Init("SdLang.SdDb", "Alvovio Help", "supporttool",
                new Alvovio.Help.DC.Nix.CmdLine(new string[0]), typeof(UiProperties).Assembly);
            new MinimalApp();
        }

        public void Dispose()
        {
            if (UiProperties.Current != null)
                UiProperties.Current.Dispose();
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        [Fact]
        public void UploadSavesTheReportWithTheCaseItGoesTo()
        {
            string report = Path.Combine(_Dir, "Report.sdbz");
            App.Current.Save(_Session, report, new CustomerInfo { Case = "01234567", Company = "Example Ltd" }, (pos, range) => true);

            // read back as a report file is opened
            string files;
            string sdb = App.Current.ExtractSdbFromSdbz(report, out files);
            using (var db = new Db(sdb, new ObjectName()))
            {
                CustomerInfo info = CustomerInfo.Lookup(db);
                Assert.Equal("01234567", info.Case);
                Assert.Equal("Example Ltd", info.Company);
            }
        }

        [Fact]
        public void CancelledUploadWritesNoReport()
        {
            // the page's progress callback answers false once the user cancels
            string report = Path.Combine(_Dir, "Report.sdbz");
            App.Current.Save(_Session, report, new CustomerInfo { Case = "01234567" }, (pos, range) => false);
            Assert.False(File.Exists(report));
        }
    }
}
