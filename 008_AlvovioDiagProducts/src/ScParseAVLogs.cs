using System;
using System.Text;
using System.Collections.Generic;

using Alvovio.Diag.Tables;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using static Alvovio.Diag.Tables.TextFileTransform;
using Alvovio.Diag.Database;
using Alvovio.Diag.Os;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// After the av logs are collected, ScParseAVLogs is used to parse the av logs.
    /// Since the data collection engine cannot execute commands yet this collector class is required to
    /// correctly parse the logs.
    /// 
    /// This collector parses the following types of logs:
    /// AttackInformation
    /// ClientUserInterface
    /// EmailAVAdminInfo
    /// </summary>
    public class ScParseAVLogs : ScTextFiles
    {
        /// <summary>
        /// The base must run first so that ItemUIDs and the table rows exist before parsing.
        /// </summary>
        protected override void PostCollect(IFileInfoCollector collector)
        {
            // Call the base version which sets up table rows and views
            base.PostCollect(collector);

            // Create a log type for the AV logs
            string AVLogTypeName = "EPClient_AVLogs_LT";
            var logType = Tables.LogType.Lookup(base.Db, AVLogTypeName);
            if (logType == null)
            {
                // The log type is created only once; later runs reuse the existing row.
                new Tables.LogType(AVLogTypeName, EPClientLog.AV.GetColumnsList()).Write(Db);
            }

            // Create a view and transform for the AV logs
            new ScLogView(AVLogTypeName, new ObjectName(), "DataByApplication_LT\\Alvovio_LT\\EPClient_LT\\ParsedLogs_LT\\" + AVLogTypeName).Write(Db);

            // for each data file, parse out the lines on this thread
            int count = ItemUIDs.Count;
            ResetProgress(ProgressModeType.Parse, "ParseAvLogs_LT", count);

            // Parse the av logs
            foreach (long uid in ItemUIDs)
            {
                IncrementProgress();
                ParseLogFile(uid);
            }
        }

        private void ParseLogFile(long uid)
        {
            try
            {
                // A uid of 0 is skipped.
                if (uid == 0)
                {
                    return;
                }

                Transform? savedTform;
                Blob blob = TextFileCollector.GetFileData(Db, uid, out savedTform, FormatType.Normalized);
                string logfilestr;
                // Files with unknown encoding or that cannot be turned into text are skipped
                // without a row; any exception also drops only that one file.
                if (blob != null && blob.Encoding != Blob.EncodingType.Unknown && blob.TryToString(out logfilestr))
                {
                    ParseLogLines(logfilestr);
                }

            }
            catch
            {
            }
        }

        private void ParseLogLines(string log)
        {
            char[] sep_chars = new char[] { ('\n'), ('\r') };
            int i = 0;
            // CR and LF are each treated as a separator and empty pieces are skipped, so "a\r\nb"
            // yields "a" and "b".
            while (i >= 0 && i < log.Length)
            {
                int j = log.IndexOfAny(sep_chars, i);

                if (j < 0)
                {
                    j = log.Length;
                }

                if (j != i)
                {
                    ParseLogLine(log.Substring(i, j - i));
                }

                // When no separator is left, j is the length, so i moves past the end and the loop
                // stops.
                i = j + 1;
            }
        }

        private void ParseLogLine(string logline)
        {
            DateTime time;

            List<string> logentry = EPClientLog.AV.ParseLine(logline, out time);

            // Write the data to the database
            new Tables.LogEntry(time, "EPClient_AVLogs_LT", logentry).Write(Db);
        }

        // Used for testing
        string Expand(SortedDictionary<string, LinkedList<string>> logentry)
        {
            StringBuilder expanded = new StringBuilder(2048);

            foreach (string key in logentry.Keys)
            {
                foreach (string val in logentry[key])
                {
                    expanded.AppendDelimited(key, ", ");
                    expanded.AppendDelimited(val, "=");
                }
            }

            return expanded.ToString();
        }
    }
}
