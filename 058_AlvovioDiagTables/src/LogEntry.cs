/*
 * Represents one row of LogEntryTbl, mapped column by column through FieldProperty attributes, and
 * loads every entry of a given log type. Constructors either flatten a list of field values into
 * the single Fields column as CSV or leave all columns blank.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables {
    public class LogEntry : Framework.TableRow<LogEntry,LogEntryTbl> {
        [Framework.FieldProperty(typeof(LogEntryTbl), LogEntryTbl.Fields.Timestamp_LTH)]
        public DateTime Timestamp { get; set; }

        [Framework.FieldProperty(typeof(LogEntryTbl), LogEntryTbl.Fields.LogType_LTHD)]
        public string LogType { get; set; }

        [Framework.FieldProperty(typeof(LogEntryTbl), LogEntryTbl.Fields.Severity_LTHD)]
        public string Severity { get; set; }

        [Framework.FieldProperty(typeof(LogEntryTbl), LogEntryTbl.Fields.Description_LTH)]
        public string Description { get; set; }

        [Framework.FieldProperty(typeof(LogEntryTbl), LogEntryTbl.Fields.Fields_LTH)]
        public string Fields { get; set; }

        public LogEntry(DateTime timestamp, string log_type,ICollection<string> field_values) {
            this.Timestamp = timestamp;
            this.LogType = log_type;
            this.Severity = "";
            this.Description = "";
            this.Fields = CSVWriter.ToCSV(field_values, false);
        }
        /// <summary>
        /// The cast makes the call bind to the ICollection&lt;string&gt; constructor; without it
        /// the array argument would select this params overload again and recurse without end.
        /// </summary>
        public LogEntry( DateTime timestamp, string log_type,params string[] field_values) : this( timestamp,log_type,(ICollection<string>)field_values) { }

        /// <summary>
        /// Starts every property at DateTime.MinValue or an empty string, so no property is null.
        /// </summary>
        public LogEntry() {
            this.Timestamp = DateTime.MinValue;
            this.LogType = "";
            this.Severity = "";
            this.Description = "";
            this.Fields = "";
        }

        /// <summary>
        /// Filters on LogType_LTHD equality and passes that condition to the inherited LookupList
        /// overload that takes a SqlWhere.
        /// </summary>
        public static ICollection<LogEntry> LookupList(Framework.Db db, string log_type) {
            return LogEntry.LookupList(db, new Framework.SqlWhere().And( LogEntryTbl.LogType_LTHD, SqlWhere.Operator.Equal, log_type));
        }
    };
}
