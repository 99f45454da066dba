using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Help;
using Alvovio.Help.Factory;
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
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-word-" + Guid.NewGuid().ToString("N"));
        private DbFile _Sdb;

        public void Dispose()
        {
            // the program's state is set only in the export's own domain (Exporter)
            if (_InExportDomain)
            {
                TestSession.End(_Sdb, _Dir);
                typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null);
            }
            try { Directory.Delete(_Dir, true); } catch (IOException) { }
        }

        private static readonly string _Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Runs the export in its own application domain: SharedUi4.dll holds WPF types, and a
        /// domain that has loaded it fails the plug-in loaders' GetTypes() under Mono (GUIDE).
        /// </summary>
        public class Exporter : MarshalByRefObject
        {
            public void Export(string dir, string file)
            {
                var test = new WordExportTests(dir);
                try { test.Export(file); } finally { test.Dispose(); }
            }
        }

        public WordExportTests() { }

        private WordExportTests(string dir) { _Dir = dir; _InExportDomain = true; }

        private readonly bool _InExportDomain;

        private void Export(string file)
        {
            // a session database as the program makes it, and the App and UI properties the export reads
            _Sdb = TestSession.Start(_Dir);
            new MinimalApp();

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

            dynamic wordDoc = ObjectFactory.CreateFromFile<object>(Path.Combine(_Bin, "SharedUi4.dll"), "Alvovio.Diag.Ui.Net4.WordDoc");
            wordDoc.Create(doc, file, PsDoc.Display.WordDoc);
        }

        [Fact]
        public void TwoSectionReportIsWrittenAsAWordDocument()
        {
            Directory.CreateDirectory(_Dir);
            var file = Path.Combine(_Dir, "out.docx");
            var domain = AppDomain.CreateDomain("word-export", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                ((Exporter)domain.CreateInstanceAndUnwrap(typeof(Exporter).Assembly.FullName, typeof(Exporter).FullName)).Export(Path.Combine(_Dir, "session"), file);
            }
            finally
            {
                AppDomain.Unload(domain);
            }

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
