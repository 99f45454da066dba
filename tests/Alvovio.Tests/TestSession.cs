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
    }
}
