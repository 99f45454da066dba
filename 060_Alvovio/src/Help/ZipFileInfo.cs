/*
 * Copies the sizes, attributes, timestamps and name of a DotNetZip ZipEntry into plain settable
 * properties; the protected constructor leaves them all at defaults for subclasses.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace Alvovio.Help
{

    public class ZipFileInfo : IZipFileInfo
    {
        public ZipFileInfo(ZipEntry z)
        {
            // CompressedSize is a long cast to uint, which in the default unchecked context wraps
            // above uint.MaxValue; the ulong casts keep any non-negative size.
            entrySize = (uint)z.CompressedSize;
            attrib = z.Attributes;
            fileSize = (ulong)z.UncompressedSize;
            packedSize = (ulong)z.CompressedSize;
            cTime = z.CreationTime;
            aTime = z.AccessedTime;
            mTime = z.ModifiedTime;
            filename = z.FileName;
        }

        protected ZipFileInfo()
        {
        }

        public uint         entrySize       { get; set; }
        public FileAttributes attrib        { get; set; }
        public ulong        fileSize        { get; set; }
        public ulong        packedSize      { get; set; }
        public DateTime     cTime           { get; set; }
        public DateTime     aTime           { get; set; }
        public DateTime     mTime           { get; set; }
        public string       filename        { get; set; }
    }
}
