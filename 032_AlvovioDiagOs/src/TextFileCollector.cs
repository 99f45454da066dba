using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Collections.Generic;
using C = System.Collections.Generic;
using Data = System.Data;
using H = Alvovio.Help.DC;
using System.Xml.Serialization;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Specifies a text file to be collected, to be used in <see cref="ScriptEngine.ICollectionProvider"/>'s.
    /// </summary>
    public class TextFileCollector
    {
        /// <summary>
        /// Path to the text file.  May contain the following DC tags:
        /// 	&lt;install&gt;, &lt;datastore&gt;, &lt;homedir&gt;, &lt;commondir&gt;, &lt;commondir2&gt;, &lt;commondir3&gt;, &lt;userdir&gt;, &lt;sysdir&gt;, &lt;sysdrive&gt;, &lt;logfile&gt;
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Product description for the text file.  Examples are: Intrusion Detection System, Antivirus System
        /// </summary>
        public string Product { get; set; }
        /// <summary>
        /// A description of the text file.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Which view to collect the file from; typically either <see cref="SystemView.Native"/> or <see cref="SystemView.Wow64"/>.
        /// </summary>
        public SystemView View { get; set; }
        /// <summary>
        /// Format of the collected file.  <see cref="FormatType.Raw"/> to collect the file as-is; <see cref="FormatType.Html"/> to collect the file as-is and place it in the format of hex-dumps as requested.
        /// </summary>
        public FormatType Format { get; set; }
        /// <summary>
        /// The size of the largest file which will be collected.
        /// </summary>
        public UInt32 SizeLimit { get; set; }
        /// <summary>
        /// Action to take if the file is larger than SizeLimit; typically <see cref="SizeExceededAction.Skip"/> or <see cref="SizeExceededAction.Warning"/>
        /// </summary>
        public SizeExceededAction ActionIfOversize { get; set; }
        /// <summary>
        /// Miscellaneous information about this file.  Typically used only by the search provider.
        /// </summary>
        public string Misc { get; set; }
        /// <summary>
        /// The collection groups this file is added to.
        /// </summary>
        public C.List<string> Groups { get; set; }

        /// <summary>
        /// Creates a new uninitialized text file collection.
        /// </summary>
        public TextFileCollector()
        {
            // Defaults for a bare collector: raw format, a size cap of int.MaxValue bytes, and
            // oversize files are skipped.
            Format = FormatType.Raw;
            SizeLimit = int.MaxValue;
            ActionIfOversize = SizeExceededAction.Skip;
        }

        /// <summary>
        /// Takes the path from an already resolved file entry, so the view is always Native,
        /// whatever view the script entry names.
        /// </summary>
        internal TextFileCollector(ScTextFile scTextFile, H.IFileInfo fileInfo)
            : this()
        {
            Path = fileInfo.NativePath;
            View = SystemView.Native;
            Set(scTextFile);
        }

        /// <summary>
        /// Takes an expanded path from the script entry and keeps the view that entry asked for.
        /// </summary>
        internal TextFileCollector(ScTextFile scTextFile, string file_expanded)
            : this()
        {
            Path = file_expanded;
            View = scTextFile.SystemView;
            Set(scTextFile);
        }

        /// <summary>
        /// Copies the script entry's settings onto this collector. Groups is shared as the same
        /// list instance, not copied.
        /// </summary>
        private void Set(ScTextFile scTextFile)
        {
            Product = scTextFile.Product;
            Description = scTextFile.Description;
            Format = scTextFile.Format;
            // The script limit is a ulong but this property is a UInt32, so it is capped at
            // int.MaxValue first. For example, 5000000000 becomes 2147483647.
            SizeLimit = (uint)Math.Min(scTextFile.SizeLimit, (ulong)int.MaxValue);
            ActionIfOversize = scTextFile.ActionIfOversize;
            Groups = scTextFile.Groups;
        }

        /// <summary>
        /// Create and initialize the file to be collected.
        /// </summary>
        public TextFileCollector(string path)
            : this()
        {
            Path = path;
        }

        /// <summary>
        /// Create and initialize the file to be collected.
        /// </summary>
        public TextFileCollector(string path, SystemView view, FormatType format = FormatType.Raw)
            : this()
        {
            Path = path;
            View = view;
            Format = format;
        }

        /// <summary>
        /// Collect the named explicit file contents.
        /// </summary>
        /// <returns>
        /// UID of the file collected, or 0 if no file was collected.
        /// </returns>
        public long Collect(Db db, H.IFileInfoCollector collector = null)
        {
            // With no collector given, a default one is built for this database.
            if (collector == null)
                collector = SdFactory.CreateArgs<H.IFileInfoCollector>(TranslationContext.Default, db);

            long fileUid = collector.CollectFileContents(Path, View, Format, SizeLimit, ActionIfOversize);

            // Insert does nothing when the uid is 0, so a file that was not collected leaves no
            // TextFiles row.
            Insert(db, fileUid);
            return fileUid;
        }

        /// <summary>
        /// Path is treated as relative to a directory that is already in the database. This call
        /// rewrites Path and View on this instance, so calling it twice combines the directory path
        /// twice.
        /// </summary>
        public long Collect(Db db, FileInfoCollector collector, long directory_uid)
        {
            H.IDirectoryInfo directoryInfo = DirectoryInfo.Lookup(db, directory_uid);
            if (directoryInfo == null)
                throw new ArgumentException("Requested directory UID not present in database.");

            // Path.Combine returns the second argument unchanged when it is rooted, so an absolute
            // Path ignores the directory.
            Path = System.IO.Path.Combine(directoryInfo.NativePath, Path);
            // A directory entry in the database only carries a native path, so the view is forced
            // to match it.
            View = SystemView.Native;

            return Collect(db, collector);
        }

        private void Insert(Db db, long fileUid)
        {
            // A uid of 0 means nothing was collected, so there is no file row to describe.
            if (fileUid == 0)
                return;

            // A database error while writing the describing row is swallowed, so Collect still
            // returns the uid of the stored contents.
            try
            {
                var tfi = new TextFileInfo(db, fileUid, Product, Description, Misc, Groups);
                tfi.Store(db);
            }
            catch (DbException)
            {
            }
        }

        public static long Collect(Db db, H.IFileInfoCollector collector, TextFileCollector textFileCollector)
        {
            return textFileCollector.Collect(db, collector);
        }

        public static long Collect(Db db, FileInfoCollector collector, long directory_uid, TextFileCollector textFileCollector)
        {
            return textFileCollector.Collect(db, collector, directory_uid);
        }

        /// <summary>
        /// Get the content of the test collected file.  Transform the file content if preferred_transforms are entered; if more than one is entered, this function will use the first successful one.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="fileId"></param>
        /// <param name="format"></param>
        /// <param name="preferred_transforms">For files collected with a specific transformation, the transformation to apply before getting the content of the file.</param>
        /// <returns></returns>
        public static string GetFile(Db db, long fileId, FormatType format = FormatType.Raw, params TextFileTransform.Transform[] preferred_transforms)
        {
            // With no transforms asked for, Default is looked up. Where no transform row exists,
            // the plain contents are returned.
            if (preferred_transforms.Length == 0)
            {
                preferred_transforms = new TextFileTransform.Transform[] { TextFileTransform.Transform.Default };
            }

            TextFileTransform.Transform? transform_failed;
            Blob data = GetFileData(db, fileId, out transform_failed, format, preferred_transforms);

            // A null result is a file with no stored blob. Where every transform found failed,
            // the contents come back with the failure, which is thrown.
            if (data == null)
                return null;

            else if (transform_failed != null)
                throw new TextFileTransformFailedException("text file transform failed");

            return data.ToString();
        }

        /// <summary>
        /// Get the content of the test collected file.  Transform the file content if preferred_transforms are entered; if more than one is entered, this function will use the first successful one.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="fileId"></param>
        /// <param name="transform_failed">Out parameter indicating if the <paramref name="preferred_transforms"/> found all failed.</param>
        /// <param name="format"></param>
        /// <param name="preferred_transforms">For files collected with a specific transformation, the transformation to apply before getting the content of the file.</param>
        /// <returns></returns>
        public static Blob GetFileData(Db db, long fileId, out TextFileTransform.Transform? transform_failed, FormatType format = FormatType.Raw, params TextFileTransform.Transform[] preferred_transforms)
        {
            H.IFileInfo file = null;

            transform_failed = null;

            // Lookup's result is used without a null check, so an unknown fileId fails on the next
            // line.
            file = FileInfo.Lookup(db, fileId);

            if (file.AreContentsCollectedInDatabase)
            {
                // The Html format reads the separately stored hex-dump blob. Every other format
                // reads the raw contents blob.
                long blobId = (format == FormatType.Html ? file.ContentsHtmlID : file.ContentsID);

                try
                {
                    // Transforms of the stored contents are tried in order. A failed one (its row
                    // stores 0 as its blob id) is remembered and the contents kept, and a success
                    // replaces blobId and stops the loop. If the transforms are [A, B], A failed and
                    // B has no row, the result is the contents with A recorded as failed.
                    foreach (TextFileTransform.Transform type in preferred_transforms)
                    {
                        TextFileTransform transform = TextFileTransform.Lookup(db, blobId, type);
                        if (transform != null)
                        {
                            if (transform.TransformedBlobId != 0)   // Found a successful preferred transform. We're done.
                            {
                                blobId = transform.TransformedBlobId;
                                transform_failed = null;
                                break;
                            }

                            transform_failed = transform.Type;      // Hold on to the failed transformation, in case all fails
                        }
                    }
                }
                catch (DbException)
                {
                }

                // A blob id of 0 means there is no usable content. This also happens when the
                // contents were never stored under this format.
                if (blobId == 0)
                {
                    return null;
                }

                return Blob.GetBlob(db, blobId);
            }

            // Reached only when the contents of this file were not stored in the database.
            throw new FileInfo.FileException("Invalid content");
        }

        [Obsolete("Use 'GetFile(Db db, long fileId, FormatType format = FormatType.Raw, params TextFileTransform.Transform[] preferred_transforms)' instead.")]
        public static string GetFile(Db db, long fileId, TextFileTransform.Transform transform_type, FormatType format = FormatType.Raw)
        {
            Blob data = GetFileData(db, fileId, transform_type, format);

            if (data == null)
                return null;

            return data.ToString();
        }

        [Obsolete("Use 'GetFileData(Db db, long fileId, out TextFileTransform.Transform? transform_failed, FormatType format = FormatType.Raw, params TextFileTransform.Transform[] preferred_transforms)' instead.")]
        public static Blob GetFileData(Db db, long fileId, TextFileTransform.Transform transform_type, FormatType format = FormatType.Raw)
        {
            H.IFileInfo file = null;

            file = FileInfo.Lookup(db, fileId);

            if (file.AreContentsCollectedInDatabase)
            {
                long blobId = (format == FormatType.Html ? file.ContentsHtmlID : file.ContentsID);

                try
                {
                    // Only a single transform is tried. When no row exists for it, the
                    // untransformed blob is returned.
                    TextFileTransform transform = TextFileTransform.Lookup(db, blobId, transform_type);
                    if (transform != null)
                    {
                        blobId = transform.TransformedBlobId;
                        // This exception is not a DbException, so it passes the catch below and
                        // reaches the caller.
                        if (transform.TransformedBlobId == 0)
                            throw new TextFileTransformFailedException("Text File Transformation failed.");
                    }
                }
                catch (DbException)
                {
                }

                return Blob.GetBlob(db, blobId);
            }

            throw new FileInfo.FileException("Invalid content");
        }
    }
}
