using System;
using System.IO;
using System.Reflection;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// Translation through DbLang from a language database made as the build step makes
    /// SdLang.SdDb, and the names sources are stored under.
    /// </summary>
    public class LanguageTests : IDisposable
    {
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-lang-" + Guid.NewGuid().ToString("N"));
        private readonly DbLang _Lang;

        public LanguageTests()
        {
            Directory.CreateDirectory(_Dir);
            SdMessageBox.IsDisplayedByConsole = true;
            // the provider SQLite.dll holds, by name as the program loads it
            Db.DbFactory = (IDbFactory)Assembly.Load("SQLite").CreateInstance("Alvovio.Help.DbFactory.SQLiteFactory");
            string path = Path.Combine(_Dir, "SdLang.SdDb");
            using (Db db = new Db(new ObjectName(this)) { IsFileCheckedOnOpen = false })
            {
                db.Open(path);
                new CreateDb(db).TableCreate(new LangStrTbl());
                Add(db, "Open_LT", "en", "open");
                Add(db, "Open_LT", "de", "offen");
                Add(db, "Port_LT", "en", "Port {1} is {2}");
                Add(db, "XFile_LT", "en", "{1} file");
                Add(db, "XFiles_LT", "en", "{1} files");
            }
            _Lang = new DbLang(path, new ObjectName(this), true, new CacheTable<string, string>(10));
        }

        public void Dispose()
        {
            _Lang.Dispose();
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        private static void Add(Db db, string name, string iso, string text)
        {
            var sql = new Sql<LangStrTbl>(db);
            sql.AddField(LangStrTbl.Name, name);
            sql.AddField(LangStrTbl.Iso, iso);
            sql.AddField(LangStrTbl.Text, text);
            sql.Insert();
        }

        [Fact]
        public void KeyTakesTheTextOfItsLanguage()
        {
            LtString open = "Open_LT";
            Assert.Equal("Open_LT", open.Text);
            Assert.Equal("offen", open.SetTranslation("de", _Lang));
            Assert.Equal("open", _Lang.Text("Open_LT", "en"));
        }

        [Fact]
        public void KeyWithoutTextStaysAsItIs()
        {
            Assert.Equal("Closed_LT", _Lang.Text("Closed_LT", "en"));
            Assert.Equal("Open_LT", _Lang.Text("Open_LT", "fr"));
            // asked twice, the second answer comes from the cache
            Assert.Equal("Closed_LT", _Lang.Text("Closed_LT", "en"));
        }

        [Fact]
        public void CompositeTranslatesKeyAndArguments()
        {
            string composite = LtString.Format("Port_LT", 80, "Open_LT");
            Assert.Equal("| Port_LT|80|Open_LT", composite);
            Assert.Equal("Port 80 is open", _Lang.Text(composite, "en"));
            // a format that is no key is its own text
            Assert.Equal("open / 3", _Lang.Text(LtString.Format("{1} / {2}", "Open_LT", 3), "en"));
            Assert.Equal("offen", _Lang.Text(LtString.FormatOption("Open_LT", "Size"), "de"));
            Assert.Equal("Size", _Lang.Text(LtString.FormatOption("Col_Size_LT", "Size"), "de"));
        }

        [Fact]
        public void PluralChoosesTheKeyByCount()
        {
            Assert.Equal("1 file", _Lang.Text(LtString.Format(LtString.SelectPlural(1, "XFile_LT", "XFiles_LT"), 1), "en"));
            Assert.Equal("2 files", _Lang.Text(LtString.Format(LtString.SelectPlural(2, "XFile_LT", "XFiles_LT"), 2), "en"));
            Assert.Equal("0 files", _Lang.Text(LtString.Format(LtString.SelectPlural(0, "XFile_LT", "XFiles_LT"), 0), "en"));
        }

        [Fact]
        public void ReferenceSharesTheConnectionUntilItsOwnerCloses()
        {
            using (DbLang reference = _Lang.NewReference())
                Assert.Equal("open", reference.Text("Open_LT"));
            Assert.Equal("offen", _Lang.Text("Open_LT", "de"));
        }

        [Fact]
        public void ObjectNameFromAnObject()
        {
            var name = new ObjectName(this);
            Assert.Equal("Alvovio.Tests.LanguageTests", name.Name);
            Assert.Equal("Alvovio.Tests", name.NameSpace);
            Assert.Equal("ObjectNameFromAnObject", name.FunctionName);
            Assert.Equal(name.Name, name.ToString());
            Assert.Equal("Alvovio.Tests.LanguageTests.EV", new ObjectName(this, "EV").Name);
        }
    }
}
