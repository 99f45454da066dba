using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.Security;
using System.Windows.Markup;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Items written directly inside the element in XAML go into ScFileFromConfigFileItems.
    /// </summary>
    [ContentProperty("ScFileFromConfigFileItems")]
    public class ScFileFromConfigFile : Collector
    {
        public List<ScFileFromConfigFileItem> ScFileFromConfigFileItems { get; set; }

        public ScFileFromConfigFile()
        {
            ScFileFromConfigFileItems = new List<ScFileFromConfigFileItem>();
        }

        /// <summary>
        /// Runs every item in order. The result is the status of the last item that did not return
        /// NS; an item that finds nothing leaves the status unchanged.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.NS;
            SdCmdTbl.Status temp_status = SdCmdTbl.Status.NS;

            foreach (ScFileFromConfigFileItem item in ScFileFromConfigFileItems)
            {
                temp_status = SdCmdTbl.Status.NS;
                // One failing item does not stop the rest, because ParseAndCollect reports its own
                // exceptions and returns a status.
                temp_status = ParseAndCollect(item);

                if (temp_status != SdCmdTbl.Status.NS)
                    status = temp_status;
            }

            return status;
        }

        /// <summary>
        /// Gets an expanded file path for given log
        /// </summary>
        /// <param name="inConfigItem"> Log information </param>
        /// <param name="expandedPath"> Stores expaned path of the log </param>
        /// <returns> true, if file found; false, otherwise </returns>
        public bool ParseLogPath(ScFileFromConfigFileItem inConfigItem, out string expandedPath)
        {
            // On failure expandedPath still holds the expanded path that was tried, or an empty
            // string if expansion threw.
            if (!DoesExpandedConfigFileExist(inConfigItem.ConfigFile, inConfigItem.ExpandBy, out expandedPath)) return false;

            // Can give an empty string when the config file has no matching line or cannot be
            // read, even though the method returns true.
            expandedPath = GetLogFilePath(expandedPath, inConfigItem.ParseString);
            return true;
        }

        SdCmdTbl.Status ParseAndCollect(ScFileFromConfigFileItem inConfigItem)
        {
            string configFilePath = string.Empty;
            // A missing config file counts as nothing to collect (NS), not as an error.
            if (!DoesExpandedConfigFileExist(inConfigItem.ConfigFile, inConfigItem.ExpandBy, out configFilePath)) return SdCmdTbl.Status.NS;

            string logFile = GetLogFilePath(configFilePath, inConfigItem.ParseString);
            if (!string.IsNullOrEmpty(logFile))
                return CollectFile(logFile, inConfigItem);

            return SdCmdTbl.Status.NS;
        }

        /// <summary>
        /// Only SDBZ and TXT destinations are handled; any other destination returns ERROR without
        /// collecting.
        /// </summary>
        SdCmdTbl.Status CollectFile(string logFile, ScFileFromConfigFileItem inConfigItem)
        {
            if (inConfigItem.FileDestination == ScExternalCmd.CollectionDestType.SDBZ)
                return CollectAsBinary(logFile, inConfigItem);
            else if (inConfigItem.FileDestination == ScExternalCmd.CollectionDestType.SDB)
                return CollectAsText(logFile, inConfigItem);
            else
                return SdCmdTbl.Status.ERROR;
        }

        /// <summary>
        /// Returns NS on success; only an exception turns into EXCEPTION, and it is reported before
        /// returning.
        /// </summary>
        SdCmdTbl.Status CollectAsBinary(string inFile, ScFileFromConfigFileItem inConfigItem)
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.NS;

            try
            {
                // The path is already expanded and resolved, so ExpandBy is NONE to stop a second
                // expansion.
                ScBinaryFile collectLog = new ScBinaryFile()
                {
                    Path = inFile,
                    AutoError = ScriptItem.ErrorHandling.Code,
                    SystemView = inConfigItem.SystemView,
                    Name = inConfigItem.Name,
                    SizeLimit = inConfigItem.SizeLimit,
                    MostRecent = inConfigItem.MostRecent,
                    ExpandBy = ExpandBy.None,
                    DirInArchive = inConfigItem.DirInArchive
                };

                new ScBinaryFiles
                {
                    Items = { collectLog }
                }.DirectCmd(new ObjectName(this),
                    inConfigItem.Name, this);
            }
            catch (Exception e)
            {
                e.ReportTo(Help.ReportException.To.BOTH, this.Db);
                status = SdCmdTbl.Status.EXCEPTION;
            }

            return status;
        }

        /// <summary>
        /// Same as CollectAsBinary, except that a text file has no DirInArchive setting.
        /// </summary>
        SdCmdTbl.Status CollectAsText(string inFile, ScFileFromConfigFileItem inConfigItem)
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.NS;

            try
            {
                ScTextFile collectLog = new ScTextFile()
                {
                    Path = inFile,
                    AutoError = ScriptItem.ErrorHandling.Code,
                    SystemView = inConfigItem.SystemView,
                    Name = inConfigItem.Name,
                    SizeLimit = inConfigItem.SizeLimit,
                    MostRecent = inConfigItem.MostRecent,
                    ExpandBy = ExpandBy.None
                };

                new ScTextFiles
                {
                    Items = { collectLog }
                }.DirectCmd(new ObjectName(this),
                    inConfigItem.Name, this);
            }
            catch (Exception e)
            {
                e.ReportTo(Help.ReportException.To.BOTH, this.Db);
                status = SdCmdTbl.Status.EXCEPTION;
            }

            return status;
        }

        /// <summary>
        /// Registry expansion modes go through ExpandFromReg and every other mode through Expand.
        /// Any exception is reported and counts as "not present".
        /// </summary>
        bool DoesExpandedConfigFileExist(string inConfigFile, ExpandBy inExpandBy, out string ExpandedPath)
        {
            bool isPresent = false;
            string expandedPath = string.Empty;

            try
            {
                if (inExpandBy == ExpandBy.RegForFile || inExpandBy == ExpandBy.RegForFileWow6432Node)
                    expandedPath = ExpandFromReg.Value(this.Db, inExpandBy, inConfigFile);
                else
                    expandedPath = Expand.Value(this.Db, inExpandBy, inConfigFile);
                
                isPresent = File.Exists(expandedPath);
            }
            catch (Exception e)
            {
                e.ReportTo(Help.ReportException.To.BOTH, this.Db);
                isPresent = false;
            }

            ExpandedPath = expandedPath;
            return isPresent;
        }

        /// <summary>
        /// Returns the text after the first line that contains inParseString. Returns an empty
        /// string if no line matches or if reading fails.
        /// </summary>
        string GetLogFilePath(string inConfigFile, string inParseString)
        {
            string logFile = string.Empty;

            try
            {
                using (StreamReader sr = new StreamReader(inConfigFile))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // Only the line is lowercased, so inParseString must be given in lower
                        // case or it never matches.
                        if (line.ToLower().Contains(inParseString))
                        {
                            // Removes inParseString.Length characters from the start of the line,
                            // which assumes the key starts the line. For example, with key "log="
                            // the line "log=C\:\\x.log" gives "C:\x.log".
                            logFile = HandleEscapedChars(line.Remove(0, inParseString.Length));
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.ReportTo(Help.ReportException.To.BOTH, this.Db);
                logFile = string.Empty;
            }

            return logFile;
        }

        string HandleEscapedChars(string path)
        {
            // The order matters: "\:" is replaced before "\\" is collapsed.
            List<PathEscape> replaces = new List<PathEscape>() { new PathEscape(@"\:", @":"), 
                                                                 new PathEscape(@"\\", @"\") };

            StringBuilder newPath = new StringBuilder(path);
            foreach (PathEscape replace in replaces)
            {
                newPath = newPath.Replace(replace.OldValue, replace.NewValue);
            }

            return newPath.ToString();
        }
    }
}
