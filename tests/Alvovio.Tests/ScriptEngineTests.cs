using System;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The script-file queue the script engine reads from the session database: script files
    /// joined to their product scan, filtered by the scan's category, ordered by level.
    /// </summary>
    public class ScriptEngineTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-se-" + Guid.NewGuid().ToString("N"));
        private readonly DbFile _Sdb;

        public ScriptEngineTests()
        {
            _Sdb = TestSession.Start(_Dir);
        }

        public void Dispose()
        {
            TestSession.End(_Sdb, _Dir);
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

        /// <summary>As BeOption.Save enables a script for both BackupExec products: only the one the session has gets it, in its own scan.</summary>
        [Fact]
        public void AScriptFileIsWrittenOnlyForAProductTheSessionHas()
        {
            using (var db = _Sdb.OpenDb())
            {
                new SdProd { ShortName = "BE_RA", Name = "BE_RA" }.Write(db);
                var script = new ScriptFile("BackupExec.dll", "BE.xaml", 0, "", 0, true);
                script.Enable(db, "BE_MS", ProdScan.CategoryType.All);
                script.Enable(db, "BE_RA", ProdScan.CategoryType.All);
                Assert.Equal(SdProd.Lookup(db, "BE_RA").RowId, SdProdScriptFile.LookupByResourceName(db, "BackupExec.dll", "BE.xaml").ProdRowId);
            }
        }

        [Fact]
        public void EngineRunsAQueuedScriptFileWhoseCollectorWritesAViewIntoTheSession()
        {
            // the script of a queued file: one collector that writes a grid view of the command log
            string script = Path.Combine(_Dir, "Views.xaml");
            File.WriteAllText(script, @"<Script xmlns=""clr-namespace:Alvovio.Diag.Framework;assembly=ScriptEngine""><Script.Collectors>
  <ScSqlViewsDc><ScSqlView Path=""Test_LT\Log_LT"" ViewSource=""Test"" SqlTable=""SdCmdLogTbl"" SqlSelectFields=""Time_LTH,Entry_LTH"" SqlWhere=""EntryTypeI = 1"" /></ScSqlViewsDc>
</Script.Collectors></Script>");
            long scan;
            using (var db = _Sdb.OpenDb())
            {
                scan = AddScan(db, ProdScan.CategoryType.HealthCheck, SdProdScanTbl.StatusType.ToRun);
                // no such assembly: the engine reads the script from the file the resource name names
                new SdProdScriptFile("Missing.dll", script, (int)SdExecute.ExecLevel.Normal, SdProdScanTbl.StatusType.ToRun, 1, scan).Write(db);
            }

            ScriptEngine.Current.Start(false);

            using (var db = _Sdb.OpenDb())
            {
                var path = SdViewPath.Lookup(db, "SymDiag", @"Test_LT\Log_LT");
                Assert.NotNull(path);
                Assert.Contains("SdCmdLogTbl", SdView.Lookup(db, path.ViewRowId).XmlObjectStr);
                Assert.Equal(SdProdScanTbl.StatusType.HasRun, SdProdScriptFile.LookupByResourceName(db, "Missing.dll", script).Status);
                var status = new Sql<SdProdScanTbl>(db);
                status.AddField(SdProdScanTbl.StatusI);
                status.Where.And(SdProdScanTbl.RowId, SqlWhere.Operator.Equal, scan);
                Assert.Equal((int)SdProdScanTbl.StatusType.HasRun, status.ExecuteScalar<int>());
            }
        }
    }
}
