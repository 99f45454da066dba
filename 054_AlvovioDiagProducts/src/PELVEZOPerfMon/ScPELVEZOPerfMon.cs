/*
 * Builds and runs one logman operation (import, start, stop, delete or query) against a named
 * performance data collector through the external command runner. Collect sets the executable,
 * options and output file from LogManCommand, then passes a single ScExternalCmd to StartCommand.
 * For an import, the XML path is expanded and quoted first, and GetExeOptions writes the embedded
 * XML template to that path before it formats the options. After a stop, CollectPerfMonFiles
 * queues the files under the private temp directory for binary collection. A static counter shared
 * by all instances gives each queued command its own name.
 */
using System;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Reflection;
using System.IO;

namespace Alvovio.Diag.Products.PELVEZOPerfMon
{
    public class ScPELVEZOPerfMon : ScriptItem
    {
        #region properties

        public string Product { get; private set; }

        #region variables

        public SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.Pending;

        public string ViewPath { get; set; }

        public string OutputFilename { get; set; }

        public string XMLImportFileName { get; set; }

        public string EmbeddedXMLFile { get; set; }
        /// <summary>
        /// Sets how Collect expands XMLImportFileName: the two registry-based OS-type values go
        /// through ExpandFromReg, and every other value goes through Expand.
        /// </summary>
        public ExpandBy ImportFileExpandBy { get; set; }

        /// <summary>
        /// These are defaults for the commands other than QUERY, which replaces them in Collect.
        /// Collect writes to these fields, so an instance that has run a QUERY keeps cmd.exe for
        /// any later call.
        /// </summary>
        internal string ExePath = @"%windir%\System32\";

        internal string ExeName = "LogMan.exe";

        internal string ExeOptions;

        internal bool RunUnrestricted = true;

        internal ExpandBy ExpandBy = ExpandBy.WinDir;

        internal Collector sCmd;

        public Alvovio.Diag.Os.ScExternalCmd.CollectionDestType FileDestination { get; set; }

        public string DirInArchive { get; set; }

        #endregion

        #region string format

        /// <summary>
        /// Query runs through cmd.exe because the options end in an append redirection (&gt;&gt;)
        /// that the output file name completes, which is why Collect supplies a default name when
        /// none is set.
        /// </summary>
        internal string sQuery = " /C logman query >> ";
        /// <summary>
        /// Example: CollectorName PELVEZO_PerfMon and the quoted path "C:\t\a.xml" give  import
        /// PELVEZO_PerfMon -xml "C:\t\a.xml" .
        /// </summary>
        internal string sImportFmt = " import {0} -xml {1} ";
        internal string sStartFmt = " start {0} ";
        internal string sStopFmt = " stop {0} ";
        internal string sDeleteFmt = " delete {0} ";

        #endregion

        // Command Specific
        public string CollectorName { get; set; }

        public LogManCommands LogManCommand { get; set; }

        #endregion


        #region constructor
        public ScPELVEZOPerfMon()
        {
            FileDestination = ScExternalCmd.CollectionDestType.ReportOnly;
            CollectorName = "PELVEZO_PerfMon";
            LogManCommand = LogManCommands.QUERY;
            XMLImportFileName = "";
            RunUnrestricted = true;

            DirInArchive = @"PELVEZO\Perfmon";

        }

        #endregion
		
        #region methods

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Collect(Collector scriptCmd)
        {
            // Stored so that StartCommand and CollectPerfMonFiles pass the same collector to
            // DirectCmd.
            this.sCmd = scriptCmd;
            ScExternalCmd command = new ScExternalCmd();

            // Commands other than QUERY get a single space as the output file name, which replaces
            // any value set earlier.
            if (LogManCommand == LogManCommands.QUERY)
            {
                if (String.IsNullOrEmpty(OutputFilename))
                    OutputFilename = "PELVEZO_PerfMon_Query.txt";

                this.ExeName = "cmd.exe";
                this.ExePath = @"%windir%\system32";
                this.ExpandBy = ExpandBy.WinDir;
            }
            else
                this.OutputFilename = " ";


            // Expansion has to happen before GetExeOptions, because EmbeddedXmlToXMLImportFile
            // writes the template to the expanded path.
            if (LogManCommand == LogManCommands.IMPORT)
            {
                if (ImportFileExpandBy == ExpandBy.RegKeyEqOsType32or64 ||
                    ImportFileExpandBy == ExpandBy.RegKeyEqOsType64or64)
                    XMLImportFileName = ExpandFromReg.Value(scriptCmd.Db, ImportFileExpandBy, this.XMLImportFileName, scriptCmd.RowId, new ObjectName(this));
                else
                    XMLImportFileName = Expand.Value(scriptCmd.Db, ImportFileExpandBy, this.XMLImportFileName, scriptCmd.RowId, new ObjectName(this));

                // The quotes keep a path that contains spaces as one logman argument.
                // EmbeddedXmlToXMLImportFile strips them again before it opens the file for
                // writing.
                XMLImportFileName = XMLImportFileName.Insert(0, "\"");
                XMLImportFileName += "\"";
            }

            // For IMPORT this call also writes the template file, so it must come after the path
            // expansion above.
            ExeOptions = GetExeOptions();

            command.ExeName = this.ExeName;
            command.ExePath = this.ExePath;
            command.ExpandBy = this.ExpandBy;
            command.FileDestination = this.FileDestination;
            command.ExeOptions = this.ExeOptions;
            command.OutputFilename = this.OutputFilename;
            command.RunUnrestricted = this.RunUnrestricted;
            command.DirInArchive = this.DirInArchive;

            StartCommand(command);

            // Only a stop gathers result files, and it does so after the stop command has been
            // queued.
            if (LogManCommand == LogManCommands.STOP)
            {
                CollectPerfMonFiles();
            }
        }

        /// <summary>
        /// The counter is static, so every instance shares one sequence. Each NextSerial call
        /// returns the next value, starting at 1.
        /// </summary>
        private static int serial = 0;

        private static int NextSerial() { return ++serial; }

        internal void StartCommand(ScExternalCmd Command)
        {
            ScExternalCmds cmds = new ScExternalCmds();
            cmds.Commands.Add(Command);
            // The command name is Name.Command.Serial, for example MyItem.QUERY.1 for the first
            // command in the process.
            cmds.DirectCmd(new ObjectName(this), base.Name + "." + LogManCommand.ToString() + "." + NextSerial(), this.sCmd);
        }

        internal string GetExeOptions()
        {
            string options = string.Empty;

            // Each branch replaces options. A value outside the five commands leaves the empty
            // string.
            if (LogManCommand == LogManCommands.IMPORT)
            {
                // The template is written to the import path first, so the file already exists
                // when logman runs.
                EmbeddedXmlToXMLImportFile();
                options = String.Format(this.sImportFmt, CollectorName, XMLImportFileName);
            }

            if (LogManCommand == LogManCommands.START)
            {
                options = String.Format(this.sStartFmt, CollectorName);
            }

            if (LogManCommand == LogManCommands.STOP)
            {
                options = String.Format(this.sStopFmt, CollectorName);
            }

            if (LogManCommand == LogManCommands.DELETE)
            {
                options = String.Format(this.sDeleteFmt, CollectorName);
            }

            if (LogManCommand == LogManCommands.QUERY)
            {
                options = this.sQuery;
            }


            return options;
        }
		
        internal void EmbeddedXmlToXMLImportFile()
        {
            System.Reflection.Assembly _Assembly = System.Reflection.Assembly.GetExecutingAssembly();
            StreamReader _TextStreamReader = null;
            try
            {
                // If EmbeddedXMLFile names no resource, GetManifestResourceStream yields null and
                // the StreamReader constructor throws. The exception is logged and the reader
                // stays null, so nothing is written, but the import options are still built.
                _TextStreamReader = new StreamReader(_Assembly.GetManifestResourceStream(EmbeddedXMLFile), true);
            }
            catch (Exception e)
            {
                using (Db sdb = App.Current.Sdb.OpenDb())
                {
                    new CmdLogEntry(new ObjectName(this), Tables.SdCmdLogTbl.EntryType.Error, "Exception Caught during XmlIn.Read(): " + e.ToString()).Write(sdb);
                }
            }


            String result = null;

            if (_TextStreamReader != null)
            {
                result = _TextStreamReader.ReadToEnd();
                // Each %~% placeholder in the template becomes the private temp directory, so the
                // paths inside the XML point there.
                result = result.Replace("%~%", App.Current.PrivateTempDir);
                _TextStreamReader.Close();
            }

            if (result != null)
            {
                try
                {
                    // This overwrites any existing file (append is false) and writes UTF-16 text.
                    // The quotes added in Collect are removed to get a usable path.
                    System.IO.StreamWriter _TextWriter = new StreamWriter(XMLImportFileName.Replace("\"", ""), false, Encoding.Unicode);
                    _TextWriter.Write(result);
                    _TextWriter.Close();
                }
                catch (Exception e)
                {
                    using (Db sdb = App.Current.Sdb.OpenDb())
                    {
                        new CmdLogEntry(new ObjectName(this), Tables.SdCmdLogTbl.EntryType.Error, "Exception Caught during XmlOut.Write(): " + e.ToString()).Write(sdb);
                    }
                }

            }

        }

        internal void CollectPerfMonFiles()
        {
            ScBinaryFile command = new ScBinaryFile(); 
            command.ExpandBy = ExpandBy.AtPath;
            // The "**" pattern takes every file under PELVEZO in the private temp directory, at any
            // depth.
            command.Path = (App.Current.PrivateTempDir + @"\PELVEZO\**\*.*").Replace("\"", ""); ;
            command.SystemView = SystemView.Value32;

            if (!String.IsNullOrEmpty(this.DirInArchive))
            {
                command.DirInArchive = this.DirInArchive;
            }

            command.Groups.Add("PELVEZO.PerformanceData");

            ScBinaryFiles cmds = new ScBinaryFiles();
            cmds.Items.Add(command);

            // Each NextSerial call advances the counter, so the set name and the DirectCmd name
            // differ. After a first STOP in the process they end in .2 and .3, because the stop
            // command itself took 1.
            cmds.Name = Name + "." + LogManCommand.ToString() + "." + NextSerial();

            cmds.Groups.Add("PELVEZO.PerformanceData");

            cmds.Groups.Add("PELVEZO.BinaryFiles");

            cmds.DirectCmd(new ObjectName(this), Name + "." + LogManCommand.ToString() + "." + NextSerial(), this.sCmd);
        }

        #endregion

        #region enums

        public enum LogManCommands
        {
            IMPORT,
            START,
            STOP,
            DELETE,
            QUERY,
        };

        #endregion
    }
}
