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

        /// <summary>
        /// A scan of the product as the program runs one: its row and ProductFromXml's scans written as
        /// ProductWrite.Write writes them, the categories the scan wizard's mode enables set to run
        /// (SdProdScan.EnableProductScans), then the script engine; gives each scan's title and whether it ran.
        /// </summary>
        internal static Dictionary<string, bool> RunScans(DbFile sdb, ProductWrite product, params ProdScan.CategoryType[] mode)
        {
            // the engine loads each script from the product's assembly in the program's folder
            typeof(UiProperties).GetProperty(nameof(UiProperties.ExecutionDir)).SetValue(UiProperties.Current, _BinDir);
            product.Status = ProductStatus.Installed;
            ProductFromXml.Parse(product);
            using (Db db = sdb.OpenDb())
            {
                var prod = new SdProd { Name = product.ShortName, ShortName = product.ShortName, Status = ProductStatus.Installed, IsDisplayed = true, Source = new ObjectName(product.ShortName) };
                prod.Write(db);
                foreach (var scan in product.ScanList)
                    scan.Write(db, prod.RowId, product.ShortName);
                foreach (var category in mode)
                    SdProdScan.EnableProductScans(db, category, new[] { product.ShortName });
            }
            ScriptEngine.Current.Start(false);
            using (Db db = sdb.OpenDb())
                return Enumerable.ToDictionary(product.ScanList, s => s.Title, s =>
                {
                    var status = new Sql<SdProdScanTbl>(db);
                    status.AddField(SdProdScanTbl.StatusI);
                    status.Where.And(SdProdScanTbl.RowId, SqlWhere.Operator.Equal, s.RowId);
                    return status.ExecuteScalar<int>() == (int)SdProdScanTbl.StatusType.HasRun;
                });
        }
    }
}
