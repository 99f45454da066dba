/*
 * Provides the state shared by stored files and directories: identity, parent links, names, times,
 * attributes, reparse tag, existence and error code. Each constructor fills these either from a
 * Win32 find result, from an error, from a bare name, or from the first twelve columns of a
 * database row starting at an offset. Only the row constructor keeps a database, and DoDb
 * otherwise opens a temporary one from App.Current.Sdb for each call. Parent and Wow64Parent are
 * loaded lazily through DirectoryInfo.Lookup and cached, and NativePath is built by walking the
 * Parent chain.
 */
#region Using

using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Help.DataCollector.FileSys;
using LongPath = Alvovio.Diag.Os.LongPath;

#endregion

namespace Alvovio.Diag.Os
{
    using Framework;
    using Help.DC;
    using static Help.ReportException;
    using System;
    using System.Data;

    public abstract class FsObject : IFsObject
    {
        IDirectoryInfo m_parent;
        IDirectoryInfo m_wow64parent;
        /// <summary>
        /// Set only by the row constructor. When null or disposed, DoDb opens a short-lived
        /// database instead.
        /// </summary>
        protected Db m_db;

        protected FsObject() { }

        protected FsObject(Framework.WinApi.FileSystem.WIN32_FIND_DATA data, long uid, long parent_uid, long wow64parent_uid)
        {
            UID               = uid;
            ParentUID         = parent_uid;
            Wow64ParentUID    = wow64parent_uid;
            Name              = data.cFileName;
            ShortName         = data.cAlternate;
            // Each FILETIME is joined from its high and low halves into one 64-bit count, and
            // DateTime.FromFileTime then converts it to local time.
            TimeAccessed      = DateTime.FromFileTime(Framework.Win.SdConvertWin.MakeLong(data.ftLastAccessTime.dwHighDateTime, (uint)data.ftLastAccessTime.dwLowDateTime));
            TimeCreated       = DateTime.FromFileTime(Framework.Win.SdConvertWin.MakeLong(data.ftCreationTime.dwHighDateTime, (uint)data.ftCreationTime.dwLowDateTime));
            TimeModified      = DateTime.FromFileTime(Framework.Win.SdConvertWin.MakeLong(data.ftLastWriteTime.dwHighDateTime, (uint)data.ftLastWriteTime.dwLowDateTime));
            Exists            = true;
            Error             = 0;
            Attributes        = data.dwFileAttributes;
            // In WIN32_FIND_DATA, dwReserved0 carries the reparse tag when the entry is a reparse
            // point.
            ReparseTag        = data.dwReserved0;
        }

        protected FsObject(string name, Framework.Win.WinError error, long uid, long parent_uid, long wow64parent_uid)
        {
            UID               = uid;
            ParentUID         = parent_uid;
            Wow64ParentUID    = wow64parent_uid;
            Name              = name;
            ShortName         = name;
            // Times have no known value for an unreadable entry, so DateTime.MinValue marks them.
            TimeAccessed      = TimeCreated = TimeModified = DateTime.MinValue;
            Exists            = false;
            Error             = (uint)error;
            Attributes        = 0;
            ReparseTag        = 0;
        }

        protected FsObject(string name, long uid)
        {
            UID               = uid;
            // Zero parent uids make Parent and Wow64Parent return null and make NativePath fall
            // back to Name.
            ParentUID         = 0;
            Wow64ParentUID    = 0;
            Name              = name;
            ShortName         = name;
            TimeAccessed      = TimeCreated = TimeModified = DateTime.MinValue;
            Exists            = true;
            Error             = 0;
            Attributes        = 0;
            ReparseTag        = 0;
        }

        protected FsObject(Db db, DataRow row, IDirectoryInfo parent = null, int offset = 0)
        {
            if (db == null) throw new ArgumentNullException("db");
            if (row == null) throw new ArgumentNullException("row");
            m_db              = db;
            UID               = row[offset + 0].ChangeType(0L);
            ParentUID         = row[offset + 1].ChangeType(0L);
            Wow64ParentUID    = row[offset + 2].ChangeType(0L);
            Name              = row[offset + 3].ToString();
            ShortName         = row[offset + 4].ToString();
            TimeCreated       = row[offset + 5].ChangeType(DateTime.MinValue);
            TimeAccessed      = row[offset + 6].ChangeType(DateTime.MinValue);
            TimeModified      = row[offset + 7].ChangeType(DateTime.MinValue);
            // Missing or null columns fall back to the defaults passed to ChangeType, for example
            // 0 for attributes and false for Exists.
            Attributes        = (FileAttributes)row[offset + 8].ChangeType(0);
            ReparseTag        = (uint)row[offset + 9].ChangeType(0);
            Exists            = row[offset + 10].ChangeType(false);
            Error             = (uint)row[offset + 11].ChangeType(0);
            // The supplied parent is kept only when its UID matches one of the two parent links. A
            // match on both fills both.
            if (parent != null)
            {
                if (parent.UID == ParentUID)        m_parent = parent;
                if (parent.UID == Wow64ParentUID)   m_wow64parent = parent;
            }
        }

        public long       UID               { get; private set; }
        public long       ParentUID         { get; private set; }
        public long       Wow64ParentUID    { get; private set; }
        public string     Name              { get; protected set; }
        public string     ShortName         { get; private set; }
        public virtual string NativePath
        {
            // Combines names up the Parent chain, and each uncached parent may cost a database
            // lookup.
            get { return Parent != null ? System.IO.Path.Combine(Parent.NativePath, Name) : Name; }
        }
        public DateTime   TimeCreated       { get; private set; }
        public DateTime   TimeAccessed      { get; private set; }
        public DateTime   TimeModified      { get; private set; }
        public bool       Exists            { get; private set; }
        public long       Error             { get; private set; }
        public FileAttributes    Attributes        { get; private set; }
        public uint       ReparseTag        { get; private set; }
        public bool       IsError
        {
            get { return Error != 0; }
        }
        public virtual bool HasPermissions { get; set; }

        protected void DoDb(System.Action<Db> action)
        {
            // A temporary database is disposed as soon as the action returns, so the action must
            // not keep it.
            if (m_db == null || m_db.IsDisposed)
                using (Db db = App.Current.Sdb.OpenDb()) action(db);
            else
                action(m_db);
        }       

        public IDirectoryInfo Parent
        {
            get
            {
                // A zero link means no parent, so no query is made.
                if (ParentUID == 0) return null;
                if (m_parent == null) DoDb(db => m_parent = DirectoryInfo.Lookup(db, ParentUID));
                return m_parent;
            }
            // Lets callers supply a known parent and skip the lazy lookup.
            set { m_parent = value; }
        }

        public IDirectoryInfo Wow64Parent
        {
            get
            {
                if (Wow64ParentUID == 0) return null;
                if (m_wow64parent == null) DoDb(db => m_wow64parent = DirectoryInfo.Lookup(db, Wow64ParentUID));
                return m_wow64parent;
            }
            set { m_wow64parent = value; }
        }

        public static bool IsPresent(IFsObject fsObject)
        {
            return Help.DataCollector.FileSys.FileUtils.IsPresent(fsObject);
        }
    }
}
