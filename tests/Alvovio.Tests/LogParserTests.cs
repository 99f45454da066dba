extern alias Syvenor;
using System;
using System.Data;
using System.IO;
using System.Linq;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The products' log collectors read their logs through the log parser base (042 SdLogParser): here Syvenor's
    /// ScLiveUpdateParser, run by its support-data scan, parses the LiveUpdate log into the session.
    /// </summary>
    public class LogParserTests
    {
        [Fact]
        public void TheSupportDataScanParsesTheLiveUpdateLogIntoTheSession()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-lu-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                // the log where ScLiveUpdateParser looks for it: under the collected CommonApplicationData folder
                Directory.CreateDirectory(Path.Combine(dir, "Alvovio", "LiveUpdate"));
                File.WriteAllLines(Path.Combine(dir, "Alvovio\\LiveUpdate\\log.liveupdate"), new[] {
                    "// LiveUpdate session log",
                    "3/1/2020, 10:00:00 GMT -> EVENT - SESSION START EVENT - Session started",
                    "3/1/2020, 10:00:01 GMT -> Checking for updates",
                    "3/1/2020, 10:05:00 GMT -> EVENT - SESSION END SUCCESSFUL EVENT - 3 updates available, 2 were installed, 1 failed to install, return code of 0, done" });
                using (Db db = sdb.OpenDb())
                    new OsVar { Name = "CommonApplicationData", Value = dir }.Write(db);

                TestSession.Scan(sdb, new Syvenor::Alvovio.Diag.Products.Syvenor(), ProdScan.CategoryType.ForSupport);

                using (Db db = sdb.OpenDb())
                {
                    DataTable rows = Sql.ExecuteRows(db, "select ErrorCode_LTH, AvailableUpdates_LTH, SuccessfulUpdates_LTH, FailesUpdates_LTH from LiveupdateLogTbl");
                    // one session, from its start to its end: the end's return code and update counts
                    Assert.Equal(new object[] { "0", "3", "2", "1" }, Array.ConvertAll(Assert.Single(rows.Rows.Cast<DataRow>()).ItemArray, v => (object)v.ToString()));
                }
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// A session's start and end times and the error text after its return code are stored as the log writes them.
        /// </summary>
        [Fact]
        public void TheLiveUpdateSessionTimesAndErrorDetailsAreStoredAsLogged()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-lu-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                Directory.CreateDirectory(Path.Combine(dir, "Alvovio", "LiveUpdate"));
                File.WriteAllLines(Path.Combine(dir, "Alvovio\\LiveUpdate\\log.liveupdate"), new[] {
                    "3/1/2020, 10:00:00 GMT -> EVENT - SESSION START EVENT - Session started",
                    "3/1/2020, 10:05:00 GMT -> EVENT - SESSION END SUCCESSFUL EVENT - return code of 1819, 0042 server busy" });
                using (Db db = sdb.OpenDb())
                    new OsVar { Name = "CommonApplicationData", Value = dir }.Write(db);

                TestSession.Scan(sdb, new Syvenor::Alvovio.Diag.Products.Syvenor(), ProdScan.CategoryType.ForSupport);

                using (Db db = sdb.OpenDb())
                    Assert.Equal(new object[] { "3/1/2020, 10:00:00 GMT", "3/1/2020, 10:05:00 GMT", "0042 server busy" },
                        Assert.Single(Sql.ExecuteRows(db, "select StartTime_LTH, EndTime_LTH, ErrorDetails_LTH from LiveupdateLogTbl").Rows.Cast<DataRow>()).ItemArray);
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }

        /// <summary>
        /// MsftOs' HostFile collector parses the hosts file with HostFileParser into HostFileTbl, which every session
        /// holds from the start and its HostFile grid shows: one row an entry.
        /// </summary>
        [Fact]
        public void TheHostsFileParserStoresEachEntryInTheSessionsTable()
        {
            string dir = Path.Combine(Path.GetTempPath(), "alvovio-hosts-" + Guid.NewGuid().ToString("N"));
            DbFile sdb = TestSession.Start(dir);
            try
            {
                string hosts = Path.Combine(dir, "hosts");
                File.WriteAllLines(hosts, new[] { "# hosts", "127.0.0.1 localhost", "10.0.0.1 server1", "10.0.0.2 server2" });
                using (Db db = sdb.OpenDb())
                {
                    new Alvovio.Diag.Os.HostFileParser(db, hosts).Execute();
                    Assert.Equal(3, Sql.ExecuteRows(db, "select HostName_LTH from HostFileTbl").Rows.Count);
                }
            }
            finally
            {
                TestSession.End(sdb, dir);
            }
        }
    }
}
