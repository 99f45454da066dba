using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Writes one log's rows of EventLogTbl as a Windows event log file (.evt): the file header, one
    /// event record per row in index order, and the closing end-of-file record. The table keeps the
    /// user by name, not by SID, so the records carry no SID.
    /// </summary>
    public class EventLogFileWriter : IDisposable
    {
        const uint Signature = 0x654c664c; // "LfLe"
        const uint HeaderSize = 0x30, EofSize = 0x28, RecordFixedSize = 56;
        readonly BinaryWriter _Writer;

        public EventLogFileWriter(Stream stream)
        {
            _Writer = new BinaryWriter(stream);
        }

        public void Write(Db db, string log_name)
        {
            var entries = new List<EventLogEntry>(EventLogEntry.LookupList(db, new SqlWhere().And(EventLogTbl.LogName_LTH, SqlWhere.Operator.Equal, log_name)));
            entries.Sort((a, b) => a.Index.CompareTo(b.Index));

            var records = new MemoryStream();
            var w = new BinaryWriter(records);
            foreach (EventLogEntry e in entries)
                WriteRecord(w, e);
            w.Flush();

            uint end = HeaderSize + (uint)records.Length;
            uint oldest = entries.Count > 0 ? (uint)entries[0].Index : 1;
            uint current = entries.Count > 0 ? (uint)entries[entries.Count - 1].Index + 1 : 1;
            foreach (uint v in new[] { HeaderSize, Signature, 1u, 1u, HeaderSize, end, current, oldest, end + EofSize, 0u, 0u, HeaderSize })
                _Writer.Write(v);
            _Writer.Write(records.ToArray());
            foreach (uint v in new[] { EofSize, 0x11111111u, 0x22222222u, 0x33333333u, 0x44444444u, HeaderSize, end, current, oldest, EofSize })
                _Writer.Write(v);
            _Writer.Flush();
        }

        static void WriteRecord(BinaryWriter w, EventLogEntry e)
        {
            byte[] names = Encoding.Unicode.GetBytes(e.Source + "\0" + e.Computer + "\0");
            List<string> strings = e.StringsList;
            byte[] text = Encoding.Unicode.GetBytes(strings.Count == 0 ? "" : string.Join("\0", strings.ToArray()) + "\0");
            byte[] data = e.Data ?? new byte[0];
            // the SID would start on a 4-byte boundary; with none, the strings start there
            uint sid_offset = (RecordFixedSize + (uint)names.Length + 3) & ~3u;
            uint data_offset = sid_offset + (uint)text.Length;
            uint length = (data_offset + (uint)data.Length + 3 & ~3u) + 4;
            uint time = (uint)(e.Date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

            w.Write(length);
            w.Write(Signature);
            w.Write((uint)e.Index);
            w.Write(time);
            w.Write(time);
            w.Write((uint)e.InstanceID);
            w.Write((ushort)e.EventType);
            w.Write((ushort)strings.Count);
            w.Write((ushort)e.Category);
            w.Write((ushort)0);
            w.Write(0u);
            w.Write(sid_offset);
            w.Write(0u);
            w.Write(sid_offset);
            w.Write((uint)data.Length);
            w.Write(data_offset);
            w.Write(names);
            w.Write(new byte[sid_offset - RecordFixedSize - names.Length]);
            w.Write(text);
            w.Write(data);
            w.Write(new byte[length - 4 - data_offset - data.Length]);
            w.Write(length);
        }

        public void Dispose()
        {
            _Writer.Flush();
        }
    }
}
