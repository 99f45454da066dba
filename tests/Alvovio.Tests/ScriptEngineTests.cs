using System;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The script-file queue the script engine reads from the session database: script files
    /// joined to their product scan, filtered by the scan's category, ordered by level.
    /// </summary>
    public class ScriptEngineTests : IDisposable
    {
        private static readonly string _BinDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-se-" + Guid.NewGuid().ToString("N"));
        private readonly DbFile _Sdb;

        public ScriptEngineTests()
        {
            Db.DbFactory = DbFactory.Init(_BinDir, PlatformId.Unix);
            Directory.CreateDirectory(_Dir);
            string template = Path.Combine(_Dir, "ValreFen.SdDb");
            SdMessageBox.IsDisplayedByConsole = true;
            Assert.Equal(CreateDb.Status.Ok, new CreateDb(Path.Combine(_BinDir, "ValreFen.dll"), template).New());
            ICopyDatabase copy = new CopyDatabase { Source = template, Destination = Path.Combine(_Dir, "Session.SdDb") };
            copy.Copy();
            _Sdb = new DbFile();
            _Sdb.Write(copy.Destination);
        }

        public void Dispose()
        {
            _Sdb.Dispose();
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        private static long AddScan(Db db, ProdScan.CategoryType category, SdProdScanTbl.StatusType status)
        {
            var sql = new Sql<SdProdScanTbl>(db);
            sql.AddField(SdProdScanTbl.ProdRowIdFK, 1L);
            sql.AddField(SdProdScanTbl.CategoryI, (int)category);
            sql.AddField(SdProdScanTbl.StatusI, (int)status);
            return sql.Insert();
        }

        [Fact]
        public void QueuedScriptFilesAreThoseOfAScanOfTheCategoryInLevelOrder()
        {
            using (var db = _Sdb.OpenDb())
            {
                long first = AddScan(db, ProdScan.CategoryType.ScanFirst, SdProdScanTbl.StatusType.ToRun);
                long health = AddScan(db, ProdScan.CategoryType.HealthCheck, SdProdScanTbl.StatusType.NotRun);
                new SdProdScriptFile("Os.dll", "Late.xaml", 9, SdProdScanTbl.StatusType.ToRun, 1, first).Write(db);
                new SdProdScriptFile("Os.dll", "Early.xaml", 5, SdProdScanTbl.StatusType.ToRun, 1, first).Write(db);
                new SdProdScriptFile("Os.dll", "Health.xaml", 7, SdProdScanTbl.StatusType.ToRun, 1, health).Write(db);
                // a script file whose scan row is gone is never queued
                new SdProdScriptFile("Os.dll", "Orphan.xaml", 8, SdProdScanTbl.StatusType.ToRun, 1, 999).Write(db);

                var scanFirst = new SqlWhere();
                scanFirst.And(SdProdScanTbl.CategoryI, SqlWhere.Operator.Equal, (int)ProdScan.CategoryType.ScanFirst);
                Assert.Equal(new[] { "Early.xaml", "Late.xaml" },
                    SdProdScriptFile.LookupList(db, scanFirst, SqlInst.OrderBy.Ascending).Select(f => f.ResourceName));

                var queued = new SqlWhere();
                queued.And(SdProdScriptFileTbl.StatusI, SqlWhere.Operator.Equal, (int)SdProdScanTbl.StatusType.ToRun);
                Assert.Equal(new[] { "Late.xaml", "Health.xaml", "Early.xaml" },
                    SdProdScriptFile.LookupList(db, queued, SqlInst.OrderBy.DESC).Select(f => f.ResourceName));
            }
        }
    }
}
