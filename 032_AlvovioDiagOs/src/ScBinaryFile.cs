using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>This is one of the collection [kernels] which will do the actual collection on a cookie</summary>
    public class ScBinaryFile : FileContentsScriptItem<ViewTextFile>
    {
        /// <summary>
        /// Names the properties that get logged for this command.
        /// </summary>
        static LogCmds _LogCmds = new LogCmds(typeof(ScBinaryFile), new List<string>() {
            "SystemView", "ExpandBy", "Path", "DirInArchive",
        });
        protected override LogCmds LogCmds { get { return _LogCmds; } }

        public string DirInArchive { get; set; }
        /// <summary>
        /// Maps each file uid to the folder it is stored under in the archive. Filled in by
        /// CollectItem only when DirInArchive is set.
        /// </summary>
        internal Dictionary<long, string> DirInArchiveMap { get { return _DirInArchiveMap; } }
        Dictionary<long, String> _DirInArchiveMap = new Dictionary<long, string>();

        // If the initial content of the archived file matches this cookie (if specified), only bother to collect it if the file contents are changed from the initial content
        // Currently only supported for single files - not a Files group. Must specify full path of file
        public string IfInitialHex
        {
            get { return _InitialHex; }
            // Setting an empty value keeps the earlier _InitialData, so HasInitialData can stay
            // true.
            set
            {
                _InitialHex = value;
                if (!String.IsNullOrEmpty(value))
                    _InitialData = SdConvert.HexToBytes(value);
            }
        }
        private string _InitialHex;
        private byte[] _InitialData;
        internal bool HasInitialData { get { return _InitialData != null; } }

        protected override SdGroupsTbl.ItemType ItemType { get { return SdGroupsTbl.ItemType.BinaryFile; } }

        /// <summary>
        /// Returning false skips the file. That happens only when initial data is set and the
        /// collector reports the file as Unchanged.
        /// </summary>
        protected override bool CollectFile(ScriptCmd scriptCmd, Help.DC.IFileInfoCollector collector, long uid)
        {
            // V3RU-16055: If the archived file matches the data in the IfInitialHex cookie, don't bother collecting unless the contents have changed
            if (_InitialData != null)
            {
                var chg_result = collector.CollectWholeFile(uid, DirInArchive, _InitialData);
                return chg_result != CollectionResult.Unchanged;
            }
            return true;
        }

        public override void CollectItem(Help.DC.IFileInfoCollector collector, Collector scriptCmd, Dictionary<long, PathMap> outRelativePathMap = null)
        {
            // A path map is passed to the base only when there is an archive folder to build
            // targets from.
            if (!String.IsNullOrEmpty(DirInArchive))
                outRelativePathMap = new Dictionary<long, PathMap>();
            else
                outRelativePathMap = null;

            base.CollectItem(collector, scriptCmd, outRelativePathMap);

            if (outRelativePathMap != null && _ExpandedPaths.Count > 0)
            {
                // When more than one path was expanded, the instance name is added to keep targets
                // apart. For example, DirInArchive "Logs", instance "A", path "x" gives
                // "Logs\A\x".
                if (_ExpandedPaths.Count > 1)
                {
                    foreach (var path in outRelativePathMap)
                    {
                        var path_from_instance = "";

                        if (!string.IsNullOrEmpty(path.Value.InstanceName))
                            path_from_instance += @"\" + path.Value.InstanceName;
                        if (!string.IsNullOrEmpty(path.Value.Path))
                            path_from_instance += @"\" + path.Value.Path;

                        // Entries with neither an instance name nor a relative path get no archive
                        // folder.
                        if (!string.IsNullOrEmpty(path_from_instance))
                            DirInArchiveMap[path.Key] = DirInArchive + path_from_instance;
                    }
                }
                else
                {
                    foreach (var path in outRelativePathMap)
                    {
                        if (!string.IsNullOrEmpty(path.Value.Path))
                            DirInArchiveMap[path.Key] = DirInArchive + @"\" + path.Value.Path;
                    }
                }
            }
        }

        /// <summary>
        /// The severity of each problem depends on AutoError. Not found raises under AUTO, an
        /// access error only under AUTO_ALWAYS, and a collection failure under anything but
        /// AUTO_NEVER. Every problem is logged either way.
        /// </summary>
        public override SdCmdTbl.Status ResultCheck(Collector scriptCmd)
        {
            // An empty match list is logged against the unexpanded Path, since there is no file
            // info to name.
            if (ItemUIDs.Count == 0)
            {
                const string error = "No matching binary files found.";
                if (AutoError == ErrorHandling.ErrorNotPresent)
                {
                    SetIsDcAutoErrorTrue(scriptCmd, error, Path);
                    _CmdStatus = SdCmdTbl.Status.CMDERROR;
                }
                scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.INTERNAL_ERRORMSG, error + " File: " + Path));
            }

            foreach (long uid in ItemUIDs)
            {
                IFileInfo fileInfo = FileInfo.Lookup(scriptCmd.Db, uid);

                if (!FsObject.IsPresent(fileInfo))
                {
                    const string error = "Binary file not found.";

                    if (AutoError == ErrorHandling.ErrorNotPresent)
                    {
                        SetIsDcAutoErrorTrue(scriptCmd, error, fileInfo.NativePath);
                        _CmdStatus = SdCmdTbl.Status.CMDERROR;
                    }
                    scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.INTERNAL_ERRORMSG, error + " File: " + fileInfo.NativePath));
                    // A missing file skips the later checks and is never deleted.
                    continue;
                }

                if (fileInfo.IsError)
                {
                    String es = "Error accessing binary file. Winerror: " + fileInfo.Error;
                    if (AutoError == ErrorHandling.ErrorAccessing)
                    {
                        SetIsDcAutoErrorTrue(scriptCmd, es, fileInfo.NativePath);
                        _CmdStatus = SdCmdTbl.Status.CMDFAIL;
                    }
                    scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.INTERNAL_ERRORMSG, es + ". File: " + fileInfo.NativePath));
                    continue;
                }

                if (!fileInfo.AreContentsCollected)
                {
                    const string error = "Error collecting binary file.";

                    if (AutoError != ErrorHandling.Code)
                    {
                        SetIsDcAutoErrorTrue(scriptCmd, error, fileInfo.NativePath);
                        _CmdStatus = SdCmdTbl.Status.CMDFAIL;
                    }
                    scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.INTERNAL_ERRORMSG, error + fileInfo.NativePath));
                    continue;
                }

                // Deletion happens only after the contents are confirmed collected.
                if (DeleteAfterCollecting)
                {
                    DeleteFile(fileInfo);
                }
            }
            return _CmdStatus;
        }
    }
}
