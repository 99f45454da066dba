using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Help.Globals;
using Xunit;
using LangStrTbl = Alvovio.Diag.Tables.LangStrTbl;

namespace Alvovio.Tests
{
    /// <summary>
    /// The Windows OS collectors' logic that runs anywhere: the environment collector feeding the
    /// %name% expansion, the CPU counts the products read, and the rules that name the OS and a
    /// user's domain.
    /// </summary>
    public class OsCollectorTests
    {
        class ConsoleUiProperties : UiProperties
        {
            public ConsoleUiProperties() { Current = this; }
        }

        /// <summary>
        /// OsDosEnvironment run as BeforeProductPlugins runs it (PreCollect, then Collect) keeps
        /// the process environment, which Expand reads back for %name%; the CPU models stored
        /// give CpuInfo's thread count.
        /// </summary>
        [Fact]
        public void EnvironmentCollectorFeedsExpandAndCpuModelsGiveTheThreadCount()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-os-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string sdb = Path.Combine(dir, "Session.SdDb");
            Db.DbFactory = DbFactory.Init(bin, PlatformId.Unix);
            SdMessageBox.IsDisplayedByConsole = true;
            using (Db db = new Db(new ObjectName(this)) { IsFileCheckedOnOpen = false })
            {
                db.Open(Path.Combine(dir, "SdLang.SdDb"));
                new CreateDb(db).TableCreate(new LangStrTbl());
            }
            new ConsoleUiProperties().Init(Path.Combine(dir, "SdLang.SdDb"), "Alvovio Help", "supporttool", new Alvovio.Help.DC.Nix.CmdLine(new string[0]), typeof(UiProperties).Assembly);
            Assert.Equal(CreateDb.Status.Ok, new CreateDb(Path.Combine(bin, "ValreFen.dll"), Path.Combine(dir, "ValreFen.SdDb")).New());
            new CopyDatabase { Source = Path.Combine(dir, "ValreFen.SdDb"), Destination = sdb }.Copy();
            var file = new DbFile();
            file.Write(sdb);
            UserSdb.Current.Sdb = file;
            Environment.SetEnvironmentVariable("ALVOVIO_OS_TEST", @"C:\Data");
            try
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
            }
            finally
            {
                Environment.SetEnvironmentVariable("ALVOVIO_OS_TEST", null);
                file.Dispose();
                UiProperties.Current.Dispose();
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        /// <summary>
        /// ScSdSystem names Windows 6.0 and later by major and minor version joined and by
        /// platform; the storage and server names stand for the same values as the built ones.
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
            Assert.NotEqual(SdOs.OsType.Win2008R2, SdOs.OsType.Storage2008R2EditionStandard);
        }

        /// <summary>
        /// Without a directory to ask, a user principal name's domain is the part after '@'; a
        /// name without '@' has none.
        /// </summary>
        [Fact]
        public void UpnGivesItsDomain()
        {
            Assert.Equal("corp.example", DomainUser.ResolveDomainFromUPN("jane.doe@corp.example"));
            Assert.Equal(string.Empty, DomainUser.ResolveDomainFromUPN("jane.doe"));
        }
    }
}
