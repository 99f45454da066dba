using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// The old NGS file class
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
    public interface IFileInfo : IFsObject
    {
        /// <summary>
        /// Byte size of this file.
        /// </summary>
        UInt64 Size { get; set; }
        /// <summary>
        /// IDs of the stored contents and HTML contents rows, used when the contents are kept in
        /// the database.
        /// </summary>
        Int64 ContentsID { get; set; }
        Int64 ContentsHtmlID { get; set; }
        FormatType Format { get; set; }
        ContentPart ContentsPart { get; set; }
        string MD5 { get; set; }
        string SHA1 { get; set; }
        string SHA256 { get; set; }
        bool IsProtected { get; set; }
        ExecutableFileType ExeFileType { get; set; }
        SigStatusType SigStatus { get; set; }
        string Extension { get; set; }
        /// <summary>
        /// Contents may be kept in the database, the archive, or both; each has its own flag.
        /// </summary>
        bool AreContentsCollectedInDatabase { get; set; }
        bool IsHtmlContentCollectedInDatabase { get; set; }
        bool AreContentsCollectedInArchive { get; set; }
        bool AreContentsCollected { get; set; }
        IFileVersion Version { get; set; }                           
        string CollectedText { get; set; }

        /// <summary>
		/// Returns path in archive where file contents were collected in archive.
		/// Used for displaying information about the report in NGS.
        /// </summary>
        string GetPathInArchive ();

		/// <summary>
		/// Generate and insert HTML for a colelcted code file.
		/// </summary>
		/// <param name="db">Alvovio.Diag.Framework.Db to insert HTML in.</param>
		/// <param name="htmlStream">Stream containing HTML to insert.</param>
        /// <param name="streamEncoding">Encoding of HTML data in stream.</param>
        void AddHtml(Db db, Stream htmlStream, Blob.EncodingType streamEncoding);

        /// <summary>
        /// which picks the creation, access or modification date.
        /// </summary>
        DateTime GetDate (FileDateType which);
        // For NGS data cache 
        void Store (Db db);
        /// <summary>
        /// Sets the value that GetPathInArchive returns.
        /// </summary>
        void SetPathInArchive (string path);
    }
}
