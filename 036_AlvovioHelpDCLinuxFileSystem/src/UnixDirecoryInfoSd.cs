namespace Alvovio.Help.DC.LinuxFileSystem
{
    using Alvovio.Diag;
    using Alvovio.Diag.Framework;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Alvovio.Diag.Tables;
    using Alvovio.Help.DataCollector.FileSys;
    using Mono.Unix;

    /// <summary>
    ///  File system Directory stores what is in the db.
    /// </summary>
    public class UnixDirecoryInfoSd : UnixFs, IDirectoryInfo
    {
        /// <summary>
        /// Directory Columns, clr must read all of them.
        /// </summary>
        internal static Field[] dirColumns = new Field[] {FsDirectories.UID,
        FsDirectories.ParentDirectory_LTH,
        FsDirectories.Wow64ParentDirectory_LTH,
        FsDirectories.Name_LTH,
        FsDirectories.ShortName_LTH,
        FsDirectories.TimeCreated_LTH,
        FsDirectories.TimeAccessed_LTH,
        FsDirectories.TimeModified_LTH,
        FsDirectories.Attributes_LTH,
        FsDirectories.ReparseTag_LTH,
        FsDirectories.Exists_LTHD,
        FsDirectories.Error_LTHD,
        FsDirectories.Path_LTH,
        FsDirectories.IsComplete_LTHD};

        /// <summary>
        ///  Linux Directory Columns, clr must read all of them.
        /// </summary>
#pragma warning disable
        internal static Field[] dirColumnsLinux = new Field[] {
        FsDirectories.BlockAllocated_LTH,
        FsDirectories.BlockSize_LTH,
        FsDirectories.DeviceId_LTH,
        FsDirectories.DeviceType_LTH,
        FsDirectories.FileAccessPermission_LTH,
        FsDirectories.FileSpecialAttributes_LTH,
        FsDirectories.FileType_LTH,
        FsDirectories.Inode_LTH,
        FsDirectories.LinkCount_LTH,
        FsDirectories.OwnerGroupId_LTH,
        FsDirectories.OwnerUserId_LTH};
#pragma warning restore

        /// <summary>
        /// Initializes a new instance of the <see cref="UnixDirecoryInfoSd"/> class.
        /// </summary>
        public UnixDirecoryInfoSd()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnixDirecoryInfoSd" /> class.
        /// </summary>
        /// <param name="uid">A long value representing unique 'uid' of the filesystem object.</param>
        /// <param name="native_path">The native path of the fileSystem object.</param>
        public UnixDirecoryInfoSd(long uid, string native_path)
            : base(new UnixDirectoryInfo(native_path))
        {
            m_UID = uid;
            IsComplete = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnixDirecoryInfoSd"/> class
        /// with default attributes and the native path of the Unix file system object.
        /// </summary>
        /// <param name="uid">The 'uid' of the unix file system information object.</param>
        /// <param name="parent_uid">The UID of the parent fso.</param>
        /// <param name="canonical_path">The canonical path as computed by native code.</param>
        public UnixDirecoryInfoSd(long uid, long parent_uid, string canonical_path)
            : base(new UnixDirectoryInfo(canonical_path))
        {
            // UID and parent UID are set after the base has filled everything else from the live
            // path, and these two replace any earlier values.
            m_UID = uid;
            m_ParentUID = parent_uid;
            m_Attrib = 0;
            m_ReparseTag = 0;
            IsComplete = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnixDirecoryInfoSd" /> class.
        /// </summary>
        /// <param name="db">A valid reference to a Db object.</param>
        /// <param name="row">A DataRow contain result of Directory query.</param>
        /// <param name="parent">The parent fso.</param>
        /// <param name="offset">The column offset within the row.</param>
        public UnixDirecoryInfoSd(Db db, DataRow row, IDirectoryInfo parent = null, int offset = 0) : base(db, row, parent, offset)
        {
            try
            {
                // Columns 12 onward depend on dirColumnsLinux being added after dirColumns, as
                // LookupMultipleItems does.
                m_NativePath = row[offset + 12].ToString();
                // If a conversion throws, the exception is logged and swallowed. Fields after the
                // failing column keep the values set by the base constructor, and the object is
                // still returned.
                IsComplete = SdConvert.ChangeType(row[offset + 13], false);

                // Note the row order is BlocksAllocate then BlockSize, matching dirColumnsLinux,
                // not the order of the properties.
                BlocksAllocate = SdConvert.ChangeType(row[offset + 14], long.MinValue);
                BlockSize = SdConvert.ChangeType(row[offset + 15], long.MinValue);
                DeviceId = SdConvert.ChangeType(row[offset + 16], long.MinValue);
                DeviceType = SdConvert.ChangeType(row[offset + 17], long.MinValue);
                FileAccessPermission = SdConvert.ChangeType<UnixFileAccessPermissions>(row[offset + 18], 0);
                FileSpecialAttributes = SdConvert.ChangeType<UnixFileSpecialAttributes>(row[offset + 19], 0);
                // An enum's ToString is never empty, so any row that gets this far sets
                // HasPermissions true, even when the value is 0.
                if (!string.IsNullOrEmpty(FileAccessPermission.ToString()))
                {
                    m_HasPermission = true;
                }
                
                FileType = SdConvert.ChangeType<UnixFileTypes>(row[offset + 20], 0);
                Inode = SdConvert.ChangeType(row[offset + 21], long.MinValue);
                // The value is read as a long and cast to uint, so values outside the uint range
                // wrap around.
                LinkCount = (uint)SdConvert.ChangeType(row[offset + 22], (long)0);
                OwnerGroupId = SdConvert.ChangeType(row[offset + 23], long.MinValue);
                OwnerUserId = SdConvert.ChangeType(row[offset + 24], long.MinValue);
            }
            catch (Exception ex)
            {
                ConsoleExtensions.Log(DebugLog.Current, ex.Message);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnixDirecoryInfoSd"/> class.
        /// </summary>
        /// <param name="path">The native path of the directory.</param>
        /// <param name="uid">The 'uid' of the unix file system information object.</param>
        /// <param name="parent_uid">The UID of the parent fso.</param>
        /// <param name="errorCode">The error code.</param>
        public UnixDirecoryInfoSd(string path, long uid, long parent_uid, long errorCode)
        {
            // This constructor builds a placeholder for a directory that could not be read. It has
            // no Db and Exist is false, and the Unix fields get their constructor defaults of 0
            // and -1.
            m_Name = UnixPath.GetFileName(path);
            m_NativePath = path;
            m_UID = uid;
            m_ParentUID = parent_uid;
            m_Error = errorCode;
            m_Exist = false;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is complete.
        /// </summary>
        /// <value><c>true</c> if this instance is complete; otherwise, <c>false</c>.</value>
        public bool IsComplete
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the files under the directory.
        /// </summary>
        /// <param name="view">The view that provides the file system filter.</param>
        /// <returns>List of fileinfo objects</returns>
        public ICollection<IFileInfo> GetFiles(SystemView view)
        {
            ICollection<IFileInfo> files = null;
            DoDb(delegate (Db db)
            {
                files = FileUtils.LookupAllInDirectory(db, this, view);
            });
            return files;
        }
        /// <summary>
        /// Handle both passed in DB and creating a DB here.
        /// </summary>
        /// <param name="action">The action.</param>
        private void DoDb(Action<Db> action)
        {
            if (m_Db == null || m_Db.IsDisposed)
            {
                using (Db db = Globals.UserSdb.Current.OpenDb())
                {
                    action(db);
                }
            }
            else
            {
                action(m_Db);
            }
        }

        /// <summary>
        /// Gets a collection of sub-directories found under this directory at the file system level.
        /// </summary>
        /// <param name="view">The view that provides the file system filter.</param>
        /// <returns>
        /// A collection of sub-directories that are accessible
        /// through the given view of the file system.
        /// </returns>
        public ICollection<IDirectoryInfo> GetSubdirs(SystemView view)
        {
            SqlWhere clause = new SqlWhere();
            // This matches rows whose parent column equals this directory's UID, using the default
            // SqlWhere operator.
            clause.And<long>(FsDirectories.ParentDirectory_LTH, default(SqlWhere.Operator), UID);
            return LookupMultipleItems(clause);
        }

        /// <summary>
        /// Looks up multiple FileInfo (Directory) objects based on given query.
        /// </summary>
        /// <param name="clause">A SqlWhere object.</param>
        /// <returns>
        /// A collection of FsDirectory objects.
        /// </returns>
        private ICollection<IDirectoryInfo> LookupMultipleItems(SqlWhere clause)
        {
            List<IDirectoryInfo> dirs = new List<IDirectoryInfo>();

            DoDb(delegate(Db db)
            {
                Sql<FsDirectories> sql = new Sql<FsDirectories>(db);
                // Both field lists are added in this order because the row constructor reads
                // columns by index.
                sql.AddFields(UnixDirecoryInfoSd.dirColumns);
                sql.AddFields(UnixDirecoryInfoSd.dirColumnsLinux);
                sql.Where = clause;
                foreach (DataRow row in sql.ExecuteRows(0).Rows)
                {
                    // Each row is passed as (db, row, this), so children get this object as their
                    // Parent with no lookup. The Db is the one used for this lookup, which DoDb
                    // may dispose once the lookup ends.
                    dirs.Add(SdFactory.CreateArgs<IDirectoryInfo>(
                        (TranslationContext)1,
                        new object[] { db, row, this }));
                }
            });

            return dirs;
        }

        /// <summary>
        /// Gets the native path.
        /// </summary>
        /// <value>The native path.</value>
        public override string NativePath
        {
            // Returns the stored path rather than building one from the parent chain, because rows
            // and live objects both supply the full path.
            get
            {
                return m_NativePath;
            }
        }

        /// <summary>
        /// Stores the specified db.
        /// </summary>
        /// <param name="db">The db.</param>
        public void Store(Db db)
        {
            Sql<FsDirectories> sql = new Sql<FsDirectories>(db);
            sql.AddField(FsDirectories.UID, UID);
            sql.AddField(FsDirectories.ParentDirectory_LTH, ParentUID);
            sql.AddField(FsDirectories.Wow64ParentDirectory_LTH, Wow64ParentUID);
            sql.AddField(FsDirectories.Path_LTH, NativePath);
            sql.AddField(FsDirectories.Name_LTH, Name);
            sql.AddField(FsDirectories.ShortName_LTH, ShortName);
            sql.AddField(FsDirectories.TimeCreated_LTH, TimeCreated);
            sql.AddField(FsDirectories.TimeAccessed_LTH, TimeAccessed);
            sql.AddField(FsDirectories.TimeModified_LTH, TimeModified);
            sql.AddField(FsDirectories.Attributes_LTH, (int)Attributes);
            // The uint values are cast to int to fit the int column. The row constructor casts
            // them back.
            sql.AddField(FsDirectories.ReparseTag_LTH, (int)ReparseTag);
            sql.AddField(FsDirectories.IsComplete_LTHD, IsComplete);
            sql.AddField(FsDirectories.Exists_LTHD, Exists);
            sql.AddField(FsDirectories.Error_LTHD, (int)Error);
            sql.AddField(FsDirectories.BlockAllocated_LTH, BlocksAllocate);
            // BlockSize is cast to int and would lose its value above int.MaxValue. A
            // long.MinValue marker also becomes 0.
            sql.AddField(FsDirectories.BlockSize_LTH, (int)BlockSize);
            sql.AddField(FsDirectories.DeviceId_LTH, DeviceId);
            sql.AddField(FsDirectories.DeviceType_LTH, DeviceType);
            sql.AddField(FsDirectories.FileAccessPermission_LTH, (long)(uint)FileAccessPermission);
            sql.AddField(FsDirectories.FileSpecialAttributes_LTH, (long)(uint)FileSpecialAttributes);
            sql.AddField(FsDirectories.FileType_LTH, (long)(uint)FileType);
            sql.AddField(FsDirectories.Inode_LTH, Inode);
            sql.AddField(FsDirectories.LinkCount_LTH, (long)LinkCount);
            sql.AddField(FsDirectories.OwnerGroupId_LTH, OwnerGroupId);
            sql.AddField(FsDirectories.OwnerUserId_LTH, OwnerUserId);
            // This is a plain insert. Storing a UID that is already present depends on how the
            // table and Insert handle duplicates.
            sql.Insert((DbException.Throw)1);
        }
    }
}
