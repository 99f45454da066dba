using System;
using System.IO;
using Alvovio.Help;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>
    /// A copy of one St7z entry's values, taken when the archive is listed.
    /// </summary>
    public class St7zFileInfo : ZipFileInfo
    {
        public St7zFileInfo(IArchiveEntry e)
        {
            entrySize = (uint)e.CompressedSize;
            // only 7z entries carry attributes here; the library throws for the others
            attrib = e is SevenZipArchiveEntry ? (FileAttributes)(e.Attrib ?? 0) : 0;
            fileSize = (ulong)e.Size;
            packedSize = (ulong)e.CompressedSize;
            cTime = e.CreatedTime ?? DateTime.MinValue;
            aTime = e.LastAccessedTime ?? DateTime.MinValue;
            mTime = e.LastModifiedTime ?? DateTime.MinValue;
            filename = e.Key;
        }
    }
}
