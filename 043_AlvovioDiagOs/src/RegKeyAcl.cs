using Alvovio.Diag.Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.AccessControl;
using System.Security.Principal;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Os
{
    /// <summary>
    ///  List of permissions associated with a Windows Registry Key
    /// </summary>
    public class RegKeySecurityDescriptor : SecurityDescriptor<RegKeyAclEntry>
    {
        #region Constructors

        private RegKeySecurityDescriptor(long item_uid, RegKey key)
            : base(item_uid, (CommonObjectSecurity)Permissions.RegGetKeySecurity(key))
        {
        }

        private RegKeySecurityDescriptor(Db db, DataRow row)
            : base(db, row) {}

        #endregion Constructors

        /// <summary>
        /// The kind of object that this instance represents.
        /// </summary>
        public override SecurityDescriptor.Kind ItemType
        {
            get { return SecurityDescriptor.Kind.RegistryKey; }
        }

        /// <summary>
        /// Gets an instance of RegKeySecurityDescriptor for the specified item UID.
        /// </summary>
        /// <param name="db">The database handle from which to draw the instance.</param>
        /// <param name="item_uid">The UID of the registry key.</param>
        /// <returns></returns>
        public static RegKeySecurityDescriptor Lookup(Db db, long item_uid)
        {
            // A null row means no descriptor has been stored for this item_uid.
            DataRow row = LookupRow(db, item_uid);
            if (row == null)
                return null;
            return new RegKeySecurityDescriptor(db, row);
        }

        /// <summary>
        /// Returns the stored descriptor when one exists for item_uid, so the key is read only once
        /// per item. Any exception, from reading or storing, gives null.
        /// </summary>
        internal static RegKeySecurityDescriptor Collect(Db db, long item_uid, RegKey key)
        {
            try
            {
                RegKeySecurityDescriptor descriptor = Lookup(db, item_uid);
                if (descriptor != null)
                    return descriptor;

                descriptor = new RegKeySecurityDescriptor(item_uid, key);
                // Always true after a constructor; Store runs for every newly built descriptor.
                if (descriptor != null)
                    descriptor.Store(db);
                return descriptor;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Get information on a registry key's security descriptor.
        /// </summary>
        /// <param name="db">Handle to an open database</param>
        /// <param name="item_uid">UID of the registry key item (in registry_keys table)</param>
        /// <param name="keyPath">Registry key path</param>
        /// <param name="KeyView">X64/X32 view of the key</param>
        public static void Collect(Db db, long item_uid, string keyPath, SystemView KeyView)
        {
            try
            {
                var path = new RegPath(keyPath);
                if (path != null)
                {
                    // The key handle is disposed once Collect returns, so the descriptor must not
                    // keep using it.
                    using (var key = RegKey.Open(path, KeyView))
                    {
                        if (key != null)
                            Collect(db, item_uid, key);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds a list of permissions for each entity that has them on the registry key.
        /// </summary>
        /// <remarks>
        /// <para>We return a list of strings here because the calling code just needs to
        /// record each entity in the applicable database table without reference to the
        /// permissions.</para>
        /// <para>Note that no attempt is made to aggregate group-only permissions into
        /// ACEs for individuals.</para>
        /// </remarks>
        /// <returns>Returns a list of entity names and the permissions they have on the object.</returns>
        public override List<string> GetPermissions()
        {
            var perms = new List<string>();
            foreach (RegKeyAclEntry entry in DACL)
            {
                // Inherit-only entries do not apply to this key itself, only to children, so they
                // are left out of the list.
                if (entry.IsInheritOnly)
                    continue;
                // Entries come out as "name: rights", one per ACE; an entity with several ACEs
                // appears several times.
                string ace = entry.Entity.Name;
                ace += ": ";
                ace += entry.RightsString;
                perms.Add(ace);
            }
            return perms;
        }

        /// <summary>
        /// Checks whether the specified group SID and Registry Rights exists..
        /// </summary>
        /// <param name="Permission">Registry rights object to search for.</param>
        /// <param name="GroupSid">SID code that the security object is to be checked against for.</param>
        /// <returns>True of the specified Group SID and registry rights exists. False if the group sid and
        /// registry rights do not exist..</returns>
        public bool CheckPermissions(RegistryRights Permission, string GroupSid)
        {
            foreach (RegKeyAclEntry entry in DACL)
            {
                // Compares the SID string exactly, so GroupSid must be in the same string form
                // SecurityIdentifier.ToString produces. The entry type is not checked, so a
                // matching deny entry also returns true.
                if (entry.Entity.SID.Equals(GroupSid))
                {
                    // Requires exact equality of the rights value, not a subset: an entry holding
                    // FullControl does not match a query for ReadKey.
                    if (entry.Rights == Permission)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    #region SID Cache Table

    public class UserSid
    {
        private UserSid(DataRow row)
        {
            // Column positions follow the order of the columns array: SID, Domain, Name, type.
            SID = row[0].ToString();
            Domain = row[1].ToString();
            Name = row[2].ToString();
            // The type column is converted to int with 0 as the fallback, so a null or
            // unconvertible cell reads back as enum value 0.
            AccountType = (Permissions.SID_NAME_USE)SdConvert.ChangeType<int>(row[3], 0);
        }

        /// <summary>
        /// Process-wide cache keyed by SID string, shared by all Db handles. Dictionary.Add throws
        /// on a duplicate key, so every insert must be preceded by a CacheLookup miss for the same
        /// SID.
        /// </summary>
        private static Dictionary<string, UserSid> sid_list = new Dictionary<string, UserSid>();
        private static Field[] columns = {
            Tables.UserSids.SID_LTH,
            Tables.UserSids.Domain_LTH,
            Tables.UserSids.Name_LTH,
            Tables.UserSids.SidType_LTHD,
        };

        /// <summary>
        /// Initializes the UserSid using a fully formed security identifier.
        /// </summary>
        /// <param name="sid">A formatted Security Id</param>
        public UserSid(SecurityIdentifier sid)
        {
            SID = sid.ToString();
            string name = null;
            string dom = null;
            Permissions.SID_NAME_USE snu = default(Permissions.SID_NAME_USE);
            // When the lookup fails, Name, Domain and AccountType keep their defaults (null, null,
            // default enum), and Store then writes only the SID and the default type.
            if (Permissions.LookupAccountSid(sid, ref name, ref dom, ref snu))
            {
                Name = name;
                Domain = dom;
                AccountType = snu;
            }
        }

        /// <summary>
        /// Initializes the UserSid using a string representing a fully formed security identifier.
        /// </summary>
        /// <param name="sid">A String value representing an SID code.</param>
        public UserSid(string sid)
            : this(new SecurityIdentifier(sid))
        { }

        /// <summary>
        /// Stores the information in the class to the database.
        /// </summary>
        /// <remarks>
        /// <para>This method inserts a new row in the UserSids table, if it does
        /// not already exist.</para>
        /// </remarks>
        /// <param name="db">Handle to an open database connection.</param>
        public void Store(Db db)
        {
            // CacheLookup both checks and fills the cache from the database, so a SID already
            // stored by an earlier run is not inserted again; when it is found in the database,
            // the cache is filled and this instance is not added.
            if (CacheLookup(db, SID) == null)
            {
                Sql<Tables.UserSids> inst = new Sql<Tables.UserSids>(db);
                inst.AddField(Tables.UserSids.SID_LTH, SID);
                // Null columns are left out of the insert, which lets the table's defaults apply
                // instead of an explicit value.
                if ( Domain != null )
                    inst.AddField(Tables.UserSids.Domain_LTH, Domain);
                if (Name != null)
                    inst.AddField(Tables.UserSids.Name_LTH, Name);
                inst.AddField(Tables.UserSids.SidType_LTHD, (int)AccountType);
                inst.Insert();
                // Added only after Insert returns, so a failed insert leaves no cache entry and
                // the next Store retries it.
                CacheAdd();
            }
        }

        /// <summary>
        /// Low-level lookup of a Security ID string in the database.
        /// </summary>
        /// <param name="db">Handle to an open database connection.</param>
        /// <param name="sid">The string to search for in the database.</param>
        /// <returns>An instance of the UserSid class, containing information on the
        /// specified sid, or <c>null</c> if the SID string does not exist in the database.</returns>
        internal static UserSid Lookup(Db db, string sid)
        {
            Sql<Tables.UserSids> inst = new Sql<Tables.UserSids>(db);
            inst.Where.And(Tables.UserSids.SID_LTH, SqlWhere.Operator.Eq, sid);
            inst.AddFields(columns);
            var rows = inst.ExecuteRows();
            if (rows.Rows.Count > 0)
            {
                return new UserSid(rows.Rows[0]);
            }
            return null;
        }

        /// <summary>
        /// Reaches the database only on a cache miss; database hits are cached, misses are not, so
        /// an unknown SID is queried every time.
        /// </summary>
        private static UserSid CacheLookup(Db db, string sid)
        {
            UserSid userSid;
            if (sid_list.TryGetValue(sid, out userSid))
            {
                return userSid;
            }

            userSid = Lookup(db, sid);
            if (userSid != null)
            {
                userSid.CacheAdd();
            }

            return userSid;
        }

        private void CacheAdd()
        {
            sid_list.Add(SID, this);
        }

        #region Properties

        /// <summary>
        /// The string value of the Security ID, unique within the system.
        /// </summary>
        /// <remarks>
        /// Use this value in string comparisons, not Name.
        /// </remarks>
        public string SID { get; private set; }

        /// <summary>
        /// The domain of the user, may be <c>null</c>.
        /// </summary>
        public string Domain { get; private set; }
        /// <summary>
        /// The display name of the SID, not unique.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// The Type of the account (user, group, etc.).
        /// </summary>
        public Permissions.SID_NAME_USE AccountType { get; private set; }

        #endregion Properties

        /// <summary>
        /// Converts to a string
        /// </summary>
        /// <returns>The value of the SID property.</returns>
        public override string ToString()
        {
            return SID;
        }
    }
    #endregion
}
