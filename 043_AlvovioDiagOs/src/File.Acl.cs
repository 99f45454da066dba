/*
 * Turns access rules into AclEntry objects that can be written to PermissionsAcl rows and rendered
 * as readable rights text; the rules are either read live from file, directory or registry-key
 * security or reloaded from those rows. AclEntry holds the shared state: the item UID, the rule
 * type, the inheritance and propagation flags packed into one byte, and the account SID, which
 * UserSid resolves lazily. Subclasses fix the item kind used to tag and filter rows, and they own
 * the Rights value behind the abstract AccessMask. An entry is built either by Init(AccessRule,
 * item_uid), after which Store writes it, or by LookupList, which reads every row for one item and
 * kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Base for one access rule of a stored item. Entries built from rows keep the Db they came
    /// from and hold the account only as SID text until Entity is read. Entries built from a live
    /// rule hold a resolved UserSid and no Db.
    /// </summary>
    public abstract class AclEntry
    {
        /// <summary>
        /// Key of the owning item; together with ItemType it selects which PermissionsAcl rows
        /// belong to one object.
        /// </summary>
        private long m_item_uid;
        private UserSid m_entity;
        /// <summary>
        /// SID text read from a row; used only to resolve m_entity on the first read of Entity.
        /// </summary>
        private string m_entity_sid;
        /// <summary>
        /// Set only for row-built entries; DoDb falls back to a fresh connection when this is null
        /// or already disposed.
        /// </summary>
        private Db m_db;

        /// <summary>
        /// Kind written to and filtered on in the ItemType column. It is an instance property,
        /// which is why LookupList creates a throwaway T just to read it.
        /// </summary>
        internal abstract SecurityDescriptor.Kind ItemType { get; }

        public AccessControlType RuleType { get; private set; }

        /// <summary>
        /// Packs the flags into one byte: Inheritance in bits 0-1, Propagation in bits 2-3 and
        /// IsInherited as 0x10. Example: Inheritance 3, Propagation 2 and inherited give 3 + (2
        /// &lt;&lt; 2) + 0x10 = 0x1B.
        /// </summary>
        public AceFlags AllFlags
        {
            get
            {
                return (AceFlags)(
                    (byte)Inheritance
                    + ((byte)Propagation << 2)
                    + (IsInherited ? 0x10 : 0x00));
            }
            // Reverses the packing; any bits outside 0x1F are dropped, so only values the getter
            // produces round-trip exactly.
            private set
            {
                Inheritance = (InheritanceFlags)((byte)value & 0x03);
                Propagation = (PropagationFlags)(((byte)value >> 2) & 0x03);
                IsInherited   = ((byte)value & 0x10) == 0x10;
            }
        }

        public InheritanceFlags Inheritance  { get; private set; }
        public PropagationFlags Propagation  { get; private set; }
        public bool             IsInherited  { get; private set; }
        /// <summary>
        /// Tests bit 0x08, the higher Propagation bit, which is PropagationFlags.InheritOnly (2)
        /// shifted left by two; the 0x1B example above gives true. It is stored as its own column
        /// and decides which entries GetPermissions hides.
        /// </summary>
        public bool             IsInheritOnly { get { return ((byte)AllFlags & 0x08) == (0x08); } }

        /// <summary>
        /// Human-readable rights with the raw mask appended in hex; each subclass names the bits
        /// for its own kind of object.
        /// </summary>
        public abstract string RightsString { get; }

        /// <summary>
        /// Rebuilds an entry from a row fetched with the columns array, reading by the ic_ indices,
        /// so the two must keep the same order. The ItemType column at index 1 is not read because
        /// the subclass already fixes it.
        /// </summary>
        private void Init(Db db, System.Data.DataRow row)
        {
            m_db           = db;
            m_item_uid      = SdConvert.ChangeType<long>(row[ic_item_uid], 0);
            RuleType       = (AccessControlType)SdConvert.ChangeType<int>(row[ic_rule_type], 0);
            // Goes through the private AllFlags setter so the packed byte is split back into the
            // three flag properties.
            AllFlags       = (AceFlags)SdConvert.ChangeType<int>(row[ic_aflags], 0);

            // AccessMask is abstract, so this sets the subclass's Rights; that is why Init must
            // run on a concrete subclass instance.
            AccessMask     = SdConvert.ChangeType<int>(row[ic_ammask], 0);

            // Only the SID text is kept here; the account record is fetched later by Entity.
            m_entity_sid   = row[ic_sid].ToString();
        }

        /// <summary>
        /// Fills the shared fields from a live rule. Overrides check the rule type, call this, then
        /// set Rights, so Rights stays unset if only the base runs. No Db is kept, so a later
        /// Entity lookup opens its own connection.
        /// </summary>
        public virtual void Init(AccessRule rule, long item_uid)
        {
            m_item_uid      = item_uid;

            RuleType        = rule.AccessControlType;
            Inheritance     = rule.InheritanceFlags;
            Propagation     = rule.PropagationFlags;
            IsInherited     = rule.IsInherited;

            // Translate gives the rule's identity as a SecurityIdentifier. When that is not null
            // the account is wrapped at once, so Entity needs no database lookup for it.
            SecurityIdentifier sid = (SecurityIdentifier)rule.IdentityReference.Translate(typeof(SecurityIdentifier));
            if (sid != null)
                m_entity = new UserSid(sid);
        }

        /// <summary>
        /// Rights exposed as a signed 32-bit value for the AccessMask column; a mask of 0xFFFFFFFF
        /// is stored as -1 and casts back to the same bits.
        /// </summary>
        protected abstract Int32 AccessMask { get; set; }

        /// <summary>
        /// Runs the action on the entry's own Db while it is still open. Otherwise it runs on a
        /// connection opened for this call and disposed right after, so the action must not keep
        /// the Db it is given.
        /// </summary>
        private void DoDb(Action<Db> action)
        {
            if (m_db == null || m_db.IsDisposed)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                    action(db);
            }
            else
                action(m_db);
        }

        /// <summary>
        /// Resolved on first read; if the lookup yields null the field stays null and the next read
        /// tries again.
        /// </summary>
        public UserSid Entity
        {
            get
            {
                if (m_entity == null)
                    DoDb(delegate(Db db)
                    {
                        m_entity = UserSid.Lookup(db, m_entity_sid);
                    });
                return m_entity;
            }
        }

        /// <summary>
        /// Writes one PermissionsAcl row tagged with ItemUID and ItemType so that LookupList can
        /// find it, then stores the account record through UserSid.Store. IsInheritOnly gets its
        /// own column even though it can also be derived from the flags.
        /// </summary>
        internal void Store(Db db)
        {
            Sql<PermissionsAcl> ins = new Sql<PermissionsAcl>(db);

            ins.AddField(PermissionsAcl.ItemUID_LTH, m_item_uid);
            ins.AddField(PermissionsAcl.ItemType_LTHD, (int)ItemType);
            ins.AddField(PermissionsAcl.RuleType_LTHD, (int)RuleType);
            // The column receives the packed AllFlags byte, not the raw InheritanceFlags value.
            ins.AddField(PermissionsAcl.InheritanceFlags_LTHD, (int)AllFlags);
            ins.AddField(PermissionsAcl.InheritOnly_LTHD, IsInheritOnly);
            ins.AddField(PermissionsAcl.AccessMask_LTH, AccessMask);
            ins.AddField(PermissionsAcl.SID_LTH, Entity.SID);

            ins.Insert();

            if (Entity != null)
                Entity.Store(db);
        }

        /// <summary>
        /// Returns every stored entry of kind T for one item, in the order the rows come back; an
        /// item with no rows gives an empty list, never null. Each row becomes a fresh T filled by
        /// the private row Init, which keeps db for later lazy lookups.
        /// </summary>
        static internal List<T> LookupList<T>(Db db, long item_uid) where T : AclEntry, new()
        {
            // Created only to read the instance property ItemType; the new() constraint serves
            // this and the per-row objects.
            T facl = new T();
            SecurityDescriptor.Kind scope = facl.ItemType;

            Sql<PermissionsAcl> sel = new Sql<PermissionsAcl>(db);
            sel.AddFields(columns);
            sel.Where.And(PermissionsAcl.ItemUID_LTH, SqlWhere.Operator.Equal, item_uid);
            // Filtering by kind as well as UID keeps apart, for example, file and registry-key
            // entries that share an item UID.
            sel.Where.And(PermissionsAcl.ItemType_LTHD, SqlWhere.Operator.Equal, (int)scope);

            List<T> found = new List<T>();
            foreach (System.Data.DataRow row in sel.ExecuteRows().Rows)
            {
                T file = new T();
                file.Init(db, row);
                found.Add(file);
            }
            return found;
        }
        //======================================================================
        const int ic_item_uid            = 0;
        /// <summary>
        /// Positions in the columns array below, which is the select order for LookupList. Position
        /// 1 is the ItemType column, which is selected but not read, so these indices must change
        /// together with that array.
        /// </summary>
        const int ic_rule_type        = 2;
        const int ic_aflags            = 3;
        const int ic_ammask            = 4;
        const int ic_sid            = 5;

        /// <summary>
        /// Columns selected by LookupList; InheritOnly is written by Store but not selected, since
        /// IsInheritOnly is recomputed from the flags.
        /// </summary>
        private static Field[] columns = 
        {
            PermissionsAcl.ItemUID_LTH,
            PermissionsAcl.ItemType_LTHD,
            PermissionsAcl.RuleType_LTHD,
            PermissionsAcl.InheritanceFlags_LTHD,
            PermissionsAcl.AccessMask_LTH,
            PermissionsAcl.SID_LTH
        };
    }

    /// <summary>
    /// Shared base for file and directory entries; it accepts only FileSystemAccessRule and keeps
    /// the mask as FileSystemRights. The RIGHTS_ constants are masks tested for full presence in a
    /// rights value. The mRIGHTS_ constants hold the bits cleared once a match is found.
    /// </summary>
    public abstract class FsAclEntry : AclEntry
    {
        protected const UInt32 RIGHTS_ALL           = 0xFFFFFFFF;
        protected const UInt32 RIGHTS_FULL_CONTROL  = 0x001F01FF;
        protected const UInt32 RIGHTS_ALL_STND      = 0x001F0000;
        protected const UInt32 RIGHTS_STND          = 0x000F0000;
        protected const UInt32 RIGHTS_MODIFY        = 0x000301BF;
        protected const UInt32 RIGHTS_WRITE         = 0x00000116;
        protected const UInt32 RIGHTS_WRITEFILE     = 0x00120116;
        protected const UInt32 RIGHTS_READEXEC      = 0x000200A9;
        protected const UInt32 RIGHTS_READFILE      = 0x00120089;
        protected const UInt32 RIGHTS_READ          = 0x00020089;
        protected const UInt32 RIGHTS_EXEC          = 0x001200A0;

        protected const UInt32 mRIGHTS_FULL_CONTROL = 0x001F01FF;
        protected const UInt32 mRIGHTS_ALL_STND     = 0x001F0000;
        protected const UInt32 mRIGHTS_STND         = 0x000F0000;
        protected const UInt32 mRIGHTS_MODIFY       = 0x000301BF;
        protected const UInt32 mRIGHTS_WRITE        = 0x00000116;
        protected const UInt32 mRIGHTS_WRITEFILE    = 0x00120116;
        protected const UInt32 mRIGHTS_READEXEC     = 0x000200A9;
        protected const UInt32 mRIGHTS_READFILE     = 0x00120089;
        protected const UInt32 mRIGHTS_READ         = 0x00020089;
        protected const UInt32 mRIGHTS_EXEC         = 0x001200A0;
        /// <summary>
        /// Union of exactly the bits FileAclEntry names one by one; anything still set after
        /// clearing it is reported as &lt;Unknown&gt;.
        /// </summary>
        protected const UInt32 mRIGHTS_STD          = 0xF11F01BF;

        /// <summary>
        /// Checks the exact runtime type, so a subclass of FileSystemAccessRule is rejected too;
        /// the base Init runs before Rights is taken from the rule.
        /// </summary>
        public override void Init(AccessRule rule, long item_uid)
        {
            if (rule.GetType() != typeof(FileSystemAccessRule))
                throw new System.ArgumentException("Must pass FileSystemAccessRule to FsAclEntry.Init()", "rule");

            base.Init(rule, item_uid);

            Rights = (rule as FileSystemAccessRule).FileSystemRights;
        }

        public FileSystemRights Rights { get; private set; }

        protected override Int32 AccessMask
        {
            get { return (Int32)Rights; }
            set { Rights = (FileSystemRights)value; }
        }
    }

    /// <summary>
    /// File entries, stored under Kind.File and named with file wording in RightsString.
    /// </summary>
    public class FileAclEntry : FsAclEntry
    {
        internal override SecurityDescriptor.Kind ItemType { get { return SecurityDescriptor.Kind.File; } }

        /// <summary>
        /// Builds the text in three passes. First a composite name is chosen by precedence: All,
        /// then FullControl, else standard rights plus either Modify or a write name and a read
        /// name. Next the bits of every fully present composite are cleared, even when its name was
        /// not printed, and finally each remaining bit is named on its own. Example: 0x001301BF
        /// matches Modify, WriteFile, ReadFile, Execute and others; only Modify is printed,
        /// clearing leaves 0, and the result is Modify (0x1301BF).
        /// </summary>
        public override string RightsString
        {
            get
            {
                UInt32 iAccMask = (UInt32)Rights;
                String sRightsString = "";

                // Each flag is true only when every bit of its mask is set. For 0x000301BF,
                // FullControl is false (0x301BF & 0x1F01FF is not 0x1F01FF), while Modify, Write,
                // ReadAndExecute and Read are true.
                Boolean bFullControl = (iAccMask & RIGHTS_FULL_CONTROL) == RIGHTS_FULL_CONTROL;
                Boolean bAllStndRights = (iAccMask & RIGHTS_ALL_STND) == RIGHTS_ALL_STND;
                Boolean bStndRights = (iAccMask & RIGHTS_STND) == RIGHTS_STND;
                Boolean bModify = (iAccMask & RIGHTS_MODIFY) == RIGHTS_MODIFY;
                Boolean bWrite = (iAccMask & RIGHTS_WRITE) == RIGHTS_WRITE;
                Boolean bWriteFile = (iAccMask & RIGHTS_WRITEFILE) == RIGHTS_WRITEFILE;
                Boolean bReadAndExec = (iAccMask & RIGHTS_READEXEC) == RIGHTS_READEXEC;
                Boolean bReadFile = (iAccMask & RIGHTS_READFILE) == RIGHTS_READFILE;
                Boolean bRead = (iAccMask & RIGHTS_READ) == RIGHTS_READ;
                Boolean bExecute = (iAccMask & RIGHTS_EXEC) == RIGHTS_EXEC;

                // An all-ones mask short-circuits: the mask is zeroed, so no single-bit names and
                // no <Unknown> are added, giving All (0xFFFFFFFF).
                if (iAccMask == RIGHTS_ALL)
                {
                    sRightsString = ", All";
                    iAccMask = 0;
                }
                else if (bFullControl)
                {
                    // With full control no narrower composite name is added, but the bits of those
                    // composites are still cleared below.
                    sRightsString = "2 FullControl";
                }
                else
                {
                    // Standard rights are named at most once, with the wider AllStandardRights
                    // winning.
                    if (bAllStndRights)
                    {
                        sRightsString = ", AllStandardRights";
                    }
                    else if (bStndRights)
                    {
                        sRightsString = ", StandardRights";
                    }
                    // When Modify matches, no write or read name is printed, yet the bits of those
                    // matched composites are still cleared below.
                    if (bModify)
                    {
                        sRightsString += ", Modify";
                    }
                    else
                    {
                        // Within each group only the first matching name is printed, with the
                        // wider mask checked first.
                        if (bWriteFile)
                        {
                            sRightsString += ", WriteFile";
                        }
                        else if (bWrite)
                        {
                            sRightsString += ", Write";
                        }
                        if (bReadAndExec)
                        {
                            sRightsString += ", ReadAndExecute";
                        }
                        else if (bReadFile)
                        {
                            sRightsString += ", ReadFile";
                        }
                        else if (bRead)
                        {
                            sRightsString += ", Read";
                        }
                        else if (bExecute)
                        {
                            sRightsString += ", Execute";
                        }
                    }
                }

                // Clearing runs for every matched composite, not only the printed one, so bits
                // already covered by a printed name are not repeated singly. For example,
                // 0x001301BF minus the Modify mask leaves 0x100000, which the WriteFile mask then
                // clears.
                if (bFullControl) { iAccMask = iAccMask & ~mRIGHTS_FULL_CONTROL; }
                if (bAllStndRights) { iAccMask = iAccMask & ~mRIGHTS_ALL_STND; }
                if (bStndRights) { iAccMask = iAccMask & ~mRIGHTS_STND; }
                if (bModify) { iAccMask = iAccMask & ~mRIGHTS_MODIFY; }
                if (bWrite) { iAccMask = iAccMask & ~mRIGHTS_WRITE; }
                if (bWriteFile) { iAccMask = iAccMask & ~mRIGHTS_WRITEFILE; }
                if (bReadAndExec) { iAccMask = iAccMask & ~mRIGHTS_READEXEC; }
                if (bReadFile) { iAccMask = iAccMask & ~mRIGHTS_READFILE; }
                if (bRead) { iAccMask = iAccMask & ~mRIGHTS_READ; }
                if (bExecute) { iAccMask = iAccMask & ~mRIGHTS_EXEC; }

                // Names each leftover bit in ascending order, each with a leading separator.
                if ((iAccMask & 0x00000001) == 0x00000001) { sRightsString = sRightsString + ", ReadData"; }
                if ((iAccMask & 0x00000002) == 0x00000002) { sRightsString = sRightsString + ", WriteData"; }
                if ((iAccMask & 0x00000004) == 0x00000004) { sRightsString = sRightsString + ", AppendData"; }
                if ((iAccMask & 0x00000008) == 0x00000008) { sRightsString = sRightsString + ", ReadExtendedAttributes"; }
                if ((iAccMask & 0x00000010) == 0x00000010) { sRightsString = sRightsString + ", WriteExtendedAttributes"; }
                if ((iAccMask & 0x00000020) == 0x00000020) { sRightsString = sRightsString + ", ExecuteFile"; }
                if ((iAccMask & 0x00000080) == 0x00000080) { sRightsString = sRightsString + ", ReadAttributes"; }
                if ((iAccMask & 0x00000100) == 0x00000100) { sRightsString = sRightsString + ", WriteAttributes"; }
                if ((iAccMask & 0x00010000) == 0x00010000) { sRightsString = sRightsString + ", Delete"; }
                if ((iAccMask & 0x00020000) == 0x00020000) { sRightsString = sRightsString + ", ReadPermissions"; }
                if ((iAccMask & 0x00040000) == 0x00040000) { sRightsString = sRightsString + ", ChangePermissions"; }
                if ((iAccMask & 0x00080000) == 0x00080000) { sRightsString = sRightsString + ", TakeOwnership"; }
                if ((iAccMask & 0x00100000) == 0x00100000) { sRightsString = sRightsString + ", Synchronize"; }
                if ((iAccMask & 0x01000000) == 0x01000000) { sRightsString = sRightsString + ", AccessSACL"; }
                if ((iAccMask & 0x10000000) == 0x10000000) { sRightsString = sRightsString + ", GenericAll"; }
                if ((iAccMask & 0x20000000) == 0x20000000) { sRightsString = sRightsString + ", GenericExecute"; }
                if ((iAccMask & 0x40000000) == 0x40000000) { sRightsString = sRightsString + ", GenericWrite"; }
                if ((iAccMask & 0x80000000) == 0x80000000) { sRightsString = sRightsString + ", GenericRead"; }

                // Bits outside the named set, such as 0x40 here, remain and add <Unknown> to the
                // text.
                iAccMask = iAccMask & ~mRIGHTS_STD;
                if (iAccMask != 0) { sRightsString += ", <Unknown>"; }
                // An empty mask reaches here with no names and becomes None (0x0).
                if (sRightsString == "") { sRightsString = ", None"; }

                // The raw mask is always appended in uppercase hex without leading zeros.
                sRightsString += String.Format(" (0x{0:X})", (UInt32)Rights);

                // Drops the two characters before the first name, normally the leading separator.
                return sRightsString.Substring(2);
            }
        }
    }

    /// <summary>
    /// Directory entries, stored under Kind.Directory; they use the same matching and clearing as
    /// FileAclEntry with directory wording.
    /// </summary>
    public class DirectoryAclEntry : FsAclEntry
    {
        internal override SecurityDescriptor.Kind ItemType { get { return SecurityDescriptor.Kind.Directory; } }

        /// <summary>
        /// Uses the same precedence and masks as the file version, and only the labels differ: the
        /// WriteFile mask prints WriteDirectory and the Execute mask prints TraverseDirectory.
        /// Example: 0x000200A9 matches ReadAndExecute and Read, prints ReadAndTraverse, clears to
        /// 0, and gives ReadAndTraverse (0x200A9).
        /// </summary>
        public override string RightsString
        {
            get
            {
                UInt32 iAccMask = (UInt32)Rights;
                String sRightsString = "";

                Boolean bFullControl = (iAccMask & RIGHTS_FULL_CONTROL) == RIGHTS_FULL_CONTROL;
                Boolean bAllStndRights = (iAccMask & RIGHTS_ALL_STND) == RIGHTS_ALL_STND;
                Boolean bStndRights = (iAccMask & RIGHTS_STND) == RIGHTS_STND;
                Boolean bModify = (iAccMask & RIGHTS_MODIFY) == RIGHTS_MODIFY;
                Boolean bWrite = (iAccMask & RIGHTS_WRITE) == RIGHTS_WRITE;
                Boolean bWriteFile = (iAccMask & RIGHTS_WRITEFILE) == RIGHTS_WRITEFILE;
                Boolean bReadAndExec = (iAccMask & RIGHTS_READEXEC) == RIGHTS_READEXEC;
                Boolean bReadFile = (iAccMask & RIGHTS_READFILE) == RIGHTS_READFILE;
                Boolean bRead = (iAccMask & RIGHTS_READ) == RIGHTS_READ;
                Boolean bExecute = (iAccMask & RIGHTS_EXEC) == RIGHTS_EXEC;

                // An all-ones mask is zeroed, so only All and the hex value are printed.
                if (iAccMask == RIGHTS_ALL)
                {
                    sRightsString = ", All";
                    iAccMask = 0;
                }
                else if (bFullControl)
                {
                    sRightsString = ", FullControl";
                }
                else
                {
                    if (bAllStndRights)
                    {
                        sRightsString = ", AllStandardRights";
                    }
                    else if (bStndRights)
                    {
                        sRightsString = ", StandardRights";
                    }
                    if (bModify)
                    {
                        sRightsString += ", Modify";
                    }
                    else
                    {
                        if (bWriteFile)
                        {
                            sRightsString += ", WriteDirectory";
                        }
                        else if (bWrite)
                        {
                            sRightsString += ", Write";
                        }
                        if (bReadAndExec)
                        {
                            sRightsString += ", ReadAndTraverse";
                        }
                        else if (bReadFile)
                        {
                            sRightsString += ", ReadDirectory";
                        }
                        else if (bRead)
                        {
                            sRightsString += ", Read";
                        }
                        else if (bExecute)
                        {
                            sRightsString += ", TraverseDirectory";
                        }
                    }
                }

                if (bFullControl) { iAccMask = iAccMask & ~mRIGHTS_FULL_CONTROL; }
                if (bAllStndRights) { iAccMask = iAccMask & ~mRIGHTS_ALL_STND; }
                if (bStndRights) { iAccMask = iAccMask & ~mRIGHTS_STND; }
                if (bModify) { iAccMask = iAccMask & ~mRIGHTS_MODIFY; }
                if (bWrite) { iAccMask = iAccMask & ~mRIGHTS_WRITE; }
                if (bWriteFile) { iAccMask = iAccMask & ~mRIGHTS_WRITEFILE; }
                if (bReadAndExec) { iAccMask = iAccMask & ~mRIGHTS_READEXEC; }
                if (bReadFile) { iAccMask = iAccMask & ~mRIGHTS_READFILE; }
                if (bRead) { iAccMask = iAccMask & ~mRIGHTS_READ; }
                if (bExecute) { iAccMask = iAccMask & ~mRIGHTS_EXEC; }

                // Single-bit names for whatever no matched composite has cleared.
                if ((iAccMask & 0x00000001) == 0x00000001) { sRightsString = sRightsString + ", ListDirectory"; }
                if ((iAccMask & 0x00000002) == 0x00000002) { sRightsString = sRightsString + ", CreateFiles"; }
                if ((iAccMask & 0x00000004) == 0x00000004) { sRightsString = sRightsString + ", CreateDirectories"; }
                if ((iAccMask & 0x00000008) == 0x00000008) { sRightsString = sRightsString + ", ReadExtendedAttributes"; }
                if ((iAccMask & 0x00000010) == 0x00000010) { sRightsString = sRightsString + ", WriteExtendedAttributes"; }
                if ((iAccMask & 0x00000020) == 0x00000020) { sRightsString = sRightsString + ", Traverse"; }
                if ((iAccMask & 0x00000040) == 0x00000040) { sRightsString = sRightsString + ", DeleteSubdirectoriesAndFiles"; }
                if ((iAccMask & 0x00000080) == 0x00000080) { sRightsString = sRightsString + ", ReadAttributes"; }
                if ((iAccMask & 0x00000100) == 0x00000100) { sRightsString = sRightsString + ", WriteAttributes"; }
                if ((iAccMask & 0x00010000) == 0x00010000) { sRightsString = sRightsString + ", Delete"; }
                if ((iAccMask & 0x00020000) == 0x00020000) { sRightsString = sRightsString + ", ReadPermissions"; }
                if ((iAccMask & 0x00040000) == 0x00040000) { sRightsString = sRightsString + ", ChangePermissions"; }
                if ((iAccMask & 0x00080000) == 0x00080000) { sRightsString = sRightsString + ", TakeOwnership"; }
                if ((iAccMask & 0x00100000) == 0x00100000) { sRightsString = sRightsString + ", Synchronize"; }
                if ((iAccMask & 0x01000000) == 0x01000000) { sRightsString = sRightsString + ", AccessSACL"; }
                if ((iAccMask & 0x10000000) == 0x10000000) { sRightsString = sRightsString + ", GenericAll"; }
                if ((iAccMask & 0x20000000) == 0x20000000) { sRightsString = sRightsString + ", GenericExecute"; }
                if ((iAccMask & 0x40000000) == 0x40000000) { sRightsString = sRightsString + ", GenericWrite"; }
                if ((iAccMask & 0x80000000) == 0x80000000) { sRightsString = sRightsString + ", GenericRead"; }

                // Leftover bits outside mRIGHTS_STD add <Unknown>.
                iAccMask = iAccMask & ~mRIGHTS_STD;
                if (iAccMask != 0) { sRightsString += ", <Unknown>"; }
                if (sRightsString == "") { sRightsString = ", None"; }

                sRightsString += String.Format(" (0x{0:X})", (UInt32)Rights);

                return sRightsString.Substring(2);
            }
        }
    }

    /// <summary>
    /// Registry-key entries; they accept only RegistryAccessRule and keep the mask as
    /// RegistryRights. The RK_ masks are tested for full presence and the mRK_ masks are cleared
    /// afterwards; mRK_RIGHTS_STD is the union of exactly the bits named singly in RightsString.
    /// </summary>
    public class RegKeyAclEntry : AclEntry
    {
        private const UInt32 RK_RIGHTS_ALL           = 0xFFFFFFFF;
        private const UInt32 RK_RIGHTS_FULL_CONTROL  = 0x000F003F;
        private const UInt32 RK_RIGHTS_READ_KEY      = 0x00020019;
        private const UInt32 RK_RIGHTS_WRITE_KEY     = 0x00020006;
        private const UInt32 RK_RIGHTS_ALL_STD       = 0x001F0000;
        private const UInt32 RK_RIGHTS_STD           = 0x000F0000;

        private const UInt32 mRK_RIGHTS_FULL_CONTROL = 0x000F003F;
        private const UInt32 mRK_RIGHTS_READ_KEY     = 0x00020019;
        private const UInt32 mRK_RIGHTS_WRITE_KEY    = 0x00020006;
        private const UInt32 mRK_RIGHTS_ALL_STD      = 0x001F0000;
        private const UInt32 mRK_RIGHTS_STND         = 0x000F0000;
        private const UInt32 mRK_RIGHTS_STD          = 0xF11F003F;

        /// <summary>
        /// Exact type check as in FsAclEntry; the base fields are filled first, then Rights is
        /// taken from the registry rule.
        /// </summary>
        public override void Init(AccessRule rule, long item_uid)
        {
            if (rule.GetType() != typeof(RegistryAccessRule))
                throw new System.ArgumentException("Must pass RegistryAccessRule to RegKeyAclEntry.Init()", "rule");

            base.Init(rule, item_uid);

            Rights = (rule as RegistryAccessRule).RegistryRights;
        }

        public RegistryRights Rights { get; private set; }

        /// <summary>
        /// Unlike the file versions, ReadKey, WriteKey and standard rights can all be printed
        /// together, and AllStandardRights is added even after All or FullControl. Example:
        /// 0x001F003F gives FullControl, AllStandardRights (0x1F003F), and 0x00020019 gives ReadKey
        /// (0x20019).
        /// </summary>
        public override string RightsString
        {
            get
            {
                UInt32 iAccMask = (UInt32)Rights;
                String sRightsString = "";

                Boolean bFullControl = (iAccMask & RK_RIGHTS_FULL_CONTROL) == RK_RIGHTS_FULL_CONTROL;
                Boolean bReadKey = (iAccMask & RK_RIGHTS_READ_KEY) == RK_RIGHTS_READ_KEY;
                Boolean bWriteKey = (iAccMask & RK_RIGHTS_WRITE_KEY) == RK_RIGHTS_WRITE_KEY;
                Boolean bAllStndRights = (iAccMask & RK_RIGHTS_ALL_STD) == RK_RIGHTS_ALL_STD;
                Boolean bStndRights = (iAccMask & RK_RIGHTS_STD) == RK_RIGHTS_STD;

                // The mask is zeroed here, yet AllStandardRights is still appended below because
                // its flag was computed earlier, giving All, AllStandardRights (0xFFFFFFFF).
                if (iAccMask == RK_RIGHTS_ALL)
                {
                    sRightsString = ", All";
                    iAccMask = 0;
                }
                else if (bFullControl)
                {
                    sRightsString = ", FullControl";
                }
                else
                {
                    if (bReadKey)
                    {
                        sRightsString = ", ReadKey";
                    }
                    if (bWriteKey)
                    {
                        sRightsString += ", WriteKey";
                    }
                    // StandardRights is printed only when the wider AllStandardRights is not,
                    // since that one is appended after this block.
                    if (bStndRights && !bAllStndRights)
                    {
                        sRightsString += ", StandardRights";
                    }
                }
                if (bAllStndRights)
                {
                    sRightsString += ", AllStandardRights";
                }

                // Clearing each matched mask stops shared bits, such as 0x20000 in both ReadKey
                // and WriteKey, from being named again singly.
                if (bFullControl) { iAccMask = iAccMask & ~mRK_RIGHTS_FULL_CONTROL; }
                if (bReadKey) { iAccMask = iAccMask & ~mRK_RIGHTS_READ_KEY; }
                if (bWriteKey) { iAccMask = iAccMask & ~mRK_RIGHTS_WRITE_KEY; }
                if (bAllStndRights) { iAccMask = iAccMask & ~mRK_RIGHTS_ALL_STD; }
                if (bStndRights) { iAccMask = iAccMask & ~mRK_RIGHTS_STND; }

                if ((iAccMask & 0x00000001) == 0x00000001) { sRightsString = sRightsString + ", QueryValues"; }
                if ((iAccMask & 0x00000002) == 0x00000002) { sRightsString = sRightsString + ", SetValue"; }
                if ((iAccMask & 0x00000004) == 0x00000004) { sRightsString = sRightsString + ", CreateSubkey"; }
                if ((iAccMask & 0x00000008) == 0x00000008) { sRightsString = sRightsString + ", EnumerateSubkeys"; }
                if ((iAccMask & 0x00000010) == 0x00000010) { sRightsString = sRightsString + ", Notify"; }
                if ((iAccMask & 0x00000020) == 0x00000020) { sRightsString = sRightsString + ", CreateLink"; }
                if ((iAccMask & 0x00010000) == 0x00010000) { sRightsString = sRightsString + ", Delete"; }
                if ((iAccMask & 0x00020000) == 0x00020000) { sRightsString = sRightsString + ", ReadPermissions"; }
                if ((iAccMask & 0x00040000) == 0x00040000) { sRightsString = sRightsString + ", ChangePermissions"; }
                if ((iAccMask & 0x00080000) == 0x00080000) { sRightsString = sRightsString + ", TakeOwnership"; }
                if ((iAccMask & 0x00100000) == 0x00100000) { sRightsString = sRightsString + ", Synchronize"; }
                if ((iAccMask & 0x01000000) == 0x01000000) { sRightsString = sRightsString + ", AccessSACL"; }
                if ((iAccMask & 0x10000000) == 0x10000000) { sRightsString = sRightsString + ", GenericAll"; }
                if ((iAccMask & 0x20000000) == 0x20000000) { sRightsString = sRightsString + ", GenericExecute"; }
                if ((iAccMask & 0x40000000) == 0x40000000) { sRightsString = sRightsString + ", GenericWrite"; }
                if ((iAccMask & 0x80000000) == 0x80000000) { sRightsString = sRightsString + ", GenericRead"; }

                // Anything outside the singly named bits adds <Unknown> to the text.
                iAccMask = iAccMask & ~mRK_RIGHTS_STD;
                if (iAccMask != 0) { sRightsString += ", <Unknown>"; }
                if (sRightsString == "") { sRightsString = ", None"; }

                sRightsString += String.Format(" (0x{0:X})", (UInt32)Rights);

                return sRightsString.Substring(2);
            }
        }

        internal override SecurityDescriptor.Kind ItemType { get { return SecurityDescriptor.Kind.RegistryKey; } }

        /// <summary>
        /// The same cast bridge as in FsAclEntry; all 32 bits survive the trip through the signed
        /// column.
        /// </summary>
        protected override Int32 AccessMask
        {
            get { return (Int32)Rights; }
            set { Rights = (RegistryRights)value; }
        }
    }
}
