using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Build
{
    /// <summary>
    /// Build step: makes SdLang.SdDb, the language database DbLang reads, from the code's own
    /// LangStrTbl definition. It holds no rows, so every key shows as the key itself. Argument:
    /// the database to write.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            SdMessageBox.IsDisplayedByConsole = true;
            Db.DbFactory = new Alvovio.Help.DbFactory.SQLiteFactory();
            string path = Path.GetFullPath(args[0]);
            File.Delete(path);
            using (Db db = new Db(new ObjectName("SdLangSdDb")) { IsFileCheckedOnOpen = false })
            {
                db.Open(path);
                new CreateDb(db).TableCreate(new LangStrTbl());
            }
            Console.WriteLine("{0}: Ok", path);
            return 0;
        }
    }
}
