using System;
using System.Collections.Generic;

using Alvovio.Help.DC;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// An OS has a variable number of items in diffetrnt classes, such as FileSystem etc.
    /// This is the base of the script item that collects file contents.
    /// </summary>
    public abstract class FileContentsScriptItem<T>: FileScriptItem<T> 
        where T:Os.ViewFiles
    {
        public int LastDays { get; set; }
        public int MostRecent { get; set; }
        public FileDateType MostRecentDateType { get; set; }
        public ulong SizeLimit { get; set; }

        public bool AllowExecutables { get; set; }

        public bool DeleteAfterCollecting { get; set; }

        private DateTime _mindate;

        /// <summary>
        /// Returns the input list unchanged when no filter applies: executables allowed, no day or
        /// count limits and no size limit (zero, or the default that no file size exceeds).
        /// </summary>
        protected override List<long> ApplyFilter(Db db, List<long> uids)
        {
            if (AllowExecutables && LastDays <= 0 && MostRecent <= 0 && (SizeLimit == 0 || SizeLimit >= (ulong)Int64.MaxValue))
            {
                return uids;
            }
            
            var results = new List<long>();

            List<IFileInfo> infos = new List<IFileInfo>();
            // Set before the loop because FilterAccepts compares against it; with LastDays 7 it is
            // now minus seven days, and it is unused when LastDays is zero or less.
            _mindate = DateTime.Now.AddDays(-LastDays);
            int found = 0;
            foreach (var uid in uids)
            {
                try
                {
                    var fi = FileInfo.Lookup(db, uid);

                    if (fi != null && FilterAccepts(fi))
                    {
                        results.Add(uid);
                        // Non-existent files are kept in infos but not counted, so MostRecent caps
                        // only existing files.
                        if (MostRecent > 0)
                        {
                            infos.Add(fi);
                            if (fi.Exists)
                            {
                                found++;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // If using MostRecent parameter (and more than N items found), sort by date and take the first N...
            if (MostRecent > 0 && found > MostRecent)
            {
                var datetype = this.MostRecentDateType;
                // Negated comparison sorts newest first, using the same date type as the age
                // filter.
                infos.Sort((IFileInfo a, IFileInfo b) => { return -a.GetDate(datetype).CompareTo(b.GetDate(datetype)); });
                results.Clear();
                found = 0;
                foreach (var info in infos)
                {
                    // Missing files sorted before the cutoff are still added without counting;
                    // with MostRecent 2 and dates new, missing, old, newest, three uids are
                    // returned.
                    if (found == MostRecent) break;
                    if (info.Exists) found++;
                    results.Add(info.UID);
                }
            }

            return results;
        }

        protected virtual bool FilterAccepts(IFileInfo info)
        {
            if (!AllowExecutables)
            {
                if (!FileInfoExt.IsCollectable(info))
                {
                    return false;
                }
            }

            // Age and size are checked only for existing files, so missing entries pass whenever
            // the executable rule allows them.
            if (info.Exists)
            {
                if (LastDays > 0)
                {
                    if (info.GetDate(this.MostRecentDateType) < _mindate) return false;
                }
            
                if (this.SizeLimit > 0)
                {
                    if (!AcceptSize(info)) return false;
                }
            }

            return true;
        }

        protected virtual bool AcceptSize(IFileInfo info)
        {
            if (info.Exists)
            {
                if (info.Size > this.SizeLimit) return false;
            }
            return true;
        }

        /// <summary>
        /// Default limit is Int64.MaxValue rather than zero, so size filtering is active but
        /// accepts any realistic file.
        /// </summary>
        public FileContentsScriptItem()
        {
            SizeLimit = (ulong)Int64.MaxValue;
        }

        protected bool DeleteFile(IFileInfo info)
        {
            string path = info.NativePath;
            // Rejects paths of three characters or fewer and any wildcard so the delete call can
            // only target one named file, never a root or pattern.
            if (path.Length > 3 &&  // should be at least "C:\"
                path.IndexOf('*') < 0 && // disallow wildcard char
                path.IndexOf('?') < 0 &&
                info.Exists &&
                info.Attributes != System.IO.FileAttributes.Directory)
            {
                if (Alvovio.Help.Globals.UserSdb.Current.Sdb.Settings.PlatformId != Alvovio.Help.Globals.PlatformId.Unix)
                {
                    return Alvovio.Diag.Framework.WinApi.FileSystem.DeleteFile(path, SystemView.Os64);
                }
                else
                {
                    System.IO.File.Delete(path);
                    // Success means the file is gone afterwards; File.Delete does not throw when
                    // the file is absent.
                    return !System.IO.File.Exists(path);
                }
            }
            return false;
        }
    }
}
