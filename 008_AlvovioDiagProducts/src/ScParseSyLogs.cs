/*
 * After the base class collects the text files, parses each collected log into entries in the
 * database. Each file is read as plain text and opened as a SyLog. The first file with a given log
 * name registers a log type and a view under the parsed-logs tree, and every entry of every file
 * is written. Progress advances one step per collected item.
 */
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Tables.TextFileTransform;
using static Alvovio.Diag.Products.EPClientLog;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Products
{
    public class ScParseSyLogs :  ScTextFiles
    {
        protected override void PostCollect(IFileInfoCollector collector)
        {
            base.PostCollect(collector);

            int totalSteps = ItemUIDs.Count;
            ResetProgress(Help.ProgressModeType.Bar, new Help.LtStringEx("ParseSepClientLogs_LT"), totalSteps);

            foreach (long uid in ItemUIDs)
            {
                IncrementProgress();
                ParseLogFile(uid);
            }
        }

        /// <summary>
        /// Looking the type up by name means registration happens once per log name, so later files
        /// of the same type only add entries.
        /// </summary>
        private void RegisterLogType(SyLog log)
        {
            // Make sure the log type is not already registered
            if (null == LogType.Lookup(Db, log.LogName))
            {
                // Register the log type
                new LogType(log.LogName, log.ColumnsList).Write(Db);

                // Add a unique view of the log based on ScLogView motif
                new ScLogView(log.LogName, new ObjectName(), @"DataByApplication_LT\Alvovio_LT\EPClient_LT\ParsedLogs_LT\" + log.LogName).Write(Db);
            }
        }

        /// <summary>
        /// Items with uid 0, with empty data, or with content SyLog cannot open are skipped. An
        /// exception abandons only the current file, so the other files are still parsed.
        /// </summary>
        private void ParseLogFile(long uid)
        {
            try
            {
                if (uid != 0)
                {
                    Transform? transform;
                    Blob blob = TextFileCollector.GetFileData(Db, uid, out transform, FormatType.Plaintext);

                    if (null != blob && null != blob.data && blob.data.Length > 0)
                    {
                        SyLog log = SyLog.OpenLog(blob.data);

                        if (null != log)
                        {
                            RegisterLogType(log);

                            foreach (LogEntry entry in log)
                            {
                                entry.Write(Db);
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
