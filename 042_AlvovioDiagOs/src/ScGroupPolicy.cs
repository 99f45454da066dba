/*
 * Produces a Group Policy report by running gpresult.exe and stores it in the database as a text
 * file plus a view entry. Run chooses the format, HTML by default. Each TrySave helper launches
 * gpresult into the private temp directory and returns a file path or null, and HTML or XML fall
 * back to the text helper when no file results. Collect then stores the file and writes the view
 * under a fixed path. Each helper calls CheckForCancel right after the launch, before any file
 * check.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.IO;
using WinApi = Alvovio.Diag.Framework.WinApi.Process;
using DC = Alvovio.Help.DC;
using System.ComponentModel;

namespace Alvovio.Diag.Os
{
    public class ScGroupPolicy : Collector
    {
        public enum OutputOption { Text, Html, Xml}
        /// <summary>
        /// Set before Run; the constructor makes Html the default, and any value other than Text or
        /// Xml takes the HTML path.
        /// </summary>
        public OutputOption OutputType { get; set; }
        public ScGroupPolicy()
        {
            OutputType = OutputOption.Html;
        }

        public override string ProgressOperation
        {
            get
            {
                return Alvovio.Help.LtStringEx.Translate("GetGroupPolicy_LT", null);
            }
        }
        protected override bool AddNameToSource
        {
            get { return true; }
        }
        public override SdCmdTbl.Status Run()
        {
            string FilePath = string.Empty;
            switch(OutputType)
            {
                case OutputOption.Text:
                    FilePath = TrySaveToText();
                    // Text has no fallback, so a missing file fails the run at once.
                    if(string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                    {
                        return SdCmdTbl.Status.Failed;
                    }
                    break;
                case OutputOption.Xml:
                    FilePath = TrySaveToXML();
                    // TrySaveToXML reports success from captured output rather than from the file,
                    // so this file check is what detects a missing XML report.
                    if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                    {
                        FilePath = TrySaveToText();   // fall back
                    }
                    if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                    {
                        return SdCmdTbl.Status.Failed;
                    }
                    break;
                default:
                    FilePath = TrySaveToHTML();
                    if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                    {
                        FilePath = TrySaveToText();   // fall back
                    }
                    if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath)) 
                    {
                        return SdCmdTbl.Status.Failed;
                    }
                    break;
            }

            // Collect returns Success even when the file could not be stored.
            return Collect(FilePath);
        }

        private string TrySaveToHTML()
        {
            string filename = Path.Combine(App.Current.PrivateTempDir, "GPReport.html");
            WinApi.LaunchFlags flags = WinApi.LaunchFlags.WaitForProcessExit | WinApi.LaunchFlags.AllowCancel;
            string gpresult = "gpresult.exe";
            // gpresult writes the HTML report straight to filename; /f overwrites an existing
            // report.
            string[] arg_list = { "/h", filename, "/f" };
            // The captured output is ignored; success is judged only by the file.
            WinApi.LaunchAndCaptureOutput(gpresult, arg_list, flags, null, SystemView.Sa, null, BackgroundWorker, true);

            CheckForCancel();

            // A file of 0, 1 or 2 bytes counts as no report, so the caller falls back to text.
            if (!File.Exists(filename) || new System.IO.FileInfo(filename).Length <= 2)
            {
                return null;
            }

            return filename;
        }

        private string TrySaveToText()
        {
            string filename = Path.Combine(App.Current.PrivateTempDir, "GPReport.txt");
            WinApi.LaunchFlags Flags = WinApi.LaunchFlags.WaitForProcessExit | WinApi.LaunchFlags.AllowCancel;
            string gpresult = "gpresult.exe";
            // /Z sends the most verbose report to standard output, which is captured and written
            // to the file below.
            string[] arg_list = { "/Z" };
            string DataRet = WinApi.LaunchAndCaptureOutput(
                gpresult,
                arg_list,
                Flags,
                null,
                SystemView.Sa,
                null, BackgroundWorker, true);

            CheckForCancel();
            // Null captured output means failure; an empty string still produces an empty file,
            // which then passes Run's existence check.
            if (DataRet != null)
            {
                StreamWriter SWriter = new StreamWriter(filename);
                using (SWriter)
                {
                    SWriter.Write(DataRet);
                }

                return filename;
            }

            return null;
        }

        private string TrySaveToXML()
        {
            string filename = Path.Combine(App.Current.PrivateTempDir, "GPReport.xml");
            WinApi.LaunchFlags flags = WinApi.LaunchFlags.WaitForProcessExit | WinApi.LaunchFlags.AllowCancel;
            string gpresult = "gpresult.exe";
            string[] arg_list = { "/x", filename, "/f" };
            string DataRet = WinApi.LaunchAndCaptureOutput(gpresult, arg_list, flags, null, SystemView.Sa, null, BackgroundWorker, true);

            CheckForCancel();
            return DataRet != null ? filename : null;
        }

        private SdCmdTbl.Status Collect(string filename)
        {
            FormatType format = FormatType.Text;
            // Only a .html name is stored as Html; .xml and .txt reports are both stored as Text.
            if (filename.ToLowerInvariant().EndsWith(".html"))
            {
                format = FormatType.Html;
            }

            FileInfoCollector info = new FileInfoCollector(Db);
            TextFileCollector file = new TextFileCollector(filename, SystemView.Hidden, format);
            long fid = file.Collect(Db, info);

            // A zero id means the file was not stored, so no view entry is written.
            if (fid != 0)
            {
                var result = new ViewTextFile() { FileId = fid, Format = format };
                result.Path = @"Permissions_LT\GroupPolicy_LT";
                result.Source = new ObjectName();
                result.Write(Db);
            }

            return SdCmdTbl.Status.Success;
        }
    }
}
