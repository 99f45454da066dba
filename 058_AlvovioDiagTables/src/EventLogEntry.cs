/*
 * Turns one System.Diagnostics event log record into a row of EventLogTbl, with each FieldProperty
 * attribute binding a property to one or two columns. The constructor copies the record's fields
 * and derives EventID, Category and a packed UID. For Service Control Manager messages in the
 * System log that contain "%%", it replaces the trailing error number with its Win32 text, which
 * is cached in a static dictionary shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ComponentModel = System.ComponentModel;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public class EventLogEntry
		: TableRow<EventLogEntry,EventLogTbl>
	{
		/// <summary>
		/// Win32 message text keyed by error code, filled on first use and kept for the life of the
		/// process.
		/// </summary>
		static readonly Dictionary<int,String> _WinErrors
			= new Dictionary<int,string>();

		/// <summary>
		/// Splits on "%%" and drops empty pieces. For example, "Failed with %%1053" gives "Failed
		/// with " and "1053", and the result becomes "Failed with " + text + ". (0x0000041D)".
		/// </summary>
		string GetWin32Message()
		{
			String[] bits = Message.Split(new String[] { "%%" }, StringSplitOptions.RemoveEmptyEntries);
			// A message with no marker, with text after the number, or with several markers does
			// not give exactly two pieces and is returned as it is; "%%1053" alone gives only one
			// piece.
			if (bits.Length != 2)
			{
				return Message;
			}
			try
			{
				int error;
				// A tail that is not an integer skips the rewrite and falls through to the final
				// return.
				if (int.TryParse(bits[1], out error))
				{
					string text;
					if (!_WinErrors.TryGetValue(error, out text))
					{
						var win32 = new ComponentModel.Win32Exception(error);
						text = win32.Message;
						_WinErrors.Add(error, text);
					}
					// X8 pads the hex code to eight digits, so 1053 prints as 0000041D.
					return String.Format("{0}{1}. (0x{2:X8})", bits[0], text, error);
				}
			}
			catch
			{
			}
			// A failure anywhere in the lookup is swallowed, and the untouched message is
			// returned.
			return Message;
		}

		public EventLogEntry() { }

		public EventLogEntry(System.Diagnostics.EventLogEntry entry, string log_name)
		{
			LogName = log_name;
			Index = entry.Index;
			EventType = entry.EntryType;
			Source = entry.Source;
			Computer = entry.MachineName;
			User = entry.UserName;
			// Trimmed before the "%%" test and split below, so leading and trailing whitespace
			// never ends up in a piece.
			Message = entry.Message.Trim();
			InstanceID = entry.InstanceId;
			// Keeps only the low 16 bits. For example, InstanceId 0x40001B58 gives EventID 0x1B58,
			// which is 7000.
			EventID = entry.InstanceId & 0xFFFF;
			Date = entry.TimeGenerated;
			Strings = CSVWriter.ToCSV(entry.ReplacementStrings, false);
			Data = entry.Data;
			// The cast to ushort turns a negative CategoryNumber such as -1 into 65535 before it
			// is stored in the int property.
			Category = (ushort) entry.CategoryNumber;
			// The log name's hash fills the high 32 bits and Index the low 32 bits. The uint cast
			// stops a sign extension from overwriting the high half; for example, hash 5 and index
			// 7 give 21474836487.
			UID = (((long)(LogName).GetHashCode()) << 32) | ((uint)Index);

			// Runs after Message has been trimmed, and only for this one log and source pair.
			if (log_name == "System" &&
				Source == "Service Control Manager" &&
				Message.Contains("%%"))
			{
				Message = GetWin32Message();
			}
		}

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.UID_LTH)]
		public long UID { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.LogName_LTH)]
		public string LogName { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.Index_LTH)]
		public Int32 Index { get; set; }

		/// <summary>
		/// The one EventType value feeds two columns: the indexed int EventTypeI and the text
		/// EventType_LTHD.
		/// </summary>
		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.EventTypeI, EventLogTbl.Fields.EventType_LTHD)]
		public EventLogEntryType EventType { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.Source_LTH)]
		public String Source { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.Computer_LTH)]
		public String Computer { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.User_LTH)]
		public string User { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.Message_LTH)]
		public String Message { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.InstanceID_LTH)]
		public Int64 InstanceID { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.EventID_LTH)]
		public Int64 EventID { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.Date_LTH)]
		public DateTime Date { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.CategoryI)]
		public int Category { get; set; }

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.Strings)]
		public String Strings { get; set; }

		/// <summary>
		/// Parses the CSV in Strings again on every access. A null or empty Strings yields a new
		/// empty list, not null.
		/// </summary>
		public List<String> StringsList
		{
			get { return (!String.IsNullOrEmpty(Strings)) ? CSVReader.ParseRow(Strings, '"') : new List<String>(); }
		}

		[FieldProperty(typeof(EventLogTbl), EventLogTbl.Fields.Data)]
		public byte[] Data { get; set; }
	}
}
