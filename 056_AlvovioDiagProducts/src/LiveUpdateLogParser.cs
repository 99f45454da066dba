/*
 * Turns a session log into one table row per session. Each line of the form "<time> -> EVENT -
 * <event name> - <details>" is cut at " -> " and at '-'. A start event opens a row and stamps
 * StartTime. An end event stamps EndTime, pulls an error code and update counts out of the details
 * with regular expressions, and closes the row. Rows are built through the inherited StartNewRow,
 * SetData and EndRow calls rather than returned from ParseLine, and InsertSDBZRow writes them to
 * the table that CreateSDBZTable makes in the constructor's Db.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    class LiveUpdateLogParser : SdLogParser
    {
        private const int FieldCount = 7;
        /// <summary>
        /// Group 1 is the numeric code and group 2 is everything after the comma to the end of the
        /// text, so "return code of 5, timeout" gives "5" and "timeout".
        /// </summary>
        private const string ErrorPattern = @"return code of (\d+), (.*)";
        private const string AvailableUpdatesPattern = @"(\d+) updates available";
        private const string SuccessfulUpdatePattern = @"(\d+) were installed";
        private const string FailedUpdatePattern = @"(\d+) failed to install";
        private Db _db;

        /// <summary>
        /// Position in this list is the event number: index 0 casts to SESSION_START, index 1 to
        /// SESSION_END, and a name not in the list gives IndexOf's -1, which is SESSION_UNKNOWN.
        /// </summary>
        private List<string> _SessionEventsMap = new List<string>(new string[] {
            "SESSION START EVENT", "SESSION END SUCCESSFUL EVENT"}
        );

        public LiveUpdateLogParser(Db db, string logfile)
        {
            _db = db;
            LogFileName = logfile;

            CommentStartSeq = "//";
            IsMultiLineParse = true;
            AddToSDBZ = true;
            TableName = "LiveUpdateLogTbl";
            
            // Fields are added in the same order as the Columns values, so a Columns value cast to
            // int is the index of that field in the row SetData fills.
            AddField(new SdLogField(typeof(string), "StartTime"));
            AddField(new SdLogField(typeof(string), "EndTime"));
            AddField(new SdLogField(typeof(string), "ErrorCode"));
            AddField(new SdLogField(typeof(string), "ErrorDetails"));
            AddField(new SdLogField(typeof(Int32), "AvailableUpdates"));
            AddField(new SdLogField(typeof(Int32), "SuccessfulUpdates"));
            AddField(new SdLogField(typeof(Int32), "FailedUpdates"));
        }

        enum Columns
        {
            StartTime = 0, EndTime, ErrorCode, ErrorDetails, AvailableUpdates, SuccessfulUpdates,
            FailesUpdates
        };

        enum SessionEvents
        {
            SESSION_UNKNOWN = -1, SESSION_START = 0, SESSION_END   /* the session event can be started or ended*/
        };

        /// <summary>
        /// Returns null on every path; a recognized event changes the current row as a side effect
        /// instead. Example: "T -&gt; EVENT - SESSION START EVENT" gives datestr "T" and the pieces
        /// "EVENT " and " SESSION START EVENT".
        /// </summary>
        public override string[] ParseLine(string line)
        {
            int CloseBracket = line.IndexOf(" -> ");
            // An index of 0 means the line starts with the marker and has no time text, so it is
            // rejected along with lines that lack the marker (-1).
            if (CloseBracket <= 0)
                return null;
            string datestr = line.Substring(0, CloseBracket);
            string strbrokenup = line.Substring(CloseBracket + 4);

            // RemoveEmptyEntries drops empty runs such as those from "--"; a '-' inside the
            // details also splits them, and only the third piece is passed on.
            string[] splitbrokenup = strbrokenup.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

            if (splitbrokenup == null || splitbrokenup.Length <= 1)
                return null;
            if (!splitbrokenup[0].StartsWith("EVENT"))
                return null;    // Not interested

            // The name is trimmed because the pieces keep the spaces around each '-'.
            SessionEvents se = (SessionEvents)_SessionEventsMap.IndexOf(splitbrokenup[1].Trim());
            switch (se)
            {
                case SessionEvents.SESSION_START:
                  ProcessSessionStart(datestr, splitbrokenup.Length > 2 ? splitbrokenup[2] : string.Empty);
                  break;
                case SessionEvents.SESSION_END:
                  ProcessSessionEnd(datestr, splitbrokenup.Length > 2 ? splitbrokenup[2] : string.Empty);
                  break;
                default:
                  return null;
            }
            return null;
        }

        /// <summary>
        /// Creates the table from the LiveupdateLogTbl definition, then runs each extra statement
        /// returned through stringTransforms, after the table exists. Any exception from either
        /// step is swallowed and reported as false.
        /// </summary>
        public override bool CreateSDBZTable()
        {
            List<string> stringTransforms = new List<string>();
            try
            {
                LiveupdateLogTbl tbl = new LiveupdateLogTbl();
                string sql = CreateTable.Sql(tbl, out stringTransforms);
                Sql.ExecuteNonScalar(_db, sql);
                foreach (string s in stringTransforms)
                {
                    Sql.ExecuteNonScalar(_db, s);
                }
                return true;
            }
            catch (Exception ) { }
            return false;
        }

        /// <summary>
        /// Reads the seven row values by Columns index and inserts each as text, with the integer
        /// counts converted by ToString.
        /// </summary>
        public override bool InsertSDBZRow(object[] RowData)
        {
            Sql sql = new Sql(_db, LiveupdateLogTbl.ToString());
            sql.AddField(LiveupdateLogTbl.StartTime_LTH, RowData[(int)Columns.StartTime].ToString());
            sql.AddField(LiveupdateLogTbl.EndTime_LTH, RowData[(int)Columns.EndTime].ToString());
            sql.AddField(LiveupdateLogTbl.ErrorCode_LTH, RowData[(int)Columns.ErrorCode].ToString());
            sql.AddField(LiveupdateLogTbl.ErrorDetails_LTH, RowData[(int)Columns.ErrorDetails].ToString());
            sql.AddField(LiveupdateLogTbl.AvailableUpdates_LTH, RowData[(int)Columns.AvailableUpdates].ToString());
            sql.AddField(LiveupdateLogTbl.SuccessfulUpdates_LTH, RowData[(int)Columns.SuccessfulUpdates].ToString());
            sql.AddField(LiveupdateLogTbl.FailesUpdates_LTH, RowData[(int)Columns.FailesUpdates].ToString());
            sql.Insert();
            return true;
        }

        private void ProcessSessionStart(string datestr, string value)
        {
            StartNewRow(false);
            SetData((int)Columns.StartTime, datestr);
        }
        
        /// <summary>
        /// EndTime and both parsers fill their columns before EndRow closes the row; calling EndRow
        /// first would close it without them.
        /// </summary>
        private void ProcessSessionEnd(string datestr, string value)
        {
            SetData((int)Columns.EndTime, datestr);
            ParseErrorInformation(value);
            ParseUpdateInformation(value);
            EndRow();
        }

        /// <summary>
        /// Only the first match is used; with no match, or if the regex throws, ErrorCode and
        /// ErrorDetails stay unset.
        /// </summary>
        private void ParseErrorInformation(string input)
        {
            try
            {
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(ErrorPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection matches = re.Matches(input);

                //verify the matches
                if (matches.Count >= 1 && matches[0].Groups.Count >= 3)
                {
                    SetData((int)Columns.ErrorCode, matches[0].Groups[1].Value);
                    SetData((int)Columns.ErrorDetails, matches[0].Groups[2].Value);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Each pattern is tried on the same details text and sets its column from its first match
        /// only, so "12 updates available, 10 were installed, 2 failed to install" gives 12, 10 and
        /// 2. One try covers all three, so a digit run too large for Int32 makes Parse throw and
        /// the patterns after it are skipped.
        /// </summary>
        private void ParseUpdateInformation(string input)
        {
            try
            {
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(AvailableUpdatesPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection matches = re.Matches(input);

                //verify the matches
                if (matches.Count >= 1 && matches[0].Groups.Count >= 2)
                {
                    SetData((int)Columns.AvailableUpdates, Int32.Parse(matches[0].Groups[1].Value));
                }

                re = new System.Text.RegularExpressions.Regex(SuccessfulUpdatePattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                matches = re.Matches(input);

                //verify the matches
                if (matches.Count >= 1 && matches[0].Groups.Count >= 2 && matches[0].Groups.Count >= 2)
                {
                    SetData((int)Columns.SuccessfulUpdates, Int32.Parse(matches[0].Groups[1].Value));
                }

                re = new System.Text.RegularExpressions.Regex(FailedUpdatePattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                matches = re.Matches(input);

                //verify the matches
                if (matches.Count >= 1 && matches[0].Groups.Count >= 2 && matches[0].Groups.Count >= 2)
                {
                    SetData((int)Columns.FailesUpdates, Int32.Parse(matches[0].Groups[1].Value));
                }
            }
            catch (Exception) { }

        }
    }
}
