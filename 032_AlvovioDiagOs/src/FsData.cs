/*
 * Holds one file-system entry: either a Win32 find-data record from a successful lookup, or a path
 * with the error that stopped the lookup. Size and the times are rebuilt from the raw record on
 * each read, and IsSameAs uses them to tell whether two snapshots of an entry differ.
 */
using System;
using System.IO;

using Microsoft.Win32;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    public class FsData
    {
        public Alvovio.Diag.Framework.WinApi.FileSystem.WIN32_FIND_DATA Data;

        public FsData(Alvovio.Diag.Framework.WinApi.FileSystem.WIN32_FIND_DATA data)
        {
            this.Data = data;
            this.Error = WinError.NoError;
            this.Path = data.cFileName;
        }

        public FsData(string path, WinError error)
        {
            this.Error = error;
            this.Path = path;
        }

        private bool AreStringsEqual(string s1, string s2)
        {
            // Two nulls count as equal, a null against a non-null string does not, and
            // string.Equals compares ordinally, so case matters.
            return (s1 == null && s2 == null) || (s1 != null && s1.Equals(s2));
        }

        public bool IsSameAs(FsData that)
        {
            if (that == null) return false;

            // Attributes and last-access time are not compared, so an entry that only changed
            // those still counts as the same.
            if (
                AreStringsEqual(this.Data.cFileName, that.Data.cFileName) &&
                AreStringsEqual(this.Data.cAlternate, that.Data.cAlternate) &&
                this.Size == that.Size &&
                this.TimeCreated.Equals(that.TimeCreated) &&
                this.TimeModified.Equals(that.TimeModified)
             ) return true;
             
             return false;
         }

        public WinError Error { get; private set; }
        public string Path { get; private set; }

        public bool Exists
        {
            // Exists reflects only that the lookup reported no error, not a fresh check of the
            // disk.
            get { return this.Error == WinError.NoError; }
        }

        public ulong Size 
        {
            get {
               return SdConvertWin.MakeUlong(this.Data.nFileSizeHigh, this.Data.nFileSizeLow);
            }
        }

        public DateTime TimeCreated { 
            get {
               // The unchecked cast keeps the low word's bits when its top bit is set instead of
               // throwing, and FromFileTime yields local time.
               return DateTime.FromFileTime(SdConvertWin.MakeLong(this.Data.ftCreationTime.dwHighDateTime, unchecked((uint)(this.Data.ftCreationTime.dwLowDateTime))));
            }

        }
        public DateTime TimeModified
        {
            get
            {
                return DateTime.FromFileTime(SdConvertWin.MakeLong(this.Data.ftLastWriteTime.dwHighDateTime, unchecked((uint)(this.Data.ftLastWriteTime.dwLowDateTime))));
            }
        }

        public bool IsDirectory
        {
            get
            {
                // Only the Directory flag is masked, so a directory that also carries other
                // attribute bits still counts as one.
                return (this.Data.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory;
            }
        }

        public bool IsFile
        {
            get
            {
                return !this.IsDirectory;
            }
        }
    }
}
