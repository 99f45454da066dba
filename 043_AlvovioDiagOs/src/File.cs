/*
 * Holds the owner, group and access-rule list of one file, directory or registry key, keyed by an
 * item UID. It moves them between live Windows security objects and the PermissionsOwner and
 * PermissionsAcl tables. Collect on the file and directory descriptors first looks for a stored
 * copy through LookupRow. Only when none exists does it read the live descriptor, build AclEntry
 * objects from its rules and Store the owner row, the accounts and every entry. Descriptors built
 * from rows keep their Db and resolve owner and group lazily through DoDb, and GetPermissions
 * renders the entries that apply to the item itself as Name : rights lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using System.Data;
using Alvovio.Diag.Framework.WinApi;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Security;

namespace Alvovio.Diag.Os
{
    /// <summary>
    /// Non-generic base holding the owner and group. One constructor takes a bare item UID for live
    /// data, where the subclass fills m_owner and m_group directly. The other takes a table row,
    /// whose SID strings are resolved on demand.
    /// </summary>
    public abstract class SecurityDescriptor
    {
        protected UserSid m_owner;
        private string m_owner_sid;
        protected UserSid m_group;
        private string m_group_sid;
        protected Db m_db;

        /// <summary>
        /// Stored as integers in the ItemType columns of both tables; changing a value would orphan
        /// rows already written.
        /// </summary>
        public enum Kind
        {
            File = 1,
            Directory = 2,
            RegistryKey = 3
        }

        public abstract Kind ItemType { get; }

        protected SecurityDescriptor(long item_uid) { ItemUID = item_uid; }
        /// <summary>
        /// Reads the row by the ic_ indices, which must follow the order of columns.
        /// </summary>
        protected SecurityDescriptor(Db db, System.Data.DataRow row)
        {
            m_db = db;

            ItemUID = SdConvert.ChangeType<long>(row[ic_item_uid], 0);

            m_owner_sid = row[ic_owner].ToString();
            m_group_sid = row[ic_group].ToString();
        }

        public long ItemUID { get; private set; }

        /// <summary>
        /// Uses the kept Db while it is open; otherwise it opens a connection and disposes it
        /// around this one call.
        /// </summary>
        protected void DoDb(Action<Db> action)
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
        /// Lazily resolved from the stored SID; a null result is not cached, so each read retries
        /// the lookup.
        /// </summary>
        public UserSid Owner
        {
            get
            {
                if (m_owner == null)
                    DoDb(db => m_owner = UserSid.Lookup(db, m_owner_sid));
                return m_owner;
            }
        }

        /// <summary>
        /// Reading this triggers the Owner lookup; it is null when no account was found.
        /// </summary>
        public string OwnerSID
        {
            get
            {
                if (Owner != null)
                {
                    return Owner.SID;
                }
                return null;
            }
        }

        public UserSid Group
        {
            get
            {
                if (m_group == null)
                    DoDb(db => m_group = UserSid.Lookup(db, m_group_sid));
                return m_group;
            }
        }

        public string GroupSID
        {
            get
            {
                if (Group != null)
                {
                    return Group.SID;
                }
                return null;
            }
        }

        /// <summary>
        /// Implemented by SecurityDescriptor&lt;T&gt;, which writes the owner row and then each
        /// entry.
        /// </summary>
        protected abstract void Store(Db db);
        /// <summary>
        /// The base returns null; the file and directory descriptors return a list.
        /// </summary>
        public virtual List<String> GetPermissions() { return null; }

        //======================================================================
        const int ic_item_uid = 0;
        /// <summary>
        /// Indices into the columns array below.
        /// </summary>
        const int ic_owner = 1;
        const int ic_group = 2;

        /// <summary>
        /// Select list for LookupRow; the ItemType column is filtered on but not selected.
        /// </summary>
        protected static Field[] columns = 
        {
            PermissionsOwner.ItemUID_LTH,
            PermissionsOwner.OwnerSID_LTH,
            PermissionsOwner.GroupSID_LTH
        };
    }

    /// <summary>
    /// Adds the typed entry list; T fixes both which rule type is accepted and which Kind is used
    /// for lookups.
    /// </summary>
    public abstract class SecurityDescriptor<T> : SecurityDescriptor where T : AclEntry, new()
    {
        private List<T> m_dacl;

        /// <summary>
        /// Loads the entries for this UID and kind from PermissionsAcl at once, using the same Db.
        /// </summary>
        protected SecurityDescriptor(Db db, DataRow row) : base (db, row) {
            m_dacl = AclEntry.LookupList<T>(db, ItemUID);
        }

        /// <summary>
        /// Builds from a live descriptor without touching the database; nothing is saved until
        /// Store runs.
        /// </summary>
        protected SecurityDescriptor(long item_uid, CommonObjectSecurity descriptor) : base(item_uid)
        {
            SecurityIdentifier sid = (SecurityIdentifier)descriptor.GetOwner(typeof(SecurityIdentifier));
            if (sid != null)
                m_owner = new UserSid(sid);

            sid = (SecurityIdentifier)descriptor.GetGroup(typeof(SecurityIdentifier));
            if (sid != null)
                m_group = new UserSid(sid);

            m_dacl = new List<T>();

            // Includes both explicit and inherited rules, with identities already given as SIDs.
            AuthorizationRuleCollection dacl = descriptor.GetAccessRules(true, true, typeof(SecurityIdentifier));
            foreach (AuthorizationRule rule in dacl)
            {
                // Other rule types are skipped here. T.Init then rejects the wrong one of these
                // two types with ArgumentException, which Collect turns into a null result.
                if (rule.GetType() == typeof(FileSystemAccessRule) || rule.GetType() == typeof(RegistryAccessRule))
                {
                    T aclEntry = new T();
                    aclEntry.Init(rule as AccessRule, ItemUID);
                    m_dacl.Add(aclEntry);
                }
            }
        }

        public List<T> DACL
        {
            get
            {
                if (m_dacl == null)
                    DoDb(db => m_dacl = AclEntry.LookupList<T>(db, ItemUID));
                return m_dacl;
            }
        }

        /// <summary>
        /// Returns the first PermissionsOwner row for the UID and T's kind. It returns null when no
        /// row exists or when the query throws DbException, so a database error looks the same as
        /// having no stored copy.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification="Sql uses the managed database instead of the one passed in and the SQL statement doesn't need to be disposed.")]
        protected static DataRow LookupRow(Db db, long item_uid)
        {
            try
            {
                Sql<PermissionsOwner> sel = new Sql<PermissionsOwner>(db);
                sel.Where.And(PermissionsOwner.ItemUID_LTH, SqlWhere.Operator.Equal, item_uid);
                // A throwaway T supplies the kind; each shown entry type reports the same Kind as
                // its descriptor.
                sel.Where.And(PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.Equal, (int)new T().ItemType);

                sel.AddFields(columns);
                DataTable data = sel.ExecuteRows();
                if (data.Rows.Count > 0)
                    return data.Rows[0];
            }
            catch (DbException) { }
            return null;
        }

        /// <summary>
        /// Writes nothing when the item UID is 0. Otherwise it stores the owner and group accounts
        /// and inserts the owner row with their SIDs, leaving out a column whose account is null.
        /// It then stores each ACL entry.
        /// </summary>
        protected override void Store(Db db)
        {
            if (ItemUID == 0)
                return;

            Sql<PermissionsOwner> ins = new Sql<PermissionsOwner>(db);

            ins.AddField(PermissionsOwner.ItemUID_LTH, ItemUID);
            ins.AddField(PermissionsOwner.ItemType_LTHD, (int)ItemType);

            if (Owner != null)
            {
                Owner.Store(db);
                ins.AddField(PermissionsOwner.OwnerSID_LTH, Owner.SID);
            }

            if (Group != null)
            {
                Group.Store(db);
                ins.AddField(PermissionsOwner.GroupSID_LTH, Group.SID);
            }

            ins.Insert();

            if (m_dacl != null)
            {
                foreach (T acl in m_dacl)
                {
                    acl.Store(db);
                }
            }
        }
    }

    /// <summary>
    /// File descriptor; it reads live security through Permissions.GetFileSecurity.
    /// </summary>
    public class FileSecurityDescriptor : SecurityDescriptor<FileAclEntry>
    {
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private FileSecurityDescriptor(long item_uid, string filename, bool disable_wow64) :
            base(item_uid, Permissions.GetFileSecurity(filename, disable_wow64)) { }
        private FileSecurityDescriptor(Db db, DataRow row) : base(db, row) { }

        public override Kind ItemType { get { return Kind.File; } }

        /// <summary>
        /// Returns null when no row is stored for this UID.
        /// </summary>
        public static FileSecurityDescriptor Lookup(Db db, long item_uid)
        {
            DataRow row = LookupRow(db, item_uid);
            if (row == null)
                return null;
            return new FileSecurityDescriptor(db, row);
        }

        /// <summary>
        /// Stored data wins: a live read and Store happen only when no row exists for the UID, so
        /// later changes on disk are not picked up. Any exception, whether from the read or the
        /// store, yields null.
        /// </summary>
        public static FileSecurityDescriptor Collect(Db db, long item_uid, string filename, bool disable_wow64)
        {
            try
            {
                FileSecurityDescriptor found = Lookup(db, item_uid);
                if (found != null)
                    return found;

                found = new FileSecurityDescriptor(item_uid, filename, disable_wow64);
                if (found != null)
                    found.Store(db);
                return found;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Inherit-only entries are left out because they do not apply to the item itself. Each
        /// line is the account name, then " : ", then RightsString, so an entry holding 0x001301BF
        /// ends in Modify (0x1301BF).
        /// </summary>
        public override List<String> GetPermissions()
        {
            List<String> permissions = new List<String>();

            foreach (FileAclEntry aclEntry in DACL)
            {
                if (!aclEntry.IsInheritOnly)
                {
                    String dacl = aclEntry.Entity.Name;
                    dacl += " : ";
                    dacl += aclEntry.RightsString;

                    permissions.Add(dacl);
                }
            }
            return permissions;
        }
    }

    /// <summary>
    /// Directory counterpart of FileSecurityDescriptor, reading live security through the same
    /// Permissions.GetFileSecurity call.
    /// </summary>
    public class DirectorySecurityDescriptor : SecurityDescriptor<DirectoryAclEntry>
    {
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        private DirectorySecurityDescriptor(long item_uid, string filename, bool disable_wow64) : 
            base(item_uid, Permissions.GetFileSecurity(filename, disable_wow64)) { }
        private DirectorySecurityDescriptor(Db db, DataRow row) : base(db, row) { }

        public override Kind ItemType { get { return Kind.Directory; } }

        public static DirectorySecurityDescriptor Lookup(Db db, long item_uid)
        {
            DataRow row = LookupRow(db, item_uid);
            if (row == null)
                return null;
            return new DirectorySecurityDescriptor(db, row);
        }

        /// <summary>
        /// Same cache-first flow and exception handling as FileSecurityDescriptor.Collect.
        /// </summary>
        public static DirectorySecurityDescriptor Collect(Db db, long item_uid, string filename, bool disable_wow64)
        {
            try
            {
                DirectorySecurityDescriptor sd = Lookup(db, item_uid);
                if (sd != null)
                    return sd;

                sd = new DirectorySecurityDescriptor(item_uid, filename, disable_wow64);
                if (sd != null)
                    sd.Store(db);
                return sd;
            }
            catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Same filtering and line format as the file version, with directory wording in the rights
        /// text.
        /// </summary>
        public override List<String> GetPermissions()
        {
            List<String> permissions = new List<String>(); 

            foreach (DirectoryAclEntry aclEntry in DACL)
            {
                if (!aclEntry.IsInheritOnly)
                {
                    String dacl = aclEntry.Entity.Name;
                    dacl += " : ";
                    dacl += aclEntry.RightsString;

                    permissions.Add(dacl);
                }
            }
            return permissions;
        }

        /// <summary>
        /// True when some entry's account SID equals GroupSid by ordinal string comparison and its
        /// Rights equal Permission exactly. A superset does not match, so asking for 0x000301BF
        /// misses an entry holding 0x001301BF. RuleType and inheritance are not compared.
        /// </summary>
        public bool CheckPermissions(FileSystemRights Permission, string GroupSid)
        {
            foreach(DirectoryAclEntry aclEntry in DACL)
            {
                if(aclEntry.Entity.SID.Equals(GroupSid) && aclEntry.Rights == Permission)
                {
                    return true;
                }
             }

          return false;
        }
    }
}
