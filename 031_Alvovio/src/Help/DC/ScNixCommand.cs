/*
 * Two collectors that run external commands and store what they print, each holding a list of
 * command items filled from XAML child elements. ScNixCommands sends each command's output to one
 * of three destinations chosen per item: one SdProdVar row per line, one NixParsed row per line,
 * or a file in the private temp directory that is then collected and deleted. ScNixParse picks
 * between the same two row kinds through a bool and first checks that the directory of the command
 * path exists. Both run commands one at a time in list order; exceptions raised while running a
 * command or writing its rows are caught and reported to Db, so later commands still run, and Run
 * then returns Status.NA.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.Globals;
using System.IO;

namespace Alvovio.Help.DC
{
    ///////////////////////////////////////////////////////////

    public class ScNixCommand2 : ScriptItem
    {
        #region Properties
        public string CmdLine { get; set; }

        /// <summary>
        /// Passed as one argument string; null or empty starts the program with no arguments.
        /// </summary>
        public string CmdArgs { get; set; }

        /// <summary>
        /// Left unset in markup, this stays at ToNixParsedTbl, the enum's first and default value.
        /// </summary>
        public OutputType DataDestination { get; set; }

        /// <summary>
        /// Used only for ToFile, appended to the private temp directory after a '/'.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Used only for ToSdProdVarTbl, as the second argument of each SdProdVar row.
        /// </summary>
        public string LookupName { get; set; }
        #endregion Properties

        public enum OutputType
        {
            ToNixParsedTbl, ToSdProdVarTbl, ToFile
        }
    }

    /// <summary>
    /// XAML child elements of this collector are added to NixCommands.
    /// </summary>
    [ContentProperty("NixCommands")]
    public class ScNixCommands : Collector
    {
        public List<ScNixCommand2> NixCommands { get; set; }
        protected override bool AddNameToSource { get { return true; } }

        /// <summary>
        /// Read once per instance at construction, from the current global properties.
        /// </summary>
        private string lTempDir = BrileRoProperties.Current.PrivateTempDir.Path;

        public ScNixCommands()
        {
            NixCommands = new List<ScNixCommand2>();
        }

        public override SdCmdTbl.Status Run()
        {
            foreach (var command in NixCommands)
            {
                // A value outside the three named cases matches no branch, and that command is
                // skipped.
                switch (command.DataDestination)
                {
                    case ScNixCommand2.OutputType.ToSdProdVarTbl:
                        ToSdProdVarTbl(command);
                        break;
                    case ScNixCommand2.OutputType.ToFile:
                        ToFile(command);
                        break;
                    case ScNixCommand2.OutputType.ToNixParsedTbl:
                        ToNixParsedTbl(command);
                        break;
                }
            }
            return SdCmdTbl.Status.NA;
        }

        private void ToSdProdVarTbl(ScNixCommand2 inCommand)
        {
            try
            {
                string[] isout = NixCmd.StringsOut(inCommand.CmdLine, inCommand.CmdArgs);
                if (isout != null)
                {
                    int x = 0;
                    foreach (string l in isout)
                    {
                        // Rows are named Name.index; e.g. Name "ver" with output "1.2\n\n  3\n"
                        // gives ver.0 = "1.2" and ver.1 = "3", since blank lines are dropped
                        // before numbering. A line of only spaces still gets an index and is
                        // stored as an empty value.
                        new SdProdVar(inCommand.Name + "." + x, inCommand.LookupName, SdProdVarTbl.ValueType.Str, l.Trim('\n').Trim()).Write(Db);
                        x++;
                    }
                }
            }
            catch (Exception e)
            {
                e.ReportToDb(Db, "ToSdProdVarTbl()");
            }
        }

        private void ToFile(ScNixCommand2 inCommand)
        {
            try
            {
                // The file is overwritten if it already exists, since append is false below.
                string data_file = lTempDir + "/" + inCommand.FileName;
                string[] isout = NixCmd.StringsOut(inCommand.CmdLine, inCommand.CmdArgs);
                if (isout != null)
                {
                    using (var sw = new StreamWriter(data_file, false))
                    {
                        foreach (string l in isout)
                        {
                            sw.WriteLine(l);
                        }
                    }

                    // The using block above has closed the writer, so the file is complete when
                    // handed over; DeleteAfterCollecting has it removed once collected.
                    var fc = new ScBinaryFile
                    {
                        Path = data_file,
                        ExpandBy = ExpandBy.None,
                        SystemView = SystemView.Task,
                        DeleteAfterCollecting = true
                    };

                    // Wrapped in a ScBinaryFiles named after the command and run at once under
                    // this collector's name, with a null third argument.
                    new Alvovio.Diag.Os.ScBinaryFiles { Items = { fc }, Name = inCommand.Name }.DirectCmd(new ObjectName(this), inCommand.Name, null);
                }
            }
            catch (Exception e)
            {
                e.ReportToDb(Db, "ToFile()");
            }
        }

        /// <summary>
        /// Collects one text file by path under the NixLog view, using the path as its name; unlike
        /// the other helpers, failures go to the error file.
        /// </summary>
        private void CollectFile(string sLogName)
        {
            try
            {
                var sc = new ScTextFile
                {
                    AutoError = ScriptItem.ErrorHandling.Code,
                    ExpandBy = ExpandBy.None,
                    Path = sLogName,
                    Name = sLogName,
                    SystemView = SystemView.NixLog
                };

                var c = new ScTextFiles {Items = {sc}};

                ((ScriptCmd)c).DirectCmd(new ObjectName(this), sLogName, this);
            }
            catch (Exception e)
            {
                e.ReportTo(ReportException.To.ReportErrorFile, Db);
            }
        }

        void ToNixParsedTbl(ScNixCommand2 inCommand)
        {
            try
            {
                // One identifier per command run, so every row from this run shares CmdUID and
                // RowNumber keeps their order.
                string uid = SdGuid.Guid();
                string[] isout = NixCmd.StringsOut(inCommand.CmdLine, inCommand.CmdArgs);
                if (isout != null)
                {
                    int x = 0;
                    foreach (string l in isout)
                    {
                        new NixParsed
                        {
                            CmdUID = uid,
                            Cmd = inCommand.CmdLine,
                            Args = inCommand.CmdArgs,
                            DataLine = l.Trim('\n').Trim(),
                            CmdName = inCommand.Name,
                            RowNumber = x
                        }.Write(Db);
                        x++;
                    }
                }
            }
            catch (Exception e)
            {
                e.ReportToDb(Db, "ToNixParsedTbl()");
            }
        }
    }
    ///////////////////////////////////////////////////////////

    public class ScNixCommand : ScriptItem
    {
        #region Properties
        public string CmdLine { get; set; }

        public string CmdArgs { get; set; }

        /// <summary>
        /// True stores lines as SdProdVar rows under LookupName; false stores them as NixParsed
        /// rows.
        /// </summary>
        public bool ToSdProdVar { get; set; }

        public string LookupName { get; set; }
        #endregion Properties
    }

    [ContentProperty("NixCommands")]
    public class ScNixParse : Collector
    {
        public List<ScNixCommand> NixCommands { get; set; }
        protected override bool AddNameToSource { get { return true; } }

        public ScNixParse()
        {
            NixCommands = new List<ScNixCommand>();
        }

        public override SdCmdTbl.Status Run()
        {
            foreach (ScNixCommand c in NixCommands)
            {
                if (c.ToSdProdVar)
                {
                    ToFsRegMap(c);
                }
                else
                {
                    RunAndParse(c);
                }
            }

            return SdCmdTbl.Status.NA;
        }

        private void RunAndParse(ScNixCommand inCommand)
        {
            // The command runs only if its directory exists; otherwise a new exception carrying
            // the path is reported and nothing is written.
            if (NixPathExists(inCommand.CmdLine))
            {
                try
                {
                    var uid = SdGuid.Guid();
                    string[] isout = NixCmd.StringsOut(inCommand.CmdLine, inCommand.CmdArgs);
                    if (isout != null)
                    {
                        int x = 0;
                        foreach (string l in isout)
                        {
                            new NixParsed
                            {
                                CmdUID = uid,
                                Cmd = inCommand.CmdLine,
                                Args = inCommand.CmdArgs,
                                DataLine = l.Trim('\n').Trim(),
                                CmdName = inCommand.Name,
                                RowNumber = x
                            }.Write(Db);
                            x++;
                        }
                    }
                }
                catch (Exception e)
                {
                    e.ReportToDb(Db, "RunAndParse()");
                }
            }
            else
            {
                new Exception().ReportTo(ReportException.To.ReportErrorFile, Db, "NixPath does not exist : " + inCommand.CmdLine);
            }
        }

        private void ToFsRegMap(ScNixCommand inCommand)
        {
            if (NixPathExists(inCommand.CmdLine))
            {
                try
                {
                    string[] isout = NixCmd.StringsOut(inCommand.CmdLine, inCommand.CmdArgs);
                    if (isout != null)
                    {
                        int x = 0;
                        foreach (string l in isout)
                        {
                            new SdProdVar(inCommand.Name + "." + x, inCommand.LookupName, SdProdVarTbl.ValueType.Str, l.Trim('\n').Trim()).Write(Db);
                            x++;
                        }
                    }
                }
                catch (Exception e)
                {
                    e.ReportToDb(Db, "ToFsRegMap()");
                }
            }
            else
            {
                new Exception().ReportTo(ReportException.To.ReportErrorFile, Db, "NixPath does not exist : " + inCommand.CmdLine);
            }
        }

        /// <summary>
        /// Only the directory is checked, not the file: "/usr/bin/lsb_release" checks "/usr/bin", a
        /// relative "bin/tool" checks "bin" against the current directory, and a bare name with no
        /// '/' returns true unchecked.
        /// </summary>
        private bool NixPathExists(string PathVar)
        {
            bool bRet = false;
            if (PathVar.Contains("/"))
            {
                string sDir = PathVar.Remove(PathVar.LastIndexOf('/'));
                if (Directory.Exists(sDir))
                    bRet = true;
            }
            else
            {
                bRet = true;
            }

            return bRet;
        }
    }
}
