/*
 * Settable metadata for one archive entry: sizes, attributes, three timestamps and name.
 */
using System;
using System.IO;

namespace Alvovio.Help
{    
    public interface IZipFileInfo
    {
        uint        entrySize   { get; set; }
        FileAttributes attrib   { get; set; }
        /// <summary>
        /// fileSize and packedSize are both 64-bit, while entrySize is only 32-bit.
        /// </summary>
        ulong       fileSize    { get; set; }
        ulong       packedSize  { get; set; }
        DateTime    cTime       { get; set; }
        DateTime    aTime       { get; set; }
        DateTime    mTime       { get; set; }
        string      filename    { get; set; }
    }
}
