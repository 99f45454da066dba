/*
 * Models a directory recorded in the FsDirectories table. An instance is built from a live
 * enumeration result, from an error, from a bare native path or from a stored database row, and
 * can write itself back with Store. FsObject reads row positions 0 to 11, and this class adds the
 * path at 12 and the completion flag at 13, matching the order of the columns array. Instance
 * queries such as GetSubdirs, GetFiles and HasPermissions go through DoDb, which reuses the row's
 * database while it is still open. Most static lookups forward to FileSys.DirUtils.
 */
#region Using

using System.Data;
using System.Security.AccessControl;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using FileSys = Alvovio.Help.DataCollector.FileSys;

#endregion

namespace Alvovio.Diag.Os
{
    using Framework;
    using Framework.Win;
    using Help.DC;
    using static Help.ReportException;
    using System;
    using System.Collections.Generic;

    public class DirectoryInfo : FsObject, IDirectoryInfo
    {
        /// <summary>
        /// Holds the full native path, so NativePath here never walks the Parent chain the way the
        /// base getter does.
        /// </summary>
        string m_path;
        /// <summary>
        /// Cache for HasPermissions: null until a query succeeds or a value is assigned.
        /// </summary>
        bool? _has_permissions;

        public class DirectoryException : Exception { public DirectoryException(string reason) : base(reason) { } }

        public DirectoryInfo() { }

        /// <summary>
        /// The base constructor uses the whole native path as Name and ShortName and leaves both
        /// parent uids at 0, so the object acts as a root that exists.
        /// </summary>
        public DirectoryInfo(long uid, string native_path) : base(native_path, uid)
        {
            m_path        = native_path;
            IsComplete    = false;
        }

        /// <summary>
        /// Takes the enumeration data wrapped in FsData, so name, times, attributes and reparse tag
        /// come from the live file system and Exists is true.
        /// </summary>
        public DirectoryInfo(FsData data, long uid, long parent_uid, long wow64parent_uid, string canonical_path)
            : base(data.Data, uid, parent_uid, wow64parent_uid)
        {
            m_path        = canonical_path;
            IsComplete    = false;
        }

        /// <summary>
        /// Records a directory that could not be read: Name is the last component of the canonical
        /// path, Exists is false and the Windows error code is kept.
        /// </summary>
        public DirectoryInfo(WinError error, long uid, long parent_uid, long wow64parent_uid, string canonical_path)
            : base(LongPath.GetFilename(canonical_path), error, uid, parent_uid, wow64parent_uid)
        {
            m_path        = canonical_path;
            IsComplete    = false;
        }

        /// <summary>
        /// The base reads columns offset+0 to offset+11, and this reads the path and completion
        /// flag from the two columns after them. A nonzero offset lets the directory columns start
        /// partway through a joined row.
        /// </summary>
        public DirectoryInfo(Db db, DataRow row, IDirectoryInfo parent = null, int offset = 0)
            : base(db, row, parent, offset)
        {
            m_path        = row[offset + 12].ToString();
            IsComplete    = row[offset + 13].ChangeType(false);
        }

        public override string NativePath { get { return m_path; } }
        public bool            IsComplete { get; private set; }

        public ICollection<IDirectoryInfo> GetSubdirs(SystemView view)
        {
            // GetSubdirs compares against exactly one parent column, so a combined or empty view
            // is rejected.
            if (!view.IsSingle()) throw new ArgumentOutOfRangeException("view", view, "Invalid view.");
            SqlWhere clause = new SqlWhere();
            // Default view follows the ordinary parent link, and any other single view follows the
            // Wow64 parent link.
            if (view == SystemView.Default) clause.And(FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.Eq, UID);
            else                            clause.And(FsDirectories.Wow64ParentDirectory_LTH, SqlWhere.Operator.Eq, UID);
            return LookupMultipleItems(clause);
        }

        public ICollection<IFileInfo> GetFiles(SystemView view)
        {
            ICollection<IFileInfo> files = null;
            // The result is assigned inside the lambda because DoDb returns nothing.
            DoDb(db => files = FileInfo.LookupAllInDirectory(db, this, view));
            return files;
        }

        public override bool HasPermissions
        {
            get
            {
                // The lookup runs only while nothing is cached. If the query throws, the cache
                // stays empty, false is returned, and the next read tries again.
                if (!_has_permissions.HasValue)
                {
                    DoDb(db =>
                    {
                        try
                        {
                            var p = new Sql<PermissionsOwner>(db);
                            // Counts permission rows whose item type is Directory and whose item
                            // uid is this directory's UID. Any such row makes the value true.
                            p.Where.And(PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.Eq, (int)SecurityDescriptor.Kind.Directory)
                                   .And(PermissionsOwner.ItemUID_LTH, SqlWhere.Operator.Eq, UID);
                            _has_permissions = p.RowCount() > 0;
                        }
                        catch
                        {
                            
                        }
                    }); 
                }
                return _has_permissions ?? false;
            }

            set
            {
                _has_permissions = value;
            }
        }

        /// <summary>
        /// Inserts one FsDirectories row from the current values, with the path and completion flag
        /// at the same table fields that the row constructor reads back.
        /// </summary>
        internal void Store(Db db)
        {
            var i = new Sql<Tables.FsDirectories>(db);
            i.AddField(FsDirectories.UID, UID);
            i.AddField(FsDirectories.ParentDirectory_LTH, ParentUID);
            i.AddField(FsDirectories.Wow64ParentDirectory_LTH, Wow64ParentUID);
            i.AddField(FsDirectories.Path_LTH, NativePath);
            i.AddField(FsDirectories.Name_LTH, Name);
            i.AddField(FsDirectories.ShortName_LTH, ShortName);
            i.AddField(FsDirectories.TimeCreated_LTH, TimeCreated);
            i.AddField(FsDirectories.TimeAccessed_LTH, TimeAccessed);
            i.AddField(FsDirectories.TimeModified_LTH, TimeModified);
            i.AddField(FsDirectories.Attributes_LTH, (int)Attributes);
            i.AddField(FsDirectories.ReparseTag_LTH, (int)ReparseTag);
            i.AddField(FsDirectories.IsComplete_LTHD, IsComplete);
            i.AddField(FsDirectories.Exists_LTHD, Exists);
            i.AddField(FsDirectories.Error_LTHD, (int)Error);
            i.Insert(DbException.Throw.Yes);
        }

        /// <summary>
        /// A null column in a joined row gives an empty string from ToString, so an empty value at
        /// the given position means the row carries no directory.
        /// </summary>
        internal static bool IsPresentInRow(DataRow row, int offset) { return !string.IsNullOrEmpty(row[offset].ToString()); }

        /// <summary>
        /// The order must match the row constructors: positions 0 to 11 for FsObject, then Path at
        /// 12 and IsComplete at 13. Reordering it shifts every value read back.
        /// </summary>
        internal static Field[] columns =
        {
            FsDirectories.UID, FsDirectories.ParentDirectory_LTH, FsDirectories.Wow64ParentDirectory_LTH, FsDirectories.Name_LTH, FsDirectories.ShortName_LTH, FsDirectories.TimeCreated_LTH, FsDirectories.TimeAccessed_LTH,
            FsDirectories.TimeModified_LTH, FsDirectories.Attributes_LTH, FsDirectories.ReparseTag_LTH, FsDirectories.Exists_LTHD, FsDirectories.Error_LTHD, FsDirectories.Path_LTH, FsDirectories.IsComplete_LTHD
        };

        // get the interface...
        public static IDirectoryInfo Lookup(Db db, long uid, IDirectoryInfo parent = null)
        {
            return FileSys.DirUtils.Lookup(db, uid, parent);
        }

        static IDirectoryInfo LookupSingleItem(Db db, SqlWhere clause, IDirectoryInfo parent = null)
        {
            return FileSys.DirUtils.LookupSingleItem(db, clause, parent);
        }

        ICollection<IDirectoryInfo> LookupMultipleItems(SqlWhere clause)
        {   
            List<IDirectoryInfo> dirs = new List<IDirectoryInfo>();
            DoDb(db =>
            {
                var i = new Sql<Tables.FsDirectories>(db);
                i.AddFields(columns);
                i.Where = clause;
                // Each child gets this directory as its parent hint, so the FsObject constructor
                // links m_parent or m_wow64parent without another lookup.
                foreach (DataRow row in i.ExecuteRows(0).Rows)
                    dirs.Add(new DirectoryInfo(db, row, this));
            });
            return dirs;
        }

        public static IDirectoryInfo LookupByPath(Db db, string bare_path, SystemView view)
        {
            return FileSys.DirUtils.LookupByPath(db, bare_path, view);
        }

        /// <summary>
        /// Resolves a path one component at a time, from the root down.
        /// </summary>
        static IDirectoryInfo FollowDirChain(Db db, string bare_path, SystemView view)
        {
            string d = LongPath.GetDirectory_NoPrefix(bare_path), f = LongPath.GetFilename(bare_path);
            // A path with no directory part is treated as a root: it must have parent 0 and a path
            // equal to bare_path under the LCaseEq comparison.
            if (string.IsNullOrEmpty(d))
            {
                SqlWhere where = new SqlWhere();
                where.And(FsDirectories.ParentDirectory_LTH, SqlWhere.Operator.Eq, 0L)
                     .And(FsDirectories.Path_LTH, SqlWhere.Operator.LCaseEq, bare_path);
                return LookupSingleItem(db, where);
            }
            // Recurses on the directory part first, then looks up the last component under the
            // result. If any link is missing, null is returned.
            IDirectoryInfo dir = FollowDirChain(db, d, view);
            if (dir == null) return null;
            return LookupByName(db, dir, f, view);
        }

        public static IDirectoryInfo LookupByName(Db db, IDirectoryInfo parent_dir, string name, SystemView view)
        {
            return FileSys.DirUtils.LookupByName(db, parent_dir, name, view);
        }

        public static IDirectoryInfo LookupFromRegistryValue(Db db, string keyPath, string valueName, SystemView view = SystemView.Default)
        {
            RegistryCollector rc = new RegistryCollector(db);
            IFileInfoCollector fc = SdFactory.CreateArgs<IFileInfoCollector>(TranslationContext.Settings, db);
            long stregvalue_uid = 0;
            // Collects the registry value first, then collects the directory named by its expanded
            // text with surrounding quotes removed.
            try
            {
                stregvalue_uid = rc.CollectValue(keyPath, valueName, view);
                StRegValue v = StRegValue.Lookup(db, stregvalue_uid);
                if (!v.IsPresent()) throw new DirectoryException("No value");
              
                // Now look up directory state....
                long uid = fc.CollectDirectoryInfo(Framework.WinApi.Path.UnquoteSpaces(v.ExpandedValue), view);
                IDirectoryInfo d = Lookup(db, uid);
                if (IsPresent(d)) return d;
            }
            catch (Exception)
            {
            }

            // Every failure path ends here, including a missing value, a failed collection or a
            // directory that is not present, so callers only see FileInfo.FileException.
            throw new FileInfo.FileException("No directory");
        }

        public static ICollection<IDirectoryInfo> LookupAllRoots(Db db)
        {
            return FileSys.DirUtils.LookupAllRoots(db);
        }

        public static string LookupPath(Db db, long uid)
        {
            return FileSys.DirUtils.LookupPath(db, uid);
        }

        public static ICollection<IDirectoryInfo> LookupWithConditions(Db db, SqlWhere clause)
        {
            return FileSys.DirUtils.LookupWithConditions(db, clause);
        }

        public static ICollection<IDirectoryInfo> LookupDirsInGroups(Db db, List<string> groups, SqlWhere clause)
        {
            return FileSys.DirUtils.LookupDirsInGroups(db, groups, clause);
        }

        public static ICollection<IDirectoryInfo> LookupAllWithPermissions(Db db)
        {
            return FileSys.DirUtils.LookupAllWithPermissions(db);
        }
    }
}
