using System;
using EventLogEntryType = System.Diagnostics.EventLogEntryType;
using System.IO;
using System.Text;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Xunit;

namespace Alvovio.Tests
{
    /// <summary>
    /// The App's command-line jobs on a saved report: -ExtractEvents reads the report (.sdbz) through
    /// St7z, opens its database and writes each event log it holds as an .evt file.
    /// </summary>
    public class AppTests : IDisposable
    {
        class ConsoleUiProperties : UiProperties
        {
            public ConsoleUiProperties() { Current = this; }
        }

        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "alvovio-app-" + Guid.NewGuid().ToString("N"));
        private DbFile _Sdb;

        public void Dispose()
        {
            typeof(App).GetProperty(nameof(App.Current)).SetValue(null, null); // the next test runs without this App
            TestSession.End(_Sdb, _Dir);
        }

        [Fact]
        public void ExtractEventsWritesTheReportsEventLogAsAnEvtFile()
        {
            _Sdb = TestSession.Start(_Dir);
            UiProperties.Current.Dispose(); // the extraction's own are made below, with its command line
            string session = _Sdb.FileNameInTemp;
            using (var db = _Sdb.OpenDb())
            {
                foreach (int index in new[] { 8, 7 })
                    new EventLogEntry
                    {
                        UID = index, LogName = "Application", Index = index, EventType = EventLogEntryType.Error,
                        Source = "Backup", Computer = "HOST", Message = "failed", InstanceID = 0x40001000 + index,
                        EventID = 0x1000 + index, Date = new DateTime(2024, 1, 31, 12, 0, 0), Category = 3,
                        Strings = CSVWriter.ToCSV(new[] { "disk", "full" }), Data = new byte[] { 1, 2, 3 }
                    }.Write(db);
            }
            string report = Path.Combine(_Dir, "saved.sdbz");
            DbFileSave.Save(session, report);

            string output = Path.Combine(_Dir, "out");
            new ConsoleUiProperties().Init("SdLang.SdDb", "Alvovio Help", "supporttool",
                new Alvovio.Help.DC.Nix.CmdLine(new[] { "-ExtractEvents:" + report, "-Destination:" + output }), typeof(UiProperties).Assembly);
            new MinimalApp().ExtractEvtLogs();

            byte[] evt = File.ReadAllBytes(Path.Combine(output, "Application.evt"));
            Func<int, uint> at = offset => BitConverter.ToUInt32(evt, offset);
            // header: size, "LfLe", then the first record at 0x30 and the end-of-file record
            Assert.Equal(0x30u, at(0));
            Assert.Equal(0x654c664cu, at(4));
            uint eof = at(20);
            Assert.Equal((uint)evt.Length, eof + 0x28);
            Assert.Equal(0x11111111u, at((int)eof + 4));
            // two records in index order, each closed by its own length
            uint first = at(0x30);
            Assert.Equal(first, at(0x30 + (int)first - 4));
            Assert.Equal(7u, at(0x30 + 8));
            Assert.Equal(8u, at(0x30 + (int)first + 8));
            Assert.Equal(eof, 0x30 + first + at(0x30 + (int)first));
            Assert.Equal(0x40001007u, at(0x30 + 20));
            Assert.Equal(2, BitConverter.ToUInt16(evt, 0x30 + 26));
            // source and computer names, then the strings, then the data
            int strings = 0x30 + (int)at(0x30 + 36), data = 0x30 + (int)at(0x30 + 52);
            Assert.Equal("Backup\0HOST\0", Encoding.Unicode.GetString(evt, 0x30 + 56, 24));
            Assert.Equal("disk\0full\0", Encoding.Unicode.GetString(evt, strings, data - strings));
            Assert.Equal(new byte[] { 1, 2, 3 }, new ArraySegment<byte>(evt, data, 3));
        }
    }
}
