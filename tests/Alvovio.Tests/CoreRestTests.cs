using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.NativeApi.Cmd;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Smr;
using Alvovio.Help;
using Alvovio.Help.Database;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The Oracle back ends (where the client is looked for, the connection string), the support FTP
    /// upload's target, and the threat-scan settings kept in the session database.
    /// </summary>
    public class CoreRestTests : IDisposable
    {
        class ConsoleUiProperties : UiProperties
        {
            public ConsoleUiProperties() { Current = this; }
        }

        private static readonly string _BinDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-corerest-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (UiProperties.Current != null)
                UiProperties.Current.Dispose();
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        [Fact]
        public void OracleClientIsLoadedFromTheProgramsFolder()
        {
            // the in-process back end loads Oracle.DataAccess.dll where the client download puts it
            Result result = DbOracle.Create(false, false, false).Load("orcl", "protect", "scott", new SdSecureString("tiger"));
            Assert.Equal(Result.StatusType.Exception, result.Status);
            var missing = Assert.IsType<FileNotFoundException>(result.Exception);
            Assert.Contains(Path.Combine(VerifiedAssembly.ExecutionDir, "Oracle.DataAccess.dll"), missing.Message + missing.FileName);
        }

        [Fact]
        public void OracleConnectionStringTakesTheDescriptorOrBuildsOne()
        {
            string given = OracleDbCmd.ConnectionString(new DbAccessCmd.ConnectionInfo("(description=(address=(host=db1)))", null, "u", "p"));
            Assert.Contains("Data Source=\"(description=(address=(host=db1)))\"", given);
            string built = OracleDbCmd.ConnectionString(new DbAccessCmd.ConnectionInfo { DataSource = "", Server = "db2", DbName = "protect", User = "u", Password = "p" });
            Assert.Contains("(HOST=db2)(PORT=1521))(CONNECT_DATA=(SID=protect))", built);
            Assert.Contains("User Id=u", built);
        }

        [Fact]
        public void SupportUploadGoesIntoTheCaseFolder()
        {
            var uploader = new SupportFtpUploader(null);
            Assert.Equal("ftp://ftp.uploads.example/01234567/report%201.sdbz", uploader.TargetUri("/tmp/out/report 1.sdbz", "01234567").AbsoluteUri);
            Assert.Equal("ftp://ftp.uploads.example/SmrTrace_Init.etl", uploader.TargetUri("/tmp/SmrTrace_Init.etl", null).AbsoluteUri);
        }

        [Fact]
        public void ThreatScanSettingsAreReadBackFromTheSession()
        {
            Directory.CreateDirectory(_Dir);
            SdMessageBox.IsDisplayedByConsole = true;
            Db.DbFactory = DbFactory.Init(_BinDir, PlatformId.Unix);
            string session = Path.Combine(_Dir, "Session.SdDb");
            Assert.Equal(CreateDb.Status.Ok, new CreateDb(Path.Combine(_BinDir, "ValreFen.dll"), session).New());
            new ConsoleUiProperties().Init("SdLang.SdDb", "Alvovio Help", "supporttool",
                new Alvovio.Help.DC.Nix.CmdLine(new string[0]), typeof(UiProperties).Assembly);
            new MinimalApp();
            SdFactory.ClearInstance<ProxyProperties>(null);
            SdFactory.Register(new ProxyProperties()); // as the program's start-up does
            using (var sdb = new DbFile())
            {
                sdb.Write(session);
                UserSdb.Current.Sdb = sdb;

                ThreatScanSettings.Current.ScanCustomFiles = true;
                ThreatScanSettings.Current.CustomFiles = new List<ThreatScanSettings.CustomItem>
                    { new ThreatScanSettings.CustomItem { NativePath = @"C:\Data", IncludeSubfolders = true } };
                using (var db = UserSdb.Current.OpenDb())
                    ThreatScanSettings.Write(db);
                ThreatScanSettings.Current.ScanCustomFiles = false;

                // read back as Read does, with the folder that holds Smr.dll (the program's own; the test
                // runner's executable is elsewhere)
                ThreatScanSettings read;
                using (var db = UserSdb.Current.OpenDb())
                    read = DbThreatScanSettings.Lookup(db, Path.GetDirectoryName(typeof(ThreatScanSettings).Assembly.Location)).Settings;
                Assert.True(read.ScanCustomFiles);
                ThreatScanSettings.CustomItem item = Assert.Single(read.CustomFiles);
                Assert.Equal(@"C:\Data", item.NativePath);
                Assert.True(item.IncludeSubfolders);
            }
        }
    }
}
