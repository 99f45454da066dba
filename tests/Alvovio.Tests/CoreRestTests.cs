using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.NativeApi.Cmd;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Products;
using Alvovio.Diag.Smr;
using Alvovio.Help;
using Alvovio.Help.Database;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The Oracle back ends (where the client is looked for, the connection string) and the
    /// threat-scan settings kept in the session database.
    /// </summary>
    public class CoreRestTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-corerest-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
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
        public void EnforceCredentialTestQueriesTheDatabaseThroughJdbc()
        {
            // on Linux the Enforce credential is the Java one: its test runs the version query through
            // the JDBC driver in a Java process (here H2's, on an in-memory database holding v$version)
            var credential = (DlpOracleJavaCredential)DlpOracleCredential.Create(false);
            credential.Java.Value = "/usr/bin/java";
            credential.Jars.Value = "/usr/share/java/h2.jar:";
            credential.Driver.Value = "org.h2.Driver";
            credential.Username.Value = "sa";
            credential.Password.Value = new LinuxSecureString("");
            credential.Url.Value = "jdbc:h2:mem:enforce;INIT=CREATE TABLE V$VERSION(BANNER VARCHAR(80))\\;INSERT INTO V$VERSION VALUES('Oracle Database 19c')";
            credential.Test();
            Assert.True(credential.Status == DatabaseCredential.StatusType.Ok, credential.ErrorMesg);

            credential.Url.Value = "jdbc:h2:mem:empty";
            credential.Test();
            Assert.Equal(DatabaseCredential.StatusType.ErrorConnect, credential.Status);
            Assert.Contains("V$VERSION", credential.ErrorMesg);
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
        public void ThreatScanSettingsAreReadBackFromTheSession()
        {
            var sdb = TestSession.Start(_Dir);
            new MinimalApp();
            SdFactory.ClearInstance<ProxyProperties>(null);
            SdFactory.Register(new ProxyProperties()); // as the program's start-up does
            try
            {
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
            finally
            {
                TestSession.End(sdb, _Dir);
            }
        }
    }
}
