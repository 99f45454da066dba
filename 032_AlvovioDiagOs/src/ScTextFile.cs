using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Collects text files matched by a path and stores their contents for the report. Subclasses
    /// reuse CollectFile and ResultCheck and add parsing or path expansion.
    /// </summary>
    public class ScTextFile : FileContentsScriptItem<ViewTextFile>
    {
        protected override Framework.LogCmds LogCmds { get { return _LogCmds; } }
        /// <summary>
        /// Names the properties this command writes to the command log.
        /// </summary>
        static Framework.LogCmds _LogCmds = new LogCmds(typeof(ScTextFile), new List<string>() { "SystemView", "ExpandBy", "Path" });

        //--------------------------------------------------------------------------------
        /// <summary>Identifies the software product being collected</summary>
        //--------------------------------------------------------------------------------
        public string Description { get; set; }

        //--------------------------------------------------------------------------------
        /// <summary>Determines if text should be converted to Unicode</summary>
        //--------------------------------------------------------------------------------
        public FormatType Format { get; set; }

        //--------------------------------------------------------------------------------
        /// <summary>What to do if the file size exceeds the maximum size</summary>
        //--------------------------------------------------------------------------------
        public SizeExceededAction ActionIfOversize { get; set; }

        // The following properties are extracted from the script command node that defines this file

        //--------------------------------------------------------------------------------
        /// <summary>Name of the product from the script command node</summary>
        //--------------------------------------------------------------------------------
        public string Product { get; private set; }

        protected override Tables.SdGroupsTbl.ItemType ItemType
        {
            get { return SdGroupsTbl.ItemType.TextFile; }
        }

        /// <summary>
        /// With no size limit by default, the oversize action only matters once a script sets
        /// SizeLimit.
        /// </summary>
        public ScTextFile()
        {
            SizeLimit = int.MaxValue;
            ActionIfOversize = SizeExceededAction.Truncate;
            Format = FormatType.Unicode;
        }

        //--------------------------------------------------------------------------------
        /// <summary>Collect this text file</summary>
        //--------------------------------------------------------------------------------
        public override void CollectItem(IFileInfoCollector collector, Collector scriptCmd,
              Dictionary<long, PathMap> outRelativePathMap = null)
        {
            // The cast assumes every collector passed in is a CmdNode; any other type throws
            // InvalidCastException here.
            Product = ((CmdNode)scriptCmd).ShortName;
            // Set before the base call so any message the base class logs already carries the
            // product and description.
            ScriptCmdInfo = "Product='" + Product + "', Description='" + Description + "', ";
            base.CollectItem(collector, scriptCmd, outRelativePathMap);
        }

        //--------------------------------------------------------------------------------
        /// <summary>Collect a file on the path</summary>
        //--------------------------------------------------------------------------------
        protected override bool CollectFile(ScriptCmd scriptCmd, IFileInfoCollector collector,
              long uid)
        {
            // A uid with no database record is skipped, but it still counts as handled.
            IFileInfo info = FileInfo.Lookup(scriptCmd.Db, uid);
            if (info == null)
                return true;

            // A failure in one file is reported and swallowed so the other matched files are still
            // collected.
            try
            {
                TextFileCollector.Collect(scriptCmd.Db, collector, new TextFileCollector(this, info));
            }
            catch (Exception ex)
            {
                var moreinfo = "Product='" + Product + "', Description='" + Description + "', ";
                ex.ReportTo(ReportException.To.All, scriptCmd.Db, moreinfo);
            }
            // Always true, so a caller that chains on the result, such as ScLicenseFile, always
            // goes on.
            return true;
        }

        //--------------------------------------------------------------------------------
        /// <summary>Return the contents of the file</summary>
        //--------------------------------------------------------------------------------
        protected string GetFile(Framework.Db db, FormatType format = FormatType.Unicode,
            Tables.TextFileTransform.Transform preferred_transform = Tables.TextFileTransform.Transform.HtmlAsText)
        {
            // Html asks whether an HTML copy was stored. Any other format asks whether the raw
            // contents were stored.
            if (IsContentAvailable(db, format))
                return TextFileCollector.GetFile(db, FileUID, format, preferred_transform);

            // Thrown instead of returning null or an empty string, so callers can tell an
            // uncollected file from an empty one.
            throw new FileInfo.FileException("File not collected");
        }

        //--------------------------------------------------------------------------------
        /// <summary>An HTML copy of the text file is available</summary>
        //--------------------------------------------------------------------------------
        private bool IsContentAvailable(Framework.Db db, FormatType format = FormatType.Unicode)
        {
            var file = FileInfo.Lookup(db, FileUID);
            if (FsObject.IsPresent(file))
                return format == FormatType.Html
                    ? file.IsHtmlContentCollectedInDatabase
                    : file.AreContentsCollectedInDatabase;

            return false;
        }

        //--------------------------------------------------------------------------------
        /// <summary>Add an HTML copy of the text file</summary>
        //--------------------------------------------------------------------------------
        protected void AddHtml(Framework.Db db, Stream htmlStream, Blob.EncodingType encoding)
        {
            var file = FileInfo.Lookup(db, FileUID);

            if (file != null)
                file.AddHtml(db, htmlStream, encoding);
        }

        //--------------------------------------------------------------------------------
        /// <summary>Check to see if matching text files were found</summary>
        //--------------------------------------------------------------------------------
        public override SdCmdTbl.Status ResultCheck(Collector scriptCmd)
        {
            // Records the last step reached, so the debug log shows where an exception came from
            // before it is rethrown.
            string exceptionLocation = "ResultCheck 1";
            try
            {
                string errorMsg;
                // An empty match sets an auto error only under DependencyNotMet, but it is always
                // logged.
                if (0 == ItemUIDs.Count)
                {
                    exceptionLocation = "ResultCheck 1a";

                    errorMsg = "No matching text files found.";
                    if (AutoError == ErrorHandling.ErrorNotPresent)
                    {
                        SetIsDcAutoErrorTrue(scriptCmd, errorMsg, Path);
                        _CmdStatus = SdCmdTbl.Status.NoResult;
                    }

                    exceptionLocation = "ResultCheck 1b";

                    scriptCmd.Log(new CmdLogEntry(new ObjectName(this),
                        SdCmdLogTbl.EntryType.Other,
                        errorMsg + " File: " + Path));
                }

                exceptionLocation = "ResultCheck 2";

                foreach (long uid in ItemUIDs)
                {
                    IFileInfo info = FileInfo.Lookup(scriptCmd.Db, uid);

                    // info is still dereferenced below when it is not present, so this branch
                    // expects a record to exist.
                    if (!FsObject.IsPresent(info))
                    {
                        exceptionLocation = "ResultCheck 2a";

                        errorMsg = "Text file not found: " + info.NativePath;
                        if (AutoError == ErrorHandling.ErrorNotPresent)
                        {
                            SetIsDcAutoErrorTrue(scriptCmd, errorMsg, info.NativePath);
                            _CmdStatus = SdCmdTbl.Status.NoResult;
                        }
                        exceptionLocation = "ResultCheck 2aa";

                        scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Other, errorMsg));
                    }
                    else if (info.IsError)
                    {
                        exceptionLocation = "ResultCheck 2b";

                        errorMsg = "Error accessing text file. Winerror: " + info.Error.ToString();
                        // Access errors are auto errors only under AllMatchingItems, which is
                        // stricter than the not-found case.
                        if (AutoError == ErrorHandling.ErrorAccessing)
                        {
                            SetIsDcAutoErrorTrue(scriptCmd, errorMsg, info.NativePath);
                            _CmdStatus = SdCmdTbl.Status.Error;
                        }
                        exceptionLocation = "ResultCheck 2ba";

                        scriptCmd.Log(new CmdLogEntry(new ObjectName(this),
                            SdCmdLogTbl.EntryType.Other,
                            errorMsg + ". File: " + info.NativePath));
                    }
                    else if (!info.AreContentsCollected)
                    {
                        exceptionLocation = "ResultCheck 2c";

                        errorMsg = "Error collecting text file.";
                        // Any mode except DependencyDepends turns a failed collection into an auto
                        // error.
                        if (AutoError != ErrorHandling.Code)
                        {
                            SetIsDcAutoErrorTrue(scriptCmd, errorMsg, info.NativePath);
                            _CmdStatus = SdCmdTbl.Status.Error;
                        }
                        exceptionLocation = "ResultCheck 2ca";
                        scriptCmd.Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Other, errorMsg + info.NativePath));
                    }
                    else
                    {
                        exceptionLocation = "ResultCheck 2d";

                        // A file is deleted only after its contents were confirmed collected.
                        if (DeleteAfterCollecting)
                        {
                            exceptionLocation = "ResultCheck 2da";

                            DeleteFile(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.DebugLog, string.Format("exceptionLocation: {0}", exceptionLocation));
                throw;
            }
            // Returns whatever status was last set. A later item can overwrite the status an
            // earlier item set.
            return _CmdStatus;
        }

        //--------------------------------------------------------------------------------
        /// <summary>Filter out files that are oversize</summary>
        /// <param name="info">FileInfo from database</param>
        /// <returns>True if size is valid</returns>
        //--------------------------------------------------------------------------------
        protected override bool AcceptSize(IFileInfo info)
        {
            // An oversize file is dropped only when the action is Exclude. Under Truncate it is
            // accepted here.
            if (info.Exists && info.Size > SizeLimit)
                if (ActionIfOversize == SizeExceededAction.Exclude)
                    return false;

            return true;
        }
    }
}
