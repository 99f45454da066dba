/*
 * A section that, on first load, shows a translated File label with the expanded path. The label
 * is followed by the file's collected contents, or by a translated message saying that collection
 * failed, that the contents were not collected, or that the file was not found. The path comes
 * from expanding File by ExpandBy and is looked up in SystemView, which defaults to
 * TargetIgnoreRedirect.
 */
using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    public class TextFile : Section
    {
        public string File { get; set; }

        public string FileExpanded { get; private set; }

        public SystemView SystemView { get; set; }

        public ExpandBy ExpandBy { get; set; }

        public TextFile()
        {
            Loaded += new RoutedEventHandler(TextFile_Loaded);
            SystemView = SystemView.TargetIgnoreRedirect;
        }

        void TextFile_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= TextFile_Loaded;

            Paragraph p = new Paragraph();

            using (Db d = App.Current.Sdb.OpenDb())
            {
                // Package and PartialPackage skip expansion, so FileExpanded stays null and the
                // label shows no path.
                if((ExpandBy != ExpandBy.Package) && (ExpandBy != ExpandBy.PartialPackage))
                {
                    FileExpanded = Alvovio.Diag.Tables.Expand.Value(d, ExpandBy, File);
                }

                using(DbLang l = App.Current.OpenDbLang(TranslationContext.Display))
                {
                    string file = LtStringEx.Translate("File_LT", l);
                    // The label line is written before the lookup, so it stays even when the
                    // lookup throws.
                    p.Inlines.Add(file + ": " + FileExpanded + Environment.NewLine + Environment.NewLine);
                }

                 try
                 {
                    using(DbLang l = App.Current.OpenDbLang(TranslationContext.Display))
                    {
                        IFileInfo fi = Alvovio.Diag.Os.FileInfo.LookupByPath(d, FileExpanded, SystemView);
                        if(Alvovio.Diag.Os.FsObject.IsPresent(fi))
                        {
                            if(fi.IsError)
                            {
                                string text = LtStringEx.Translate("TextFileCollectionError_LT", l);
                                p.Inlines.Add(text);
                            }
                            else if(fi.AreContentsCollected)
                            {
                                TextFileTransform.Transform? trans;
                                // Stored contents are fetched by the file's UID in display format
                                // and written after the label.
                                Blob content = TextFileCollector.GetFileData(d, fi.UID, out trans, FormatType.Display);
                                p.Inlines.Add(content.ToString() + Environment.NewLine);
                            }
                            else
                            {
                                string text = LtStringEx.Translate("TextFileContentNotCollected_LT", l);
                                p.Inlines.Add(text);
                            }
                        }
                        else
                        {
                            string text = LtStringEx.Translate("UnableToFindTextFile_LT", l);
                            p.Inlines.Add(text);
                        }
                    }
                 }
                 catch(Exception)
                 {
                 }

             }

             // Exceptions from the lookup are swallowed above, so the paragraph, holding at least
             // the label, is still added.
             this.Blocks.Add(p);
        }
    }
}
