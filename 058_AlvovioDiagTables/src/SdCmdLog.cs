/*
 * Defines a row of SdCmdLogTbl: a log entry tied to a command row by CmdIdFk, with a time, an
 * entry type, text and a source. Every constructor path reaches the parameterless one, which
 * stamps Time with the local clock. CmdLogEntry adds shortcuts that leave CmdIdFk at 0.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class SdCmdLog : TableRow<SdCmdLog, SdCmdLogTbl>
    {
        #region Fields

        [FieldPropertyAttribute(typeof(SdCmdLogTbl), SdCmdLogTbl.Fields.CmdIdFk)]
        public long CmdIdFk { get; set; }

        [FieldPropertyAttribute(typeof(SdCmdLogTbl), SdCmdLogTbl.Fields.Time_LTH)]
        public DateTime Time { get; set; }

        /// <summary>
        /// Maps this one enum property to both the EntryTypeI and EntryType_LTH columns.
        /// </summary>
        [FieldPropertyAttribute(typeof(SdCmdLogTbl), SdCmdLogTbl.Fields.EntryTypeI, SdCmdLogTbl.Fields.EntryType_LTH)]
        public SdCmdLogTbl.EntryType EntryType { get; set; }

        [FieldPropertyAttribute(typeof(SdCmdLogTbl), SdCmdLogTbl.Fields.Entry_LTH)]
        public string Entry { get; set; }

        [FieldPropertyAttribute(typeof(SdCmdLogTbl), SdCmdLogTbl.Fields.Source_LTH)]
        public ObjectName Source { get; set; }

        #endregion Fields

        #region Constructors
        public SdCmdLog ()
        {
            Time = DateTime.Now;
        }

        /// <summary>
        /// Passes 0 as the command id, so CmdIdFk is 0 for entries built this way.
        /// </summary>
        public SdCmdLog (ObjectName source, SdCmdLogTbl.EntryType entryType, string entry) : this(0, source, entryType, entry)
        { }

        public SdCmdLog(long cmdIdFk, ObjectName source, SdCmdLogTbl.EntryType entryType, string entry)
            : this()
        {
            this.CmdIdFk = cmdIdFk;
            this.Source = source;
            this.EntryType = entryType;
            this.Entry = entry;
        }
        #endregion Constructors


    }

    public class CmdLogEntry : SdCmdLog
    {
        public CmdLogEntry(object source, SdCmdLogTbl.EntryType type, string message)
            : this(new ObjectName(source), type, message)
        {
        }

        /// <summary>
        /// This constructor has no explicit initializer, so it implicitly runs SdCmdLog(), and Time
        /// is still set to DateTime.Now.
        /// </summary>
        public CmdLogEntry(ObjectName source, SdCmdLogTbl.EntryType type, string message)
        {
            this.Source = source;
            this.EntryType = type;
            this.Entry = message;
        }
    }
}
