using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Help;
using Alvovio.Help.Factory;
using Alvovio.Help.Globals;
using Xunit;
using PsDoc = Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Tests
{
    /// <summary>
    /// The proactive-service report's Word export: the reports' sections made into one document
    /// (Document.CreateFrom) and written by SharedUi4's WordDoc, loaded by name as the program does.
    /// </summary>
    public class WordExportTests : IDisposable
    {
        class ConsoleUiProperties : UiProperties
        {
            public ConsoleUiProperties() { Current = this; }
        }

        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-word-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (UiProperties.Current != null)
                UiProperties.Current.Dispose();
            UserSdb.Current.Sdb = null;
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        private static readonly string _Bin = AppDomain.CurrentDomain.BaseDirectory;

        // a session database as the program makes it, and the App and UI properties the export reads
        private void NewSession()
        {
            Db.DbFactory = DbFactory.Init(_Bin, PlatformId.Unix);
            Directory.CreateDirectory(_Dir);
            Assert.Equal(CreateDb.Status.Ok, new CreateDb(Path.Combine(_Bin, "ValreFen.dll"), Path.Combine(_Dir, "Session.SdDb")).New());
            var sdb = new DbFile();
            sdb.Write(Path.Combine(_Dir, "Session.SdDb"));
            UserSdb.Current.Sdb = sdb;
            new MinimalApp();
            new ConsoleUiProperties().Init("SdLang.SdDb", "Alvovio Help", "supporttool", new Alvovio.Help.DC.Nix.CmdLine(new string[0]), typeof(UiProperties).Assembly);
        }

        [Fact]
        public void TwoSectionReportIsWrittenAsAWordDocument()
        {
            NewSession();

            var overview = new PsReport_TextOnly { Title = "Overview" };
            overview.AddParagraph("All checks ran.", Translate.No);
            var services = new PsReport_WithTable
            {
                Title = "Services",
                Table = new Diag.Framework.PsDoc.Table
                {
                    DataSource = new FixedDataSource(new[] { new DataSourceColumn("Name", Translate.No), new DataSourceColumn("State", Translate.No) },
                        new object[] { "Agent", "Running" }, new object[] { "Updater", "Stopped" })
                }
            };
            var doc = new Document();
            Assert.True(doc.CreateFrom(new PsReport[] { overview, services }, PsDoc.Display.DEFAULT));

            var file = Path.Combine(_Dir, "out.docx");
            dynamic wordDoc = ObjectFactory.CreateFromFile<object>(Path.Combine(_Bin, "SharedUi4.dll"), "Alvovio.Diag.Ui.Net4.WordDoc");
            wordDoc.Create(doc, file, PsDoc.Display.WordDoc);

            using (var word = WordprocessingDocument.Open(file, false))
            {
                var body = word.MainDocumentPart.Document.Body;
                Assert.Equal(new[] { "Overview", "All checks ran.", "Services" }, body.Elements<W.Paragraph>().Select(p => p.InnerText).Where(t => t != ""));
                // the section titles are bold
                Assert.NotNull(body.Elements<W.Paragraph>().First().Descendants<W.Bold>().FirstOrDefault());
                var rows = body.Elements<W.Table>().Single().Elements<W.TableRow>().Select(tr => string.Join("|", tr.Elements<W.TableCell>().Select(tc => tc.InnerText)));
                Assert.Equal(new[] { "Name|State", "Agent|Running", "Updater|Stopped" }, rows);
            }
        }
    }
}
