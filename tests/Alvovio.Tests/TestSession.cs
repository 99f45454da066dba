using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvovio.Diag;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// A session as the console starts one: the session database copied from the template made of
    /// ValreFen.dll's tables, set as the user's session, and the program's properties with an empty
    /// language database; all in dir.
    /// </summary>
    internal static class TestSession
    {
        private static readonly string _BinDir = AppDomain.CurrentDomain.BaseDirectory;

        internal static DbFile Start(string dir)
        {
            Db.DbFactory = DbFactory.Init(_BinDir, PlatformId.Unix);
            Directory.CreateDirectory(dir);
            string template = Path.Combine(dir, "ValreFen.SdDb");
            SdMessageBox.IsDisplayedByConsole = true;
            Assert.Equal(CreateDb.Status.Ok, new CreateDb(Path.Combine(_BinDir, "ValreFen.dll"), template).New());
            ICopyDatabase copy = new CopyDatabase { Source = template, Destination = Path.Combine(dir, "Session.SdDb") };
            copy.Copy();
            var sdb = new DbFile();
            sdb.Write(copy.Destination);
            UserSdb.Current.Sdb = sdb;
            string lang = Path.Combine(dir, "SdLang.SdDb");
            using (Db db = new Db(new ObjectName()) { IsFileCheckedOnOpen = false })
            {
                db.Open(lang);
                new CreateDb(db).TableCreate(new LangStrTbl());
            }
            var cmdLine = new Alvovio.Help.DC.Nix.CmdLine(new string[0]);
            new UiProperties("Alvovio Help", cmdLine, UiDotNet.None).Init(lang, "Alvovio Help", "supporttool", cmdLine, typeof(UiProperties).Assembly);
            return sdb;
        }

        /// <summary>Ends the session Start made: no user's session, no program properties, dir removed.</summary>
        internal static void End(DbFile sdb, string dir)
        {
            UserSdb.Current.Sdb = null;
            if (UiProperties.Current != null)
                UiProperties.Current.Dispose();
            sdb.Dispose();
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// A scan of the product as Scan runs one; gives each scan's title and whether it ran.
        /// </summary>
        internal static Dictionary<string, bool> RunScans(DbFile sdb, ProductWrite product, params ProdScan.CategoryType[] mode)
        {
            Scan(sdb, product, mode);
            using (Db db = sdb.OpenDb())
                return Enumerable.ToDictionary(product.ScanList, s => s.Title, s =>
                {
                    var status = new Sql<SdProdScanTbl>(db);
                    status.AddField(SdProdScanTbl.StatusI);
                    status.Where.And(SdProdScanTbl.RowId, SqlWhere.Operator.Equal, s.RowId);
                    return status.ExecuteScalar<int>() == (int)SdProdScanTbl.StatusType.HasRun;
                });
        }

        /// <summary>
        /// Scans an installed product as the program does: ProductWrite.Write's ProductFromXml stores its scans, the
        /// scan wizard enables the categories of its mode (ScanOverlayVM.GetScanCategories) and the script engine
        /// runs what is enabled, its scripts found beside the program. Gives the categories of the scans that have run.
        /// </summary>
        internal static ProdScan.CategoryType[] Scan(DbFile sdb, ProductWrite product, params ProdScan.CategoryType[] mode)
        {
            typeof(UiProperties).GetProperty(nameof(UiProperties.ExecutionDir)).SetValue(UiProperties.Current, _BinDir);
            // the checks' pings fail here, as the console's config makes them fail: no outside address is reached
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("127.0.0.1", 9);
            using (var db = sdb.OpenDb())
            {
                if (product.ScanList.Count == 0) // stored once, as the start-up writes it
                {
                    product.Status = ProductStatus.Installed;
                    ProductFromXml.Parse(product);
                    var prod = new SdProd { ShortName = product.ShortName, Name = product.ShortName, Status = product.Status };
                    prod.Write(db);
                    foreach (ProductScan scan in product.ScanList)
                        scan.Write(db, prod.RowId, product.ShortName);
                }
                foreach (var category in mode)
                    SdProdScan.EnableProductScans(db, category, new[] { product.ShortName });
            }
            ScriptEngine.Current.Start(false);
            using (var db = sdb.OpenDb())
                return TableRow<ProductScan, SdProdScanTbl>.LookupList(db, new SqlWhere())
                    .Where(s => s.Status == SdProdScanTbl.StatusType.HasRun).Select(s => s.Category).Distinct().ToArray();
        }

        /// <summary>
        /// Queues one script in a scan of the given category, as a product scan stores it, and runs the engine (the
        /// assembly by its full path: the engine looks beside the test host otherwise).
        /// </summary>
        internal static void RunScript(DbFile sdb, string assembly, string resourceName, ProdScan.CategoryType category)
        {
            using (var db = sdb.OpenDb())
            {
                var scan = new Sql<SdProdScanTbl>(db);
                scan.AddField(SdProdScanTbl.ProdRowIdFK, 1L);
                scan.AddField(SdProdScanTbl.CategoryI, (int)category);
                scan.AddField(SdProdScanTbl.StatusI, (int)SdProdScanTbl.StatusType.ToRun);
                long scanId = scan.Insert();
                new SdProdScriptFile(assembly, resourceName, (int)SdExecute.ExecLevel.Normal, SdProdScanTbl.StatusType.ToRun, 1, scanId).Write(db);
            }
            ScriptEngine.Current.Start(false);
        }

        /// <summary>
        /// Stores a text value of the native view as the registry collector stores what it reads (key row by hive and
        /// path, value row under it): a machine's collected value, where this one has no registry to read.
        /// </summary>
        internal static void CollectedRegValue(Db db, string key, string name, string value)
        {
            var path = new Alvovio.Diag.Framework.Win.RegPath(key);
            long uid = Math.Abs((long)path.FullPath.ToLowerInvariant().GetHashCode()) + 1;
            if (Alvovio.Diag.Os.StRegKey.LookupByPath(db, path, SystemView.Native) == null)
            {
                var k = new Sql<RegistryKeyTbl>(db);
                k.AddField(RegistryKeyTbl.UID_LTH, uid);
                k.AddField(RegistryKeyTbl.Hive_LTH, (int)path.Hive);
                k.AddField(RegistryKeyTbl.Path_LTH, path.KeyPath);
                k.AddField(RegistryKeyTbl.Name_LTH, path.KeyName);
                k.AddField(RegistryKeyTbl.Exists_LTHD, true);
                k.Insert();
            }
            var v = new Sql<RegistryValueTbl>(db);
            v.AddField(RegistryValueTbl.UID_LTH, uid ^ name.GetHashCode());
            v.AddField(RegistryValueTbl.ParentKey_LTH, uid);
            v.AddField(RegistryValueTbl.Name_LTH, name);
            v.AddField(RegistryValueTbl.Type_LTH, (int)Alvovio.Diag.Framework.Win.RegValueKind.String);
            v.AddField(RegistryValueTbl.Value_LTH, value);
            v.AddField(RegistryValueTbl.Exists_LTHD, true);
            v.AddField(RegistryValueTbl.Data_LTH, System.Text.Encoding.Unicode.GetBytes(value + "\0"));
            v.Insert();
        }
    }
}
