namespace Alvovio.Help.DC.LinuxFileSystem
{
    using System.Data;
    using Mono.Unix;
    using Mono.Unix.Native;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Tables;

    /// <summary>
    /// UnixFs, common code for unix/osx/win
    /// </summary>
    public abstract class UnixFs : BaseFs, IUnixFs
    {
        /// <summary>
        /// Unix fields default to long.MinValue as a "not read" marker, and permissions default to
        /// 0666.
        /// </summary>
        protected long m_BlockSize = unchecked((long)0x8000000000000000);
        protected long m_BlocksAllocate = unchecked((long)0x8000000000000000);
        protected long m_DeviceId = unchecked((long)0x8000000000000000);
        protected long m_DeviceType = unchecked((long)0x8000000000000000);
        protected UnixFileAccessPermissions m_FileAccessPermission = UnixFileAccessPermissions.UserReadWrite | UnixFileAccessPermissions.GroupReadWrite | UnixFileAccessPermissions.OtherReadWrite;
        protected Mono.Unix.UnixFileSystemInfo m_Fso = null; 
        protected UnixFileSpecialAttributes m_FileSpecialAttributes;
        protected UnixFileTypes m_FileType = UnixFileTypes.None;
        protected long m_Inode = unchecked((long)0x8000000000000000);
        protected uint m_LinkCount;
        protected long m_OwnerGroupId = unchecked((long)0x8000000000000000);
        protected long m_OwnerUserId = unchecked((long)0x8000000000000000);
        protected System.DateTime m_StatusChangedTime = System.DateTime.MinValue;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UnixFs"/> class.
        /// </summary>
        public UnixFs()
        {
            // The parameterless constructor replaces those markers with zeros and -1 for inode and
            // owner ids. Code that reads these values cannot use long.MinValue to spot an unread
            // value on objects built this way.
            BlockSize = 0;
            BlocksAllocate = 0;
            DeviceId = 0;
            DeviceType = 0;
            FileAccessPermission = 0;
            FileSpecialAttributes = 0;
            FileType = 0;
            Inode = -1;
            LinkCount = 0;
            OwnerGroupId = -1;
            OwnerUserId = -1;
            StatusChangedTime = System.DateTime.MinValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnixFs"/> class.
        /// </summary>
        /// <param name="fso">A valid reference to a UnixFileSystemInfo object.</param>
        public UnixFs(Mono.Unix.UnixFileSystemInfo fso)
        {
            // All fields are reset first, so a null fso leaves the "not read" markers in place,
            // Exists false and Error at -1.
            m_BlockSize = long.MinValue;
            m_BlocksAllocate = long.MinValue;
            m_DeviceId = long.MinValue;
            m_DeviceType = long.MinValue;
            m_FileAccessPermission = UnixFileAccessPermissions.UserReadWrite | UnixFileAccessPermissions.GroupReadWrite | UnixFileAccessPermissions.OtherReadWrite; // 0666
            m_FileType = UnixFileTypes.None;
            m_Inode = long.MinValue;
            m_OwnerGroupId = long.MinValue;
            m_OwnerUserId = long.MinValue;
            m_StatusChangedTime = System.DateTime.MinValue;

            m_Fso = fso;

            if (m_Fso != null)
            {
                m_BlockSize = m_Fso.BlockSize;
                // The unsigned counts from Mono.Posix are cast to long or uint. A value above the
                // signed range would become negative.
                m_BlocksAllocate = (long)m_Fso.BlocksAllocated;
                m_DeviceId = m_Fso.Device;
                m_DeviceType = (long)m_Fso.DeviceType;
                m_FileAccessPermission = (UnixFileAccessPermissions)m_Fso.FileAccessPermissions;
                m_FileSpecialAttributes = (UnixFileSpecialAttributes)m_Fso.FileSpecialAttributes;
                m_FileType = (UnixFileTypes)m_Fso.FileType;
                m_Inode = (long)m_Fso.Inode;
                m_LinkCount = (uint)m_Fso.LinkCount;
                m_OwnerGroupId = m_Fso.OwnerGroupId;
                m_OwnerUserId = m_Fso.OwnerUserId;
                m_StatusChangedTime = m_Fso.LastStatusChangeTimeUtc;

                m_Name = m_Fso.Name;
                m_NativePath = m_Fso.FullName;

                m_TimeAccessed = m_Fso.LastAccessTimeUtc;
                // Creation time stays MinValue because the Unix stat data read here carries no
                // birth time. StatusChangedTime holds ctime.
                m_TimeCreated = System.DateTime.MinValue;
                m_TimeModified = m_Fso.LastWriteTimeUtc;

                // Only a non-null fso marks the object as existing with error 0.
                m_Exist = true;
                m_Error = unchecked((long)0);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnixFs"/> class.
        /// </summary>
        /// <param name="db">A database reference.</param>
        /// <param name="row">A data row for Linux data fields.</param>
        /// <param name="parent">A directory info (parent) object.</param>
        /// <param name="offset">The column offset within the row.</param>
        protected UnixFs(Db db, DataRow row, IDirectoryInfo parent = null, int offset = 0) : base(db)
        {
            if (db == null)
            {
                throw new System.ArgumentNullException("db");
            }

            if (row == null)
            {
                throw new System.ArgumentNullException("row");
            }

            // Columns 0 to 11 must match the first twelve entries of UnixDirecoryInfoSd.dirColumns
            // in the same order. Offset lets these columns start later in a joined row.
            m_UID = SdConvert.ChangeType(row[offset + 00], (long)0);
            m_ParentUID = SdConvert.ChangeType(row[offset + 01], (long)0);
            m_Wow64ParentUID = SdConvert.ChangeType(row[offset + 02], (long)0);
            // A DBNull value becomes an empty string through ToString, never null.
            m_Name = row[offset + 03].ToString();
            m_shortName = row[offset + 04].ToString();
            m_TimeCreated = SdConvert.ChangeType(row[offset + 05], System.DateTime.MinValue);
            m_TimeAccessed = SdConvert.ChangeType(row[offset + 06], System.DateTime.MinValue);
            m_TimeModified = SdConvert.ChangeType(row[offset + 07], System.DateTime.MinValue);
            m_Attrib = (System.IO.FileAttributes)SdConvert.ChangeType(row[offset + 08], (int)0);
            // ReparseTag is stored as a signed int by Store and cast back to uint here, so tags
            // above int.MaxValue come back unchanged.
            m_ReparseTag = (uint)SdConvert.ChangeType(row[offset + 09], 0);

            m_Exist = SdConvert.ChangeType(row[offset + 10], false);
            m_Error = SdConvert.ChangeType(row[offset + 11], (int)0);

            // set only if right parent, typically from GetFiles/GetDirs/GetSubdirs
            if ((parent != null) && (parent.UID == ParentUID))
            {
                m_ParentDirInfo = parent;
            }
        }

        /// <summary>
        /// Gets or sets the 'BlockSize' of the unix file system object.
        /// </summary>
        /// <value>The 'BlockSize' of the unix file system object.</value>
        public long BlockSize
        {
            get { return m_BlockSize; }
            set { m_BlockSize = value; }
        }
        
        /// <summary>
        /// Gets or sets the 'BlocksAllocate' of the unix file system object.
        /// </summary>
        /// <value>The 'BlocksAllocate' of the unix file system object.</value>
        public long BlocksAllocate
        {
            get { return m_BlocksAllocate; }
            set { m_BlocksAllocate = value; }
        }

        /// <summary>
        /// Gets or sets the 'DeviceId' of the unix file system object.
        /// </summary>
        /// <value>The 'DeviceId' of the unix file system object.</value>
        public long DeviceId
        {
            get { return m_DeviceId; }
            set { m_DeviceId = value; }
        }

        /// <summary>
        /// Gets or sets the 'DeviceType' of the unix file system object.
        /// </summary>
        /// <value>The 'DeviceType' of the unix file system object.</value>
        public long DeviceType
        {
            get { return m_DeviceType; }
            set { m_DeviceType = value; }
        }

        /// <summary>
        /// Gets or sets the 'FileAccessPermission' of the unix file system object.
        /// </summary>
        /// <value>The 'FileAccessPermission' of the unix file system object.</value>
        public UnixFileAccessPermissions FileAccessPermission
        {
            get { return m_FileAccessPermission; }
            set { m_FileAccessPermission = value; }
        }

        /// <summary>
        /// Gets or sets the 'FileSpecialAttributes' of the unix file system object.
        /// </summary>
        /// <value>The 'FileSpecialAttributes' of the unix file system object.</value>
        public UnixFileSpecialAttributes FileSpecialAttributes
        {
            get { return m_FileSpecialAttributes; }
            set { m_FileSpecialAttributes = value; }
        }

        /// <summary>
        /// Gets or sets the 'FileType' of the unix file system object.
        /// </summary>
        /// <value>The 'FileType' of the unix file system object.</value>
        public UnixFileTypes FileType
        {
            get { return m_FileType; }
            set { m_FileType = value; }
        }

        /// <summary>
        /// Gets or sets the 'Inode' of the unix file system object.
        /// </summary>
        /// <value>the 'Inode' of the unix file system object.</value>
        public long Inode
        {
            get { return m_Inode; }
            set { m_Inode = value; }
        }

        /// <summary>
        /// Gets or sets the 'LinkCount' of the unix file system information.
        /// </summary>
        /// <value>the 'LinkCount' of the unix file system infomation.</value>
        public uint LinkCount
        {
            get { return m_LinkCount; }
            set { m_LinkCount = value; }
        }

        /// <summary>
        /// Gets or sets the 'OwnerGroupId' of the unix file system object.
        /// </summary>
        /// <value>The 'OwnerGroupId' of the unix file system object.</value>
        public long OwnerGroupId
        {
            get { return m_OwnerGroupId; }
            set { m_OwnerGroupId = value; }
        }

        /// <summary>
        /// Gets or sets the 'OwnerUserId' of the unix file system object.
        /// </summary>
        /// <value>The 'OwnerUserId' of the unix file system object.</value>
        public long OwnerUserId
        {
            get { return m_OwnerUserId; }
            set { m_OwnerUserId = value; }
        }

        /// <summary>
        /// Gets or sets the 'StatusChangedTime' of the unix file system information.
        /// </summary>
        /// <value>the 'StatusChangedTime' of the unix file system infomation.</value>
        public System.DateTime StatusChangedTime
        {
            get { return m_StatusChangedTime; }
            set { m_StatusChangedTime = value; }
        }
    }
}
