using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;
using LongPath = Alvovio.Diag.Os.LongPath;

namespace Alvovio.Diag.Os
{
    /// <summary>This is one of the collection [kernels] which will do the actual collection on a cookie</summary>
    public class ScFile : FileScriptItem<ViewFiles>
    {
        static LogCmds _LogCmds = new LogCmds(typeof(ScFile), new List<string> { "SystemView", "ExpandBy", "Path" });
        protected override LogCmds LogCmds { get { return _LogCmds; } }

        /// <summary>
        /// A missing file raises only under AUTO and an access error only under AUTO_ALWAYS; both
        /// are logged either way.
        /// </summary>
        public override SdCmdTbl.Status ResultCheck(Collector scriptCmd)
        {
            foreach (long uid in ItemUIDs)
            {
                var fileInfo = FileInfo.Lookup(scriptCmd.Db, uid);
                string es;
                string native_path = fileInfo.NativePath;

                if (!FsObject.IsPresent(fileInfo))
                {
                    const string error = "File not found.";
                    if (AutoError == ErrorHandling.ErrorNotPresent)
                    {
                        SetIsDcAutoErrorTrue(scriptCmd, error, native_path);
                        _CmdStatus = SdCmdTbl.Status.CMDERROR;
                    }
                    // There is no separator here, so the message runs straight into the path.
                    scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.INTERNAL_ERRORMSG, error + native_path));
                    continue;
                }

                if (fileInfo.IsError)
                {
                    es = "Error accessing file. Winerror: " + fileInfo.Error;
                    if (AutoError == ErrorHandling.ErrorAccessing)
                    {
                        SetIsDcAutoErrorTrue(scriptCmd, es, native_path);
                        _CmdStatus = SdCmdTbl.Status.CMDFAIL;
                    }
                    scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.INTERNAL_ERRORMSG, es + ". File: " + native_path));
                    continue;
                }
            }
            return _CmdStatus;
        }

    }
}
