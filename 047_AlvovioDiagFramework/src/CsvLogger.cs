/*
 * Buffers rows built from an object's properties and appends them to a per-type CSV file in the
 * command-log directory, but only when the write-command-log command-line option is set. Add turns
 * an object into a LogCmd row with one column per header name. Write first writes the header once
 * per type name while the process runs, then appends every buffered row and clears the buffer. The
 * option cache, the directory check and the list of written headers are static, so all LogCmds
 * instances share them.
 */
using System;
using System.Collections.Generic;
using Alvovio.Help;
using System.IO;
using System.Text;

namespace Alvovio.Diag.Framework
{
    #region LogCmd
    public class LogCmd
    {
        public List<String> Columns { get; private set; }

        public LogCmd()
        {
            Columns = new List<String>();
        }
    }
    #endregion LogCmd
    #region LogCmds
    public class LogCmds
    {
        /// <summary>
        /// Null means the command-line option has not been read yet; after the first read the
        /// cached value is used.
        /// </summary>
        private static Boolean? IsWriteLogCmd = null;
        private static Boolean IsLogCmdDirPresent = false;
        /// <summary>
        /// The first time a name is seen, WriteHeader opens the file with append off, so a file
        /// left from an earlier run is replaced and starts with a fresh header.
        /// </summary>
        private static List<string> CsvHeaderWritten = new List<string>();
        private String Name;
        public List<String> CsvHeaders { get; set; }
        private Boolean IsWriteable
        {
            get
            {
                if (!IsWriteLogCmd.HasValue)
                    IsWriteLogCmd = ScGlobal.CmdLine.IsCmdLineOption(CmdLineOption.WriteCmdLog);
                return IsWriteLogCmd.Value;
            }
        }
        private List<LogCmd> CsvColumns { get; set; }

        public LogCmds(Type type, List<String> csvHeaders)
        {
            Name = type.Name;
            CsvHeaders = csvHeaders;
            CsvColumns = new List<LogCmd>();
        }

        public void Write()
        {
            if (IsWriteable)
            {
                WriteHeader();
                // Append mode, so these rows follow the header written just above.
                using (StreamWriter stringWriter = new StreamWriter(Path.Combine(ScGlobal.LogCmds, (Name + ".csv")), true, Encoding.UTF8))
                {
                    CSVWriter csvWriter = new CSVWriter(stringWriter, true) { AreAllFieldsQuoted = true };
                    foreach (var item in CsvColumns)
                    {
                        csvWriter.WriteRow(item.Columns);
                    }
                    CsvColumns.Clear();
                }
            }
        }

        public void Write(Object obj)
        {
            if (IsWriteable)
            {
                Add(obj);
                Write();
            }
        }

        public void Add(Object obj)
        {
            if (IsWriteable)
            {
                LogCmd logCmd = new LogCmd();

                foreach (String item in CsvHeaders)
                {
                    String itemVal = String.Empty;
                    try
                    {
                        // A missing property makes GetProperty return null, and a null value or a
                        // throwing getter also fails; the catch leaves the column as an empty
                        // string, so each row keeps one column per header.
                        itemVal = obj.GetType().GetProperty(item).GetValue(obj, null).ToString();
                    }
                    catch (Exception)
                    { }

                    logCmd.Columns.Add(itemVal);
                }
                CsvColumns.Add(logCmd);
            }
        }

        private void WriteHeader()
        {
            // Find returns null when the name is absent, so IsNullOrEmpty means the header for
            // this name has not been written yet.
            if (CreateLogCmdsDir() && String.IsNullOrEmpty(CsvHeaderWritten.Find(p => p.Equals(Name))))
            {
                using (StreamWriter stringWriter = new StreamWriter(Path.Combine(ScGlobal.LogCmds, (Name + ".csv")), false, Encoding.UTF8))
                {
                    CSVWriter csvWriter = new CSVWriter(stringWriter, true) { AreAllFieldsQuoted = true };
                    csvWriter.WriteRow(CsvHeaders);
                }
                CsvHeaderWritten.Add(Name);
            }
        }

        private Boolean CreateLogCmdsDir()
        {
            if (!IsLogCmdDirPresent)
            {
                if (!Directory.Exists(ScGlobal.LogCmds))
                {
                    try
                    {
                        Directory.CreateDirectory(ScGlobal.LogCmds);
                    }
                    catch (Exception)
                    { }
                }
                // Existence is checked again after the create attempt; once true it is cached,
                // while false leaves later calls to retry.
                IsLogCmdDirPresent = Directory.Exists(ScGlobal.LogCmds);
            }
            return IsLogCmdDirPresent;
        }
    }
    #endregion LogCmds
}
