/*
 * Turns one line of a backup-process log into seven string columns, by position TimeStamp,
 * AMPMStamp, EventID, Severity, Module, Category and Value, matching the fields the constructors
 * register. ParseLine picks one of three line parsers by the log folder name given to the
 * constructor, compared without case. Each parser reads the leading time, takes the message after
 * the first tag such as "<2>", and splits it into module, category and value on "::" and ":". The
 * parsers differ in which tokens land in which column and in how many colons they split on. A line
 * that fails to parse yields null columns instead of an exception.
 */
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products
{
    internal class NetworkConnectionLogParser : SdLogParser
    {
        /// <summary>
        /// Must equal the number of AddField calls, since every parser returns an array of this
        /// length and writes indexes 0 to 6.
        /// </summary>
        private const int FieldCount = 7;
        /// <summary>
        /// Starts empty so ParseLine can lower-case it after the one-argument constructor, which
        /// leaves it empty, so no case matches and every line comes back as nulls. A null passed to
        /// the two-argument constructor makes ParseLine throw, outside any catch.
        /// </summary>
        private string LogFolderName = string.Empty;
        /// <summary>
        /// Registers the columns in the order the parsers fill them, so field order and array index
        /// must stay in step.
        /// </summary>
        public NetworkConnectionLogParser(string logfile)
        {
            LogFileName = logfile;
            AddField(new SdLogField(typeof(TimeSpan), "TimeStamp"));
            AddField(new SdLogField(typeof(string), "AMPMStamp"));
            AddField(new SdLogField(typeof(string), "EventID"));
            AddField(new SdLogField(typeof(string), "Severity"));
            AddField(new SdLogField(typeof(string), "Module"));
            AddField(new SdLogField(typeof(string), "Category"));
            AddField(new SdLogField(typeof(string), "Value"));
        }

        /// <summary>
        /// Same columns as the other constructor, plus the folder name that chooses the line format
        /// in ParseLine.
        /// </summary>
        public NetworkConnectionLogParser(string logfile,string logFolder)
        {
            LogFileName = logfile;
            AddField(new SdLogField(typeof(TimeSpan), "TimeStamp"));
            AddField(new SdLogField(typeof(string), "AMPMStamp"));
            AddField(new SdLogField(typeof(string), "EventID"));
            AddField(new SdLogField(typeof(string), "Severity"));
            AddField(new SdLogField(typeof(string), "Module"));
            AddField(new SdLogField(typeof(string), "Category"));
            AddField(new SdLogField(typeof(string), "Value"));
            LogFolderName = logFolder;
        }

        /// <summary>
        /// Returns a FieldCount-long array for every line, and folder names other than bpbkar,
        /// bpbrm and bptm give an array of nulls.
        /// </summary>
        public override string[] ParseLine(string line)
        {
            string[] logline = new string[FieldCount];
            switch (LogFolderName.ToLower())
            {
                case "bpbkar":
                   logline =  ParseBpbkarLine(line);
                   break;
                case "bpbrm":
                   logline = ParseBpbrmline(line);
                   break;
                case "bptm":
                   logline =  ParseBptmline(line);
                   break;
            }
            return logline;
         }

      
        #region
	    /// <summary>
	    /// For the sample below the space split gives words[1] = "[3880]", words[2] = "&lt;2&gt;"
	    /// and words[3] = "TransporterRemote::ConnectToRemote:", which go to columns 1, 2 and 3.
	    /// TimeStamp becomes "03:14:16.0690000", the default TimeSpan text.
	    /// </summary>
	    private string[] ParseBpbkarLine(string line)
		{
            string[] logline = new string[FieldCount];
            // 03:14:16.069 [3880] <2> TransporterRemote::ConnectToRemote: localhost.localdomain: started
           
            //Split the line
            try
            {
                // Reading past the end of words, as on a line with fewer than four tokens, throws
                // into the catch and leaves logline all null.
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                string time = words[0].ToString();
                TimeSpan LogTime;
                // A first token that is not a time ends parsing here with every column null.
                bool IsValidDateTime = System.TimeSpan.TryParse(time, out LogTime);
                if (IsValidDateTime == false)
                {
                    return logline;
                }

                //03:14:16.069
                string AMPMStamp = words[1].ToString().Replace(":", string.Empty);
                //[3880]
                string EventId = words[2].ToString();
                //<2>
                string Severity = words[3].ToString();

                string[] value;
                string[] valsplit;
                string[] module;

                //bpbkar process
                value = new string[101];
                // Builds the delimiters "<0>" to "<100>", so valsplit[0] is the text before the
                // tag and valsplit[1] the message after it. A further tag inside the message cuts
                // valsplit[1] short, and a line with no tag has no valsplit[1] and falls into the
                // catch.
                for (int loop = 0; loop <= 100; loop++)
                {
                    value[loop] = "<" + loop.ToString() + ">";
                }
                valsplit = line.Split(value, StringSplitOptions.RemoveEmptyEntries);


                string strval = valsplit[1].ToString();
                // For the sample this gives " TransporterRemote" and "ConnectToRemote:
                // localhost.localdomain: started", each trimmed below.
                module = strval.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

                // Moves a 12-hour time to 24-hour form when the stamp holds AM or PM in any case:
                // 03:14 with PM becomes 15:14, and 12:05 with AM becomes 00:05. A stamp with
                // neither leaves the time as read.
                if (AMPMStamp.ToUpper().Contains("PM") && LogTime.Hours < 12)
                {
                    LogTime = LogTime.Add(new System.TimeSpan(12, 0, 0));
                }
                else if (AMPMStamp.ToUpper().Contains("AM") && LogTime.Hours == 12)
                {
                    LogTime = LogTime.Subtract(new System.TimeSpan(12, 0, 0));
                }

                logline[0] = LogTime.ToString();
                logline[1] = AMPMStamp;
                logline[2] = EventId;
                logline[3] = Severity;

                // With no "::", text before the first colon is Module and the next piece is Value;
                // Category stays null and anything after a second colon is dropped.
                if (module.Length == 1)
                {
                    string[] modvals = module[0].Trim().Split(':');
                    if (modvals.Length > 0)
                        logline[4] = modvals[0].ToString().Trim();
                    if (modvals.Length > 1)
                        logline[6] = modvals[1].ToString().Trim();
                }

                // Text before "::" is Module. After it, the first colon splits Category from
                // Value, and any later colons stay in Value, e.g. "localhost.localdomain: started".
                if (module.Length > 1)
                {
                    logline[4] = module[0].ToString().Trim();
                    string[] modvals = module[1].Trim().Split(new char[] { ':' }, 2);
                    if (modvals.Length > 0)
                        logline[5] = modvals[0].Trim();
                    if (modvals.Length > 1)
                        logline[6] = modvals[1].Trim();
                }
            }
            catch
            {

            }
            // Returns whatever columns were set before any exception, and the empty catch gives no
            // other sign of failure.
            return logline;
		}
#endregion

        #region
	    /// <summary>
	    /// Fills columns differently from the bpbkar parser: column 1 is empty, column 2 gets
	    /// words[1] with colons removed, column 3 gets words[2], and no AM/PM change is made.
	    /// </summary>
	    private string[] ParseBpbrmline(string line)
        {
            string[] logline = new string[FieldCount];
            //03:13:58.703 [0] <2> put_long: network write() error - file : socket_io.c; line : 760
            //Split the line
            try
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                string time = words[0].ToString();
                TimeSpan LogTime;
                bool IsValidDateTime = System.TimeSpan.TryParse(time, out LogTime);
                if (IsValidDateTime == false)
                {
                    return logline;
                }

                //03:14:16.069
                string AMPMStamp = words[1].ToString().Replace(":", string.Empty);
                //[3880]
                string EventId = words[2].ToString();

                string[] value;
                string[] valsplit;
                string[] module;

                //bpbrm process
                value = new string[101];
                for (int loop = 0; loop <= 100; loop++)
                {
                    value[loop] = "<" + loop.ToString() + ">";
                }
                valsplit = line.Split(value, StringSplitOptions.RemoveEmptyEntries);

                string strval = valsplit[1].ToString();
                module = strval.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

                logline[0] = LogTime.ToString();
                logline[1] = string.Empty;
                logline[2] = AMPMStamp;
                logline[3] = EventId;

                // With no "::", the first three colon pieces become Module, Category and Value.
                // The sample gives Module "put_long", Category "network write() error - file" and
                // Value "socket_io.c; line", and the trailing "760" is dropped; BpbrmLC tests that
                // Module and Category.
                if (module.Length == 1)
                {
                    string[] modvals = module[0].Trim().Split(':');
                    if (modvals.Length > 0)
                        logline[4] = modvals[0].ToString().Trim();
                    if (modvals.Length > 1)
                        logline[5] = modvals[1].ToString().Trim();
                    if (modvals.Length > 2)
                        logline[6] = modvals[2].ToString().Trim();
                }

                if (module.Length > 1)
                {
                    logline[4] = module[0].ToString().Trim();
                    // Unlike the bpbkar parser this splits on every colon, so Value ends at the
                    // next colon in the message.
                    string[] modvals = module[1].Trim().Split(':');
                    if (modvals.Length > 0)
                        logline[5] = modvals[0].Trim();
                    if (modvals.Length > 1)
                        logline[6] = modvals[1].Trim();
                }
            }
            catch
            {

            }
            return logline;
        }
#endregion

        #region
	    /// <summary>
	    /// Same layout as the bpbrm parser, except a line without "::" gets an empty Category
	    /// instead of its second colon piece. The sample gives Module "ConnectToServerInterface",
	    /// Category "OpenPort" and Value "failed to connect to messageserver, retrying (1/360)",
	    /// which BptmLC tests.
	    /// </summary>
	    private string[] ParseBptmline(string line)
		{
            //03:14:29.469 [3880] <4> ConnectToServerInterface::OpenPort: failed to connect to messageserver, retrying (1/360)
            string[] logline = new string[FieldCount];
            //Split the line
            try
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                string time = words[0].ToString();
                TimeSpan LogTime;
                bool IsValidDateTime = System.TimeSpan.TryParse(time, out LogTime);
                if (IsValidDateTime == false)
                {
                    return logline;
                }

                //03:14:16.069
                string AMPMStamp = words[1].ToString().Replace(":", string.Empty);
                //[3880]
                string EventId = words[2].ToString();

                string[] value;
                string[] valsplit;
                string[] module;

                //bptm process
                value = new string[101];
                for (int loop = 0; loop <= 100; loop++)
                {
                    value[loop] = "<" + loop.ToString() + ">";
                }
                valsplit = line.Split(value, StringSplitOptions.RemoveEmptyEntries);

                string strval = valsplit[1].ToString();
                module = strval.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);

                logline[0] = LogTime.ToString();
                logline[1] = string.Empty;
                logline[2] = AMPMStamp;
                logline[3] = EventId;

                if (module.Length == 1)
                {
                    string[] modvals = module[0].Trim().Split(':');
                    if (modvals.Length > 0)
                        logline[4] = modvals[0].ToString().Trim();
                    // Category is set empty here, not left null as in the other parsers' matching
                    // branch.
                    logline[5] = string.Empty;
                    if (modvals.Length > 1)
                        logline[6] = modvals[1].ToString().Trim();
                }

                if (module.Length > 1)
                {
                    logline[4] = module[0].ToString().Trim();
                    string[] modvals = module[1].Trim().Split(':');
                    if (modvals.Length > 0)
                        logline[5] = modvals[0].Trim();
                    if (modvals.Length > 1)
                        logline[6] = modvals[1].Trim();
                }
            }
            catch
            {

            }
            // Columns set before an exception are kept, and the empty catch hides the failure from
            // ParseLine.
            return logline;
		}
#endregion

    }
}
