/*
 * Extends binary file collection by turning collected job logs into HTML. After the base
 * collection, PostCollect takes the collected text of the "DisplayXsl" item as a stylesheet and
 * transforms each collected item's text. Each result is written to a temporary .html file, which
 * is collected into the "BE.JobLogs.Html" group and then deleted. An HTML view of that group is
 * written last. WriteHtmlFile relies on the collector field that PostCollect sets, so it only
 * works after PostCollect has run. A failing file is logged and skipped.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Alvovio.Diag.Tables;
using PathHelper = System.IO.Path;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Convert Backup Exec's XML file using XSL to help make it more readable.
    /// </summary>
    public class ScJobLogs : ScBinaryFiles
    {
        /// <summary>
        /// The same list instance is given to every HTML collector and to the view, so all of them
        /// share one group.
        /// </summary>
        List<string> _HtmlGroups = new List<string>() { "BE.JobLogs.Html" };
        /// <summary>
        /// Overwritten on each PostCollect with the stylesheet text just collected.
        /// </summary>
        string _Xsl = string.Empty;

        IFileInfoCollector _FileInfoCollector;

        /// <summary>
        /// After the base collection, looks up the collected display stylesheet and, if it has
        /// text, transforms each collected item to HTML before writing the HTML list view.
        /// </summary>
        protected override void PostCollect(IFileInfoCollector collector)
        {
            base.PostCollect(collector);
            // Kept so WriteHtmlFile can attach the generated HTML files to this same collection.
            _FileInfoCollector = collector;

            string outputDirectory = App.Current.PrivateTempDir;
            try
            {
                // Since the xslt can be updated, check every time xslt is run.
                ScriptItem scItem;
                // Without a DisplayXsl item, or when its file is not present, nothing is
                // transformed and no view is written.
                if (ScriptItemList.TryGetValue("DisplayXsl", out scItem))
                {
                    // If the item is not an ScBinaryFile, the `as` cast yields null and the
                    // resulting exception is logged below.
                    Diag.Os.FileInfo xslFileInfo = (Alvovio.Diag.Os.FileInfo)Diag.Os.FileInfo.Lookup(Db, (scItem as ScBinaryFile).FileUID);
                    if (Diag.Os.FsObject.IsPresent(xslFileInfo))
                    {
                        _Xsl = xslFileInfo.CollectedText;

                        if (!string.IsNullOrEmpty(_Xsl))
                        {
                            // Create xslTransform class instance to test transform function gets instantiated.
                            var transform = new XslTransform(_Xsl, null);

                            // The progress bar is sized by the item count and advances once per
                            // item, including items with empty text.
                            App.Current.ProgressSubItem.Reset(Help.ProgressModeType.Determinate, "ProcessingJobLogs_LT", (uint)ItemUIDs.Count);
                            foreach (var xmlId in ItemUIDs)
                            {
                                AddFile(xmlId, transform);
                                App.Current.ProgressSubItem.Increment();
                            }
                        }

                        {
                            // The view is written whenever the stylesheet file is present, even
                            // when its text was empty and nothing was transformed.
                            const string viewPath = @"DataByApplication_LT\Alvovio_LT\BackupExec_LT\JobLogs_LT\Html_LT";
                            var view = new ViewTextFileList();
                            view.Format = FormatType.Html;
                            view.Groups = _HtmlGroups;
                            view.Path = viewPath;
                            view.Source = new ObjectName();
                            view.Write(Db);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log(new CmdLogEntry(this, SdCmdLogTbl.EntryType.ScriptFormatError, ex.ToString() + System.Environment.NewLine + ex.StackTrace + System.Environment.NewLine));
            }
        }
        /// <summary>
        /// The one transform object is reused: each call replaces its Xml and transforms again.
        /// Items with no collected text are skipped.
        /// </summary>
        private void AddFile(long fileId, XslTransform transform)
        {
            try
            {
                Diag.Os.FileInfo fileInfo = (Alvovio.Diag.Os.FileInfo)Diag.Os.FileInfo.Lookup(Db, fileId);

                var fileData = fileInfo.CollectedText;

                if (!string.IsNullOrEmpty(fileData))
                {
                    transform.Xml = fileData;
                    transform.Transform();
                    WriteHtmlFile(fileInfo, transform.GetAsString());
                }
            }
            catch (System.Exception ex)
            {
                // The file id is appended so the log entry shows which item failed.
                Log(new CmdLogEntry(this, SdCmdLogTbl.EntryType.ScriptFormatError,
                    ex.ToString() + System.Environment.NewLine + ex.StackTrace + System.Environment.NewLine +
                    fileId));
            }
        }

        void WriteHtmlFile(Diag.Os.FileInfo fileInfo, string output)
        {
            try
            {
                // generate the html file
                string NameOfFile = PathHelper.Combine(App.Current.PrivateTempDir, PathHelper.GetFileNameWithoutExtension(fileInfo.Name) + ".html");
                // The temporary name is the collected file's name with its extension replaced, so
                // job01.xml becomes job01.html in the private temp directory.
                using (var writer = new StreamWriter(NameOfFile))
                {
                    writer.Write(output);
                }
                // Collects the HTML file into the shared group and attaches it through the
                // collector saved by PostCollect.
                var collector = new TextFileCollector(NameOfFile, SystemView.NoWow64Redirect, FormatType.Html);
                collector.Groups = _HtmlGroups;
                collector.Collect(Db, _FileInfoCollector);
                // If collecting throws, this delete is skipped and the error is dropped silently.
                File.Delete(NameOfFile);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
