namespace Alvovio.Help.DC.LinuxFileSystem
{
    using Alvovio.Diag.Framework;
    using System;
    using System.IO;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using Alvovio.Help.DataCollector.FileSys;
    using Mono.Unix.Native;
    using Mono.Unix;

    /// <summary>
    /// Base FileSystem class for files and directories
    /// </summary>
    public abstract class BaseFs : IFsObject
    {
        /// <summary>
        /// Defaults mark a record that has not been filled: times at DateTime.MinValue, parent UID
        /// -1, and UID and Wow64 parent UID at long.MinValue (0x8000000000000000 read as a signed
        /// long).
        /// </summary>
        protected FileAttributes m_Attrib = FileAttributes.Normal;
        protected Db m_Db;
        protected bool m_Exist;
        /// <summary>
        /// Error stays -1 until a source sets it; the live-file constructor sets 0 and the row
        /// constructor reads it from the row.
        /// </summary>
        protected long m_Error = -1;
        protected bool m_HasPermission = false;
        protected bool m_IsError = false;
        protected string m_Name = String.Empty;
        protected string m_NativePath = String.Empty;
        protected IDirectoryInfo m_ParentDirInfo = null;
        protected long m_ParentUID = -1;
        protected uint m_ReparseTag;
        protected string m_shortName = String.Empty;
        protected DateTime m_TimeAccessed = DateTime.MinValue;
        protected DateTime m_TimeCreated = DateTime.MinValue;
        protected DateTime m_TimeModified = DateTime.MinValue;
        /// <summary>
        /// The unchecked cast turns the top-bit-only pattern into long.MinValue, which no real UID
        /// takes here.
        /// </summary>
        protected long m_UID = unchecked((long)0x8000000000000000);
        protected long m_Wow64ParentUID = unchecked((long)0x8000000000000000);
        protected IDirectoryInfo m_Wow64Parent = null;
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseFs" /> class.
        /// </summary>
        public BaseFs()
        {
            // With no Db, DoDb opens a fresh database for each call and disposes it afterward.
            m_Db = null;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseFs" /> class.
        /// </summary>
        /// <param name="db">A valid reference to a Db object.</param>
        public BaseFs(Db db)
        {
            m_Db = db;
        }
        /// <summary>
        /// Gets or sets the file attributes.
        /// </summary>
        /// <value>The file attributes.</value>
        public FileAttributes Attributes
        {
            get { return m_Attrib; }
            set { m_Attrib = value; }
        }

        /// <summary>
        /// Gets the error code from any handling in constructor.
        /// </summary>
        /// <value>The error code.</value>
        public long Error
        {
            get { return m_Error; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance exists.
        /// </summary>
        /// <value><c>true</c> if exists; otherwise, <c>false</c>.</value>
        public bool Exists
        {
            get { return m_Exist; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has permissions.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has permissions; otherwise, <c>false</c>.
        /// </value>
        public bool HasPermissions
        {
            get { return m_HasPermission; }
            set { m_HasPermission = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is error.
        /// </summary>
        /// <value><c>true</c> if this instance is error; otherwise, <c>false</c>.</value>
        public bool IsError
        {
            get { return m_IsError; }
        }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return m_Name; }
        }
        /// <summary>
        /// Gets the native path.
        /// </summary>
        /// <value>The native path of the Unix file system information.</value>
        public virtual string NativePath
        {
            get
            {
                // The path is built by walking up through Parent until it returns null, so a deep
                // chain costs one lookup per level that is not cached. The root, with ParentUID 0,
                // becomes "/".
                return (Parent != null) ? Mono.Unix.UnixPath.Combine(Parent.NativePath, Name) : "/";
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public IDirectoryInfo Parent
        {
            get
            {
                // ParentUID 0 marks the root. The default of -1 is not 0, so an unfilled record
                // still attempts a lookup.
                if(ParentUID == 0)
                {
                    return null;
                }
                // The lookup result is cached. If the lookup returns null, the next access
                // searches again.
                if (m_ParentDirInfo == null)
                {
                    DoDb(delegate(Db db) {
                        m_ParentDirInfo = DirUtils.Lookup(db, ParentUID, null);
                    });
                }

                return m_ParentDirInfo;
            }
            set { m_ParentDirInfo = value; }
        }

        /// <summary>
        /// Handle both passed in DB and creating a DB here.
        /// </summary>
        /// <param name="action">The action.</param>
        protected void DoDb(Action<Db> action)
        {
            // A disposed Db is treated like a missing one, so an object that outlives its Db opens
            // a new one instead of failing.
            if (m_Db == null || m_Db.IsDisposed)
            {
                // The opened Db lives only for this action. Anything the action returns must not
                // keep a reference to it.
                using (Db db = Globals.UserSdb.Current.Sdb.OpenDb())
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
        /// Gets the parent UID.
        /// </summary>
        /// <value>The parent UID.</value>
        public long ParentUID
        {
            get { return m_ParentUID; }
        }

        /// <summary>
        /// Gets the reparse tag.
        /// </summary>
        /// <value>The reparse tag.</value>
        public uint ReparseTag
        {
            get { return m_ReparseTag; }
        }

        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <value>The short name.</value>
        public string ShortName
        {
            get { return m_shortName; }
        }

        /// <summary>
        /// Gets the time accessed.
        /// </summary>
        /// <value>The time accessed.</value>
        public DateTime TimeAccessed
        {
            get { return m_TimeAccessed; }
        }

        /// <summary>
        /// Gets the time created.
        /// </summary>
        /// <value>The time created.</value>
        public DateTime TimeCreated
        {
            get { return m_TimeCreated; }
        }

        /// <summary>
        /// Gets the time modified.
        /// </summary>
        /// <value>The time modified.</value>
        public DateTime TimeModified
        {
            get { return m_TimeModified; }
        }
        /// <summary>
        /// Gets the 'UID' of the unix file system information.
        /// </summary>
        /// <value>The 'UID' of the unix file system info.</value>
        public long UID
        {
            get { return m_UID; }
        }

        /// <summary>
        /// to parent for x64 64 bit directory on OSX
        /// </summary>
        /// <value></value>
        public IDirectoryInfo Wow64Parent
        {
            get { return m_Wow64Parent; }
            set { m_Wow64Parent = value; }
        }

        /// <summary>
        /// ParentUID for x64 64 bit directory on OSX
        /// </summary>
        /// <value>The wow64 parent UID.</value>
        public long Wow64ParentUID
        {
            get { return m_Wow64ParentUID; }
        }  

        /// <summary>
        /// Stores the specified db.
        /// </summary>
        /// <param name="db">The db.</param>
        protected virtual void Store(Db db)
        {
        }
    }
}
