using System;
using System.ComponentModel;
using System.IO;
using Novacode;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Makes the Word documents of the proactive services. CreateWordDocVM loads it by name from
    /// SharedUi4.dll (its dialog is in WordDocDialog.cs).
    /// </summary>
    public partial class WordDoc : IPsWordDoc<PsWordDocResult>
    {
        /// <summary>
        /// English Metric Units, 914400 to the inch.
        /// </summary>
        public static long InToEMU(double inches)
        {
            return (long)(inches * 914400);
        }

        /// <summary>
        /// The title, then the preface, sections and appendices: each section's title, its elements
        /// and its subsections, as the formatters write them for the context.
        /// </summary>
        public void Create(PsDoc.Document doc, string filename, PsDoc.Display context)
        {
            using (var docx = DocX.Create(filename))
            {
                if (doc.Title != null)
                {
                    PsDocxFormatter.Format(docx, doc.Title, context, new PsDoc.FontStyle { Bold = true, Size = 20 });
                }
                foreach (var sections in new[] { doc.Preface, doc.Sections, doc.Appendices })
                {
                    foreach (var section in sections)
                    {
                        Format(docx, section, context, 16);
                    }
                }
                docx.Save();
            }
        }

        private static void Format(DocX docx, PsDoc.Section section, PsDoc.Display context, double titleSize)
        {
            if (!section.Display.IsWordDoc(context))
            {
                return;
            }
            if (section.Title != null)
            {
                PsDocxFormatter.Format(docx, section.Title, context, new PsDoc.FontStyle { Bold = true, Size = titleSize });
            }
            foreach (var e in section.Elements)
            {
                PsDocxFormatter.Format(docx, e, context, null);
            }
            foreach (var subsection in section.Subsections)
            {
                Format(docx, subsection, context, Math.Max(titleSize - 2, 12));
            }
        }

        /// <summary>
        /// Fills a copy of the service's collected Word template with its elements, in a temporary
        /// folder. Progress is reported per element; a cancel stops before the next one.
        /// </summary>
        public PsWordDocResult Create(ProactiveService proactiveService, BackgroundWorker bw)
        {
            var result = new PsWordDocResult { Status = PsResult.StatusType.FAIL };
            var file = Path.Combine(BrileRoProperties.Current.PrivateTempDir.Path, Guid.NewGuid().ToString("N") + ".docx");
            if (!ExtractTemplate(proactiveService.WordDocTemplateUid, file))
            {
                result.Mesg = "The Word document template was not collected.";
                return result;
            }

            using (var docx = DocX.Load(file))
            {
                var count = proactiveService.PsElements.Count;
                for (var i = 0; i < count; ++i)
                {
                    if (bw != null && bw.CancellationPending)
                    {
                        return result;
                    }
                    PsElementFactory.ModifyItem(docx, proactiveService.PsElements[i]);
                    if (bw != null && bw.WorkerReportsProgress)
                    {
                        bw.ReportProgress((i + 1) * 100 / count);
                    }
                }
                docx.Save();
            }

            result.File = file;
            result.Status = PsResult.StatusType.PASS;
            return result;
        }

        /// <summary>
        /// Writes the collected file's contents, from the report's archive or the database, to
        /// destination.
        /// </summary>
        private static bool ExtractTemplate(long uid, string destination)
        {
            using (var db = UserSdb.Current.OpenDb())
            {
                var info = Alvovio.Diag.Os.FileInfo.Lookup(db, uid);
                if (info == null || !info.AreContentsCollected)
                {
                    return false;
                }
                if (App.Current.IsArchivePresent && info.AreContentsCollectedInArchive)
                {
                    return App.Current.OpenFiles7z().ExtractFile(info.GetPathInArchive(), destination, null);
                }
                File.WriteAllBytes(destination, Blob.GetBlob(db, info.ContentsID).data);
                return true;
            }
        }
    }
}
