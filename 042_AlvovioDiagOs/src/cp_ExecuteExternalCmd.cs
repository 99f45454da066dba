/*
 * Runs an external program described by an ScExternalCmd and writes command log entries.
 * RunCommand expands the program directory through registry or table expansion and joins it with
 * the exe name into a quoted path. It builds a quoted output path under the private temp
 * directory, runs the program hidden through the unrestricted or restricted runner, and maps the
 * outcome to Success or Failed. When asked, it then passes the output file on by its collection
 * destination.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using System.IO;
using DC = Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    internal static class WriteCmdLogEntry
    {
        /// <summary>
        /// Opens its own database for each entry, so it can be called without an open connection.
        /// </summary>
        internal static void WriteEntry(string LogMessage, Alvovio.Diag.Tables.SdCmdLogTbl.EntryType EntryType)
        {
            using (Db _DB = App.Current.Sdb.OpenDb())
            {
                new Tables.CmdLogEntry(ObjectName.ParentMethod, EntryType, LogMessage).Write(_DB);
            }
        }
    }

    public class ExternalCmdControls
    {
        public SdCmdTbl.Status RunCommand(ScExternalCmd CommandInfo, bool CollectOutputFiles = false)
        {
            // Ready is only an initial value; both branches below replace it.
            SdCmdTbl.Status RetVal = SdCmdTbl.Status.Ready;
            
            using (Db _DB = App.Current.Sdb.OpenDb())
            {
                bool ExecResult = false;

                // RunUnrestricted selects ExecuteApp; otherwise ExecuteApp_S runs it with
                // identical arguments.
                if (CommandInfo.RunUnrestricted)
                {
                    ExecResult = ExecuteUnRestricted(
                        SetExePath(ExpandExePath(CommandInfo, _DB), CommandInfo.ExeName),
                        SetOutFilePath(CommandInfo.OutputFilename),
                        CommandInfo.ExeOptions);
                }
                else
                {
                    ExecResult = ExecuteRestricted(
                        SetExePath(ExpandExePath(CommandInfo, _DB), CommandInfo.ExeName),
                        SetOutFilePath(CommandInfo.OutputFilename),
                        CommandInfo.ExeOptions);
                }

                if (ExecResult)
                { 
                    // Output is collected only after a successful run, and only when requested.
                    if (CollectOutputFiles)
                        CollectFiles(CommandInfo);

                    RetVal = SdCmdTbl.Status.Success;
                }
                else
                {
                    RetVal = SdCmdTbl.Status.Failed;
                }
            }

            return RetVal;
        }

        private string ExpandExePath(ScExternalCmd CommandInfo, Db _DB)
        {
            string RetVal = string.Empty;
            
            // The two registry expansion kinds go through ExpandFromReg; every other kind goes
            // through Tables.Expand.
            if ((CommandInfo.ExpandBy == ExpandBy.ExpandByExpandRegFullValue) ||
                (CommandInfo.ExpandBy == ExpandBy.ExpandByExpandRegValue))
            {
                RetVal = ExpandFromReg.Value(_DB, CommandInfo.ExpandBy, CommandInfo.ExePath);
            }
            else
            {
                RetVal = Tables.Expand.Value(_DB, CommandInfo.ExpandBy, CommandInfo.ExePath);
            }
            return RetVal;
        }

        private string SetOutFilePath(string OutPutFileName)
        {
            // A single space means no output file and yields an empty string; any other name,
            // including an empty one, is joined to the temp directory.
            if (OutPutFileName != " ")          //We need a space here.
                return SetFilePath(App.Current.PrivateTempDir, OutPutFileName == " " ? string.Empty : OutPutFileName);
            else
                return string.Empty;
        }

        private string SetFilePath(string Path, string FileName)
        {
            // Wraps the joined path in quotes, adds a backslash only if Path lacks one, then
            // collapses doubled backslashes. Path C:\Tools and FileName a.exe give
            // "C:\Tools\a.exe"; an empty Path gives "\a.exe".
            string RetVal = "\"";

            RetVal += Path;
            
            if (RetVal[RetVal.Length-1] == '\\')
                RetVal += FileName;
            else
                RetVal += '\\' + FileName;

            RetVal += "\"";
            RetVal = RetVal.Replace(@"\\", @"\");

            return RetVal;
        }

        private string SetExePath(string ExpandedExePath, string inExeName)
        {
            string RetVal = string.Empty;
            
            // An empty expanded directory yields an empty exe path rather than a bare exe name.
            if (!string.IsNullOrEmpty(ExpandedExePath))
                RetVal = SetFilePath(ExpandedExePath, inExeName);

            return RetVal;
        }

        private bool ExecuteUnRestricted(string ExePathExpanded, string OutFilePath, string ExeOptions)
        {
            bool RetVal = false;

            // A false return from the runner becomes Failed in RunCommand.
            if (RunExternalCmd.ExecuteApp(
                ExePathExpanded,
                OutFilePath,
                ExeOptions,
                SystemView.Hidden,
                300000))
            {
                RetVal = true;
            }

            return RetVal;
        }

        private bool ExecuteRestricted(string ExePathExpanded, string OutFilePath, string ExeOptions)
        {
            bool RetVal = false;

            if (RunExternalCmd.ExecuteApp_S(
                ExePathExpanded,
                OutFilePath,
                ExeOptions,
                SystemView.Hidden,
                300000))
            {
                RetVal = true;
            }

            return RetVal;
        }

        private void CollectFiles(ScExternalCmd CommandInfo)
        {
            // Only the database and SDBZ destinations are handled, and other values collect
            // nothing; the output path is rebuilt the same way as for the run.
            switch (CommandInfo.FileDestination)
            {
                case ScExternalCmd.CollectionDestType.DatabaseDest:     //SDB
                    WriteToSDB(SetOutFilePath(CommandInfo.OutputFilename));
                    break;

                case ScExternalCmd.CollectionDestType.SdbzDest:     //SDBZ
                    WriteToSDBZ(SetOutFilePath(CommandInfo.OutputFilename));
                    break;
            }
        }

        private void WriteToSDB(string FileToAdd)
        {
            
        }
        
        private void WriteToSDBZ(string FileToAdd)
        {
            
        }
    }
}
