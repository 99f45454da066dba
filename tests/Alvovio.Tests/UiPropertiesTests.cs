using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The console start-up: the start-up registrations give the database factory and the database
    /// copier, UiProperties.Init picks the language from the command line and OpenDbLang translates.
    /// </summary>
    public class UiPropertiesTests : IDisposable
    {
        class ConsoleUiProperties : UiProperties
        {
            public ConsoleUiProperties() { Current = this; }
        }

        class NoOsTypes : RegisterTypes
        {
        }

        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-ui-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // the private temp folder of this process
            if (UiProperties.Current != null)
                UiProperties.Current.Dispose();
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        static void Init(string langDb, params string[] args)
        {
            new ConsoleUiProperties().Init(langDb, "Alvovio Help", "supporttool", new Alvovio.Help.DC.Nix.CmdLine(args), typeof(UiProperties).Assembly);
        }

        [Fact]
        public void StartupPicksTheLanguageAndTranslatesThroughTheLanguageDatabase()
        {
            Db.DbFactory = null;
            new NoOsTypes().InitialRegister(true);

            Directory.CreateDirectory(_Dir);
            string made = Path.Combine(_Dir, "made.SdDb");
            using (Db db = new Db(new ObjectName(this)) { IsFileCheckedOnOpen = false })
            {
                db.Open(made);
                new CreateDb(db).TableCreate(new LangStrTbl());
                foreach (var row in new[] { new[] { "en", "open" }, new[] { "fr", "ouvrir" } })
                {
                    var sql = new Sql<LangStrTbl>(db);
                    sql.AddField(LangStrTbl.Name, "Open_LT");
                    sql.AddField(LangStrTbl.Iso, row[0]);
                    sql.AddField(LangStrTbl.Text, row[1]);
                    sql.Insert();
                }
            }
            // the copier the session database is made with
            var copy = SdFactory.Create<ICopyDatabase>(TranslationContext.Local);
            copy.Source = made;
            copy.Destination = Path.Combine(_Dir, "SdLang.SdDb");
            copy.Copy();

            Init(copy.Destination, "-iso:fr");
            Assert.Equal("fr", UiProperties.Current.Iso);
            Assert.Equal("ouvrir", "Open_LT".Translate());

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // an unknown language, and a culture that is none, fall back to English
                Init(copy.Destination, "-iso:xx");
                Assert.Equal("en", UiProperties.Current.Iso);
                using (DbLang lang = UiProperties.Current.OpenDbLang())
                    Assert.Equal("open", "Open_LT".Translate(lang));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
