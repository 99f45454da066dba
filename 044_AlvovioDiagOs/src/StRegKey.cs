using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using PermissionItemType = Alvovio.Diag.Os.SecurityDescriptor.Kind;


namespace Alvovio.Diag.Os
{
	/// <summary>
	/// This object type represents a registry key.
	///
	/// <para>An object of this type can represent a registry key that is backed up
	/// channel, registry hive, etc.</para>
	/// </summary>
	public class StRegKey
	{
		Db m_db = null;
		/// <summary>
		/// Copies the path and last modified time from the live key and forwards everything else
		/// unchanged.
		/// </summary>
		internal StRegKey (RegKey key, long parent_uid, long wow64parent_uid, long link_uid, string wow64_name, string symlink, RegLinkType link_type, bool all_subkeys_collected, bool all_values_collected) : this (key.Path, key.LastModifiedTime, parent_uid, wow64parent_uid, link_uid, wow64_name, symlink, link_type, all_subkeys_collected, all_values_collected) { }

		private bool? _has_permissions = null;

		internal StRegKey (RegPath path, DateTime timestamp, long parent_uid, long wow64parent_uid, long link_uid, string wow64_name, string symlink, RegLinkType link_type, bool all_subkeys_collected, bool all_values_collected)
		{
			if (path == null)
				throw new ArgumentNullException ("path");
			// An empty or null WOW64 name falls back to the key's own name. Wow64Name is therefore
			// never empty for keys built here.
			if (string.IsNullOrEmpty (wow64_name))
				wow64_name = path.Name;
			// A null symlink is stored as an empty string, so Store never writes null into the
			// SymLink column.
			if (symlink == null)
				symlink = "";

			// The UID is the hash of the path, so two keys built from the same path always get the
			// same UID. That is what lets a stored key be found again by UID.
			UID = path.Hash;
			LinkUID = link_uid;
			ParentUID = parent_uid;
			Wow64ParentUID = wow64parent_uid;
			Path = path;
			Wow64Name = wow64_name;
			LastModifiedTime = timestamp;
			Symlink = symlink;
			LinkType = link_type;
			AllSubkeysCollected = all_subkeys_collected;
			AllValuesCollected = all_values_collected;
			Exists = true;
			Error = WinError.Success;
			TraversedPath = path;

			// Keys built from live data have no database. DoDb then opens a temporary one for each
			// query.
			m_db = null;
		}

		/// <summary>
		/// The link UID is the key's own path hash, so IsValidLink returns false for keys built
		/// this way.
		/// </summary>
		internal StRegKey (RegKey key, long parent_uid, long wow64parent_uid, string wow64_name)
			: this (key, parent_uid, wow64parent_uid, key.Path.Hash, wow64_name, "", RegLinkType.None, false, false)
		{
		}

		/// <summary>
		/// Builds a placeholder for a key that could not be read. Exists is false and the error is
		/// kept, so the failure can still be stored and shown.
		/// </summary>
		internal StRegKey (RegPath path, long parent_uid, long wow64parent_uid, string wow64_name, WinError error)
		{
			if (path == null)
				throw new ArgumentNullException ("path");
			if (string.IsNullOrEmpty (wow64_name))
				wow64_name = path.Name;

			UID = path.Hash;
			// LinkUID equals UID, so this placeholder never counts as a valid link.
			LinkUID = UID;
			ParentUID = parent_uid;
			Wow64ParentUID = wow64parent_uid;
			Path = path;
			Wow64Name = wow64_name;
			// DateTime.MinValue marks that no modification time is known.
			LastModifiedTime = DateTime.MinValue;
			Symlink = "";
			LinkType = RegLinkType.None;
			AllSubkeysCollected = false;
			AllValuesCollected = false;
			Exists = false;
			Error = error;
			TraversedPath = Path;

			m_db = null;
		}

		/// <summary>
		/// Builds a key from a row whose column order matches the columns array. Reading by index
		/// depends on that order.
		/// </summary>
		StRegKey (Db db, DataRow row, RegPath traversed_parent)
		{
			m_db = db;

			// Indexes 0 to 13 follow the columns array exactly. Changing, inserting or reordering
			// a field there shifts every index here.
			UID = SdConvert.ChangeType (row [0], (long)0);
			LinkUID = SdConvert.ChangeType (row [1], (long)0);
			ParentUID = SdConvert.ChangeType (row [2], (long)0);
			Wow64ParentUID = SdConvert.ChangeType (row [3], (long)0);
			// A missing or unconvertible hive becomes LocalMachine.
			RegHive hive = SdConvert.ChangeType (row [4], RegHive.LocalMachine);
			Path = new RegPath (hive, row [5].ToString ());
			Wow64Name = row [6].ToString ();
			LastModifiedTime = SdConvert.ChangeType (row [7], DateTime.MinValue);
			Symlink = row [8].ToString ();
			LinkType = (RegLinkType)SdConvert.ChangeType (row [9], (int)RegLinkType.None);
			AllSubkeysCollected = SdConvert.ChangeType (row [10], false);
			AllValuesCollected = SdConvert.ChangeType (row [11], false);
			Exists = SdConvert.ChangeType (row [12], false);
			Error = (WinError)SdConvert.ChangeType (row [13], (int)WinError.Success);
			// With no traversed parent, TraversedPath is the stored path. Otherwise it is the
			// parent's traversed path plus this key's name. This keeps the route through channels
			// or symlinks, for example a parent reached as A\Link gives A\Link\Child.
			if (traversed_parent == null)
				TraversedPath = Path;
			else
				TraversedPath = new RegPath (traversed_parent, Path.Name);
		}


		/// <summary>
		/// Gets the UID of the registry key.
		/// </summary>
		public long UID { get; private set; }

		/// <summary>
		/// Gets the UID of the registry key to which this registry key points, if the
		/// registry key is a channel or symlink.  Otherwise this is the same as the UID
		/// property.
		/// </summary>
		public long LinkUID { get; private set; }

		/// <summary>
		/// Gets the UID of the parent registry key.
		/// </summary>
		public long ParentUID { get; private set; }

		/// <summary>
		/// Gets the UID of the registry key's parent according to WOW64 virtualization.
		/// </summary>
		public long Wow64ParentUID { get; private set; }

		/// <summary>
		/// Gets the path of the registry key.
		/// </summary>
		public RegPath Path { get; private set; }

		/// <summary>
		/// Gets the hive containing the registry key.
		/// </summary>
		public RegHive Hive { get { return Path.Hive; } }

		/// <summary>
		/// Gets a string representation of the hive containing the registry key.
		/// This is either a short name or a Win32 namespace refrence name such as "HKLM"
		/// or "HKU".
		/// </summary>
		public string HiveName { get { return StRegEnum.GetShortName (Hive); } }

		/// <summary>
		/// Gets the name of the registry key.
		///
		/// <para>This is the same as the Path.Name property, and is provided for
		/// convenience.</para>
		/// </summary>
		public string Name { get { return Path.Name; } }

		/// <summary>
		/// Gets the name that the registry key is accessed by in the WOW64 system
		/// view.
		///
		/// <para>If the name of a registry key is indepedent of system view, then
		/// this property equals the Name property of the registry key.</para>
		/// </summary>
		public string Wow64Name { get; private set; }

		/// <summary>
		/// Gets the last modified time of the registry key.
		/// </summary>
		public DateTime LastModifiedTime { get; private set; }

		/// <summary>
		/// Gets the symlink of the registry key.
		/// </summary>
		public string Symlink { get; private set; }

		/// <summary>
		/// Gets the link type of the registry key.
		/// </summary>
		public RegLinkType LinkType { get; private set; }

		/// <summary>
		/// Gets a value indicating whether all direct subkeys of the registry key
		/// were collected.  This value should always be <b>true</b> for registry
		/// keys collected by the system scanner.
		/// </summary>
		public bool AllSubkeysCollected { get; private set; }

		/// <summary>
		/// Gets a value indicating whether all values in the registry key were
		/// collected.  This value should always be <b>true</b> for registry keys
		/// collected by the system scanner.
		/// </summary>
		public bool AllValuesCollected { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the registry key exists or not.  This value
		/// is true if the key was present when the system snapshot was collected.
		/// </summary>
		public bool Exists { get; private set; }

		/// <summary>
		/// Gets a value indicating whether there were any errors encountered while
		/// attempting to collect the information about the registry key.
		/// </summary>
		public WinError Error { get; private set; }

		/// <summary>
		/// Gets the RegPath object used to traverse to this registry key.  This may return
		/// a path that includes one or more channels or symlinks.
		///
		/// <para>When iterating the subkeys of a registry key, the paths of each subkey
		/// are formed by copying this parent path and adding the subkey name to it.</para>
		/// </summary>
		public RegPath TraversedPath { get; private set; }

		/// <summary>
		/// Uses the database the key was loaded from while it is still open. Otherwise it opens a
		/// short-lived one and disposes it after the action.
		/// </summary>
		private void DoDb (Action<Db> action)
		{
			if (m_db == null || m_db.IsDisposed)
			{
				using (Db db = App.Current.Sdb.OpenDb ())
					action (db);
			}
			else
				action (m_db);
		}

		/// <summary>
		/// Gets a value indicating whether this registry key has permissions defined.  The
		/// processing that populates the database sets this flags for registry keys with
		/// permissions.  This may cause extra registry seeks when ACL permissions are inherited
		/// from a parent key.  It would be more efficient to retrieve an ACL only when this
		/// key has the HasPerms flag set.
		/// </summary>
		public bool HasPermissions
		{
			get
			{
				// The result is cached once it is known.
				if (!_has_permissions.HasValue)
				{
					DoDb ((db) =>
						{
							try
							{
								var s = new Sql<PermissionsOwner>(db);
								s.Where
								 .And(PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.Equal, (int)PermissionItemType.RegistryKey)
								 .And(PermissionsOwner.ItemUID_LTH, SqlWhere.Operator.Equal, this.UID);
								// A count above zero means at least one permission owner row
								// exists for this key's UID.
								_has_permissions = (s.RowCount() > 0);
							}
							catch
							{
							}
						});
				}
				// If the query throws, the cache stays null and false is returned. The next read
				// tries the query again.
				return _has_permissions ?? false;
			}

			// The lookup methods set this in bulk so each key does not need its own query.
			protected set
			{
				_has_permissions = value;
			}
		}


		/// <summary>
		/// Returns a value indicating whether the registry key is a valid link,
		/// i.e. <b>LinkType</b> is not None and <b>LinkUID</b> is non-zero and not
		/// equal to <b>UID</b>.
		/// </summary>
		/// <returns></returns>
		public bool IsValidLink ()
		{
			// A key is a link only when it has a link type and points at a non-zero UID other than
			// its own.
			return (LinkType != RegLinkType.None && LinkUID != 0 && LinkUID != UID);
		}

		/// <summary>
		/// Enumerates the direct subkeys of this registry key in the specified system
		/// view.
		/// </summary>
		/// <param name="view">The system view in which to enumerate the subkeys.  This
		/// must be either SystemView.NativeSystemView (for subkeys of
		/// HKLM\SOFTWARE\Wow6432Node) or SystemView.Both (subkeys of HKLM\SOFTWARE).</param>
		/// <returns>The collection of subkeys.</returns>
		public ICollection<StRegKey> GetSubkeys (SystemView view = SystemView.NativeSystemView)
		{
			// Only a single view is accepted.
			if (!view.IsSingle ())
				throw new ArgumentOutOfRangeException ("view", view, "Invalid view.");

			SqlWhere clause = new SqlWhere ();

			// Children are matched against LinkUID, not UID. For a link, that lists the target's
			// subkeys, while the paths still come from TraversedPath.
			if (view == SystemView.NativeSystemView)
				clause.And (RegistryKeyTbl.ParentKey_LTH, SqlWhere.Operator.Equal, LinkUID);
			else
				clause.And (RegistryKeyTbl.Wow64ParentKey_LTH, SqlWhere.Operator.Equal, LinkUID);

			ICollection<StRegKey> Regkeys = null;
			DoDb ((db) => { Regkeys = LookupItems (db, clause, TraversedPath); });
			return Regkeys;
		}

		/// <summary>
		/// Gets a subkey of this registry key by relative path.  The "immediate" in the
		/// name comes from GetImmediateSubkey, which we "may" use to implement
		/// subkey retrieval.
		/// </summary>
		/// <param name="relative_path"></param>
		/// <returns></returns>
		public StRegKey GetSubkey (string relative_path, SystemView view = SystemView.NativeSystemView)
		{
			// An empty relative path returns this key itself.
			if (String.IsNullOrEmpty (relative_path)) return this;
			var rp = new RegPath (this.Path, relative_path);
			var subpaths = relative_path.Split ('\\');
			var key = this;
			// Walks one backslash-separated segment at a time. A missing segment makes the key
			// null, the loop stops, and null is returned. For example "A\B\C" with no "B" gives
			// null.
			foreach (var sp in subpaths)
			{
				if (key == null) break;
				key = key.GetImmediateSubkey (sp, view);
			}
			return key;
		}

		/// <summary>
		/// Gets a subkey of this registry key by name.
		/// </summary>
		/// <param name="name">The name of the subkey to retrieve.  This should not
		/// contain backslashes.  This argument cannot be null, nor can it be an
		/// empty string.</param>
		/// <param name="view">The system view in which to get the subkey.  This
		/// must be either SystemView.NativeSystemView (for subkeys of
		/// HKLM\SOFTWARE\Wow6432Node) or SystemView.Both (subkeys of HKLM\SOFTWARE).</param>
		/// <returns>The subkey of this registry key with the specified name, or null if no
		/// such subkey exists.</returns>
		public StRegKey GetImmediateSubkey (string name, SystemView view = SystemView.NativeSystemView)
		{
			if (name == null)
				throw new ArgumentNullException ("name");
			if (name == "" || name.Contains ("\\"))
				throw new ArgumentException ("Invalid name.", "name");
			if (!view.IsSingle ())
				throw new ArgumentOutOfRangeException ("view", view, "Invalid view.");

			SqlWhere clause = new SqlWhere ();

			if (view == SystemView.NativeSystemView)
			{
				clause.And (RegistryKeyTbl.ParentKey_LTH, SqlWhere.Operator.Equal, LinkUID);
				// The name is lowercased with the invariant culture before it is compared.
				clause.And (RegistryKeyTbl.Name_LTH, SqlWhere.Operator.Equal, name.ToLowerInvariant ());
			}
			else
			{
				clause.And (RegistryKeyTbl.Wow64ParentKey_LTH, SqlWhere.Operator.Equal, LinkUID);
				clause.And (RegistryKeyTbl.Wow64Name_LTH, SqlWhere.Operator.Equal, name.ToLowerInvariant ());
			}

			StRegKey retval = null;
			// Only the first matching row is used.
			DoDb ((db) => { retval = LookupSingleItem (db, clause, TraversedPath); });
			return retval;
		}

		public ICollection<StRegValue> GetValues ()
		{
			ICollection<StRegValue> retval = null;
			// Values are looked up by UID, not LinkUID, so a link returns its own values rather
			// than its target's.
			DoDb ((db) => { retval = StRegValue.LookupAllByKey (db, UID); });
			return retval;
		}

		public StRegValue GetValue (string value_name)
		{
			StRegValue retval = null;
			DoDb ((db) => { retval = StRegValue.LookupByName (db, UID, value_name); });
			return retval;
		}

		/// <summary>
		/// Writes one new row with every field. Hive is stored both as a number and as its short
		/// name.
		/// </summary>
		internal void Store (Db db)
		{
			if (db == null)
				throw new ArgumentNullException ("db");

			Sql<RegistryKeyTbl> s = new Sql<RegistryKeyTbl> (db);
			s.AddField (RegistryKeyTbl.UID_LTH, UID);
			s.AddField (RegistryKeyTbl.ParentKey_LTH, ParentUID);
			s.AddField (RegistryKeyTbl.Wow64ParentKey_LTH, Wow64ParentUID);
			s.AddField (RegistryKeyTbl.Hive_LTH, (int)Hive);
			s.AddField (RegistryKeyTbl.HiveName_LTH, StRegEnum.GetShortName (Hive));
			s.AddField (RegistryKeyTbl.Path_LTH, Path.KeyPath);
			s.AddField (RegistryKeyTbl.Name_LTH, Name);
			s.AddField (RegistryKeyTbl.Wow64Name_LTH, Wow64Name);
			s.AddField (RegistryKeyTbl.TimeModified_LTH, LastModifiedTime);
			s.AddField (RegistryKeyTbl.SymLink_LTH, Symlink);
			// LinkUID is stored in the LinkTarget column, which is index 1 when the row is read
			// back.
			s.AddField (RegistryKeyTbl.LinkTarget_LTH, LinkUID);
			s.AddField (RegistryKeyTbl.LinkType_LTH, (int)LinkType);
			s.AddField (RegistryKeyTbl.AllSubkeysCollected_LTHD, AllSubkeysCollected);
			s.AddField (RegistryKeyTbl.AllValuesCollected_LTHD, AllValuesCollected);
			s.AddField (RegistryKeyTbl.Exists_LTHD, Exists);
			s.AddField (RegistryKeyTbl.Error_LTHD, (int)Error);
			s.Insert ();
		}

		/// <summary>
		/// Enumerates all registry keys in a database that belong to hives.  These are
		/// the keys that appear under "Computer" in regedit.exe on each system.
		/// </summary>
		/// <param name="db">The database object for which to perform the query.</param>
		/// <returns>A collection of registry keys.</returns>
		public static ICollection<StRegKey> LookupRootKeys (Db db)
		{
			// Root keys are stored with parent UID 0. Only the ones that existed when the snapshot
			// was collected are returned.
			return LookupSubkeys (db, 0, true);
		}

		/// <summary>
		/// Enumerates all direct child registry keys of a specific registry key in a database.
		/// </summary>
		/// <param name="db">The database object for which to perform the query.</param>
		/// <param name="uid">The UID of the parent registry key.  This cannot be zero.</param>
		/// <param name="must_exist">An optional flag that filters the resulting collection to include only
		/// subkeys that exist.</param>
		/// <returns>A collection of registry keys.</returns>
		public static ICollection<StRegKey> LookupSubkeys (Db db, long uid, bool must_exist = false)
		{
			SqlWhere clause = new SqlWhere ();
			// A uid of 0 selects the hive roots.
			clause.And (RegistryKeyTbl.ParentKey_LTH, SqlWhere.Operator.Equal, uid);
			if (must_exist)
				clause.And (RegistryKeyTbl.Exists_LTHD, SqlWhere.Operator.Equal, true);

			return LookupItems (db, clause);
		}

		/// <summary>
		/// Enumerates all registry keys in the database that have permissions entries.
		/// </summary>
		/// <param name="db">The database object for which to perform the query.</param>
		/// <returns>A collection of registry keys.</returns>
		public static ICollection<StRegKey> LookupAllWithPermissions (Db db)
		{
			return LookupItemsWithPermissions (db);
		}

		/// <summary>
		/// Performs an arbitrary lookup of registry keys in the database.
		///
		/// <para>NOTE: This operation may be very slow, particularly if no filtering
		/// criteria are given.</para>
		/// </summary>
		/// <param name="db">The database object for which to perform the query.</param>
		/// <param name="filter">The filter to process in the query.</param>
		/// <returns>A collection of registry keys.</returns>
		public static ICollection<StRegKey> LookupWithConditions (Db db, SqlWhere filter)
		{
			return LookupItems (db, filter);
		}

		/// <summary>
		/// Performs a join-like query against the the Registry Key table and Registry Value
		/// table.  This is useful for searching for keys based on subordinate values.
		/// </summary>
		/// <param name="db">The database object for which to perform the query.</param>
		/// <param name="filter"></param>
		/// <returns></returns>
		internal static ICollection<StRegKey> LookupParentKeys (Db db, SqlWhere filter)
		{
			if (db == null)
				throw new ArgumentException ("db");

			List<StRegKey> retval = new List<StRegKey> ();
			Sql<RegistryKeyTbl> s = new Sql<RegistryKeyTbl> (db);
			// Left-joins the value table so the filter can test value columns. A key with several
			// matching values would give several rows.
			s.Join (SqlInst.JoinType.LeftJoin, RegistryValueTbl.ParentKey_LTH, RegistryKeyTbl.UID_LTH);
			bool first = true;
			foreach (var f in columns)
			{
				// DISTINCT goes on the first field, so the select becomes DISTINCT and a key
				// matched through many values is returned once.
				if (first)
				{
					s.AddFieldKeyword (f, SqlInst.Keyword.Distinct);
					first = false;
				}
				else
					s.AddField (f);
			}
			s.Where = filter;
			DataTable dt = s.ExecuteRows ();
			foreach (DataRow r in dt.Rows)
				retval.Add (new StRegKey (db, r, null));
			return retval;
		}

		/// <summary>
		/// Gets the registry key object for the specified registry key UID.
		/// </summary>
		/// <param name="db">The database object for which to perform the query.</param>
		/// <param name="uid">The UID of the registry key.  This must not be zero.</param>
		/// <returns>The registry key object.</returns>
		public static StRegKey Lookup (Db db, long uid)
		{
			// 0 is reserved as the parent UID of the roots, so it is rejected as a key UID.
			if (uid == 0)
				throw new ArgumentOutOfRangeException ("uid", uid, "Invalid registry key UID.");

			return LookupSingleItem (db, new SqlWhere ().And (RegistryKeyTbl.UID_LTH, SqlWhere.Operator.Equal, uid), null);
		}

		public static RegPath LookupPath (Db db, long uid, out bool is_symlink)
		{
			if (db == null)
				throw new ArgumentNullException ("db");
			if (uid == 0)
				throw new ArgumentOutOfRangeException ("uid", uid, "Invalid registry key UID.");

			Sql<RegistryKeyTbl> s = new Sql<RegistryKeyTbl> (db);
			s.Where.And (RegistryKeyTbl.UID_LTH, SqlWhere.Operator.Equal, uid);
			// The fields are added only after checking that a row exists.
			if (s.IsRowsReturned ())
			{
				s.AddFields (RegistryKeyTbl.Hive_LTH, RegistryKeyTbl.Path_LTH, RegistryKeyTbl.LinkType_LTH);
				var dt = s.ExecuteRows ();

				foreach (DataRow row in dt.Rows)
				{
					// A link type value of 1 is treated as a symlink.
					is_symlink = SdConvert.ChangeType (row [2], (int)RegLinkType.None) == 1;
					RegHive hive = SdConvert.ChangeType (row [0], RegHive.LocalMachine);
					// Rows with an invalid hive are skipped, and the first row with a valid hive
					// wins. If none qualifies, null is returned and is_symlink is false.
					if (StRegEnum.IsValid (hive))
						return new RegPath (hive, row [1].ToString ());
				}
			}
			is_symlink = false;
			return null;
		}

		/// <summary>
		/// Gets the registry key object for the specified registry key path.
		/// </summary>
		/// <param name="db">The database object for which to perform the query.</param>
		/// <param name="full_path">The full registry key path, including hive.</param>
		/// <param name="view">For searching, this argument can be either SystemView.NativeSystemView
		/// (for subkeys of HKLM\SOFTWARE\Wow6432Node) or SystemView.Both (subkeys of
		/// HKLM\SOFTWARE).  If the hive name is left out of the path, an argument of
		/// SystemView.Both is invalid, since a registry key exists in each hive in both system views
		/// (even if one of them is redirected).  If the hive name is included in the path, then both
		/// arguments are valid.</param>
		/// <returns>The registry key object.</returns>
		public static StRegKey LookupByPath (Db db, string full_path, SystemView view = SystemView.NativeSystemView)
		{
			return LookupByPath (db, new RegPath (full_path), view);
		}

		public static StRegKey LookupByPath (Db db, RegPath path, SystemView view = SystemView.NativeSystemView)
		{
			if (path == null)
				throw new ArgumentNullException ("path");

			SqlWhere clause = new SqlWhere ();
			// A direct match on hive and path is tried for the native view, or for a hive root in
			// any view.
			if (view == SystemView.NativeSystemView || path.IsHiveRoot)
			{
				clause.And (RegistryKeyTbl.Hive_LTH, SqlWhere.Operator.Equal, (int)path.Hive);
				clause.And (RegistryKeyTbl.Path_LTH, SqlWhere.Operator.Equal, path.KeyPath);
				var retval = LookupSingleItem (db, clause);
				// A hive root has no parent to fall back on, so its result is returned even when
				// it is null.
				if (retval != null || path.IsHiveRoot)
					return retval;
			}

			// Otherwise the parent is resolved recursively in the same view, and the key is found
			// as a child of it. For example, HKLM\SOFTWARE\A in view Both resolves HKLM\SOFTWARE
			// first. It then matches Wow64ParentKey against that parent's LinkUID and Wow64Name
			// against "A".
			var parent = LookupByPath (db, path.Parent, view);
			if (parent == null)
				return null;
			// A parent with LinkUID 0 cannot have children matched against it.
			if (parent.LinkUID == 0)
				return null;
			clause = new SqlWhere ();
			// LinkUID is used so that children are found through a link's target.
			clause.And (view == SystemView.NativeSystemView ? RegistryKeyTbl.ParentKey_LTH : RegistryKeyTbl.Wow64ParentKey_LTH, SqlWhere.Operator.Equal, parent.LinkUID);
			clause.And (view == SystemView.NativeSystemView ? RegistryKeyTbl.Name_LTH : RegistryKeyTbl.Wow64Name_LTH, SqlWhere.Operator.Equal, path.KeyName);
			// The parent's traversed path is passed on, so the result keeps the route taken
			// through any links.
			return LookupSingleItem (db, clause, parent.TraversedPath);
		}

		/// <summary>
		/// True only for a non-null key that existed in the snapshot.
		/// </summary>
		public static bool IsPresent (StRegKey stRegKey)
		{
			if (stRegKey == null || !stRegKey.Exists)
				return false;

			return true;
		}

		static StRegKey LookupSingleItem (Db db, SqlWhere clause, RegPath traversed_parent_path = null)
		{
			if (db == null)
				throw new ArgumentNullException ("db");

			Sql<RegistryKeyTbl> s = new Sql<RegistryKeyTbl> (db);
			s.AddFields (columns);
			s.Where = clause;
			DataTable dt = s.ExecuteRows ();
			if (dt.Rows.Count > 0)
				return new StRegKey (db, dt.Rows [0], traversed_parent_path);
			return null;
		}

		static ICollection<StRegKey> LookupItems (Db db, SqlWhere clause, RegPath traversed_parent_path = null)
		{
			if (db == null)
				throw new ArgumentNullException ("db");

			List<StRegKey> retval = new List<StRegKey> ();
			Sql<RegistryKeyTbl> s = new Sql<RegistryKeyTbl> (db);
			s.AddFields (columns);
			s.Where = clause;
			DataTable dt = s.ExecuteRows ();
			foreach (DataRow r in dt.Rows)
				retval.Add (new StRegKey (db, r, traversed_parent_path));

			// A second query with the same filter, joined to permission owners, collects the UIDs
			// that have registry key permissions. HasPermissions is then set on every result in
			// one pass instead of one query per key.
			s = new Sql<RegistryKeyTbl> (db);
			s.Join (SqlInst.JoinType.LeftJoin, PermissionsOwner.ItemUID_LTH, RegistryKeyTbl.UID_LTH);
			s.AddField (RegistryKeyTbl.UID_LTH);
			s.Where.And (PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.Equal, (int)PermissionItemType.RegistryKey);
			s.Where.And (clause);
			Dictionary<long, bool> found = new Dictionary<long, bool> ();
			foreach (DataRow r in s.ExecuteRows ().Rows)
				found [SdConvert.ChangeType<long>(r [0])] = true;
			foreach (var k in retval)
				k.HasPermissions = found.ContainsKey (k.UID);

			return retval;
		}

		static ICollection<StRegKey> LookupItemsWithPermissions (Db db, RegPath traversed_parent_path = null)
		{
			if (db == null)
				throw new ArgumentNullException ("db");

			List<StRegKey> retval = new List<StRegKey> ();
			Sql<RegistryKeyTbl> s = new Sql<RegistryKeyTbl> (db);
			// The join and the item-type filter mean that every row returned has a permission
			// entry, so HasPermissions is set to true directly.
			s.Join (SqlInst.JoinType.LeftJoin, PermissionsOwner.ItemUID_LTH, RegistryKeyTbl.UID_LTH);
			s.AddFields (columns);
			s.Where.And (PermissionsOwner.ItemType_LTHD, SqlWhere.Operator.Equal, (int)PermissionItemType.RegistryKey);
			DataTable dt = s.ExecuteRows ();
			foreach (DataRow r in dt.Rows)
			{
				var retkey = new StRegKey (db, r, traversed_parent_path);
				retkey.HasPermissions = true;
				retval.Add (retkey);
			}
			return retval;
		}
		/// <summary>
		/// The field order here defines the row indexes read by the row constructor.
		/// </summary>
		static Field[] columns = new Field[] {
				RegistryKeyTbl.UID_LTH, RegistryKeyTbl.LinkTarget_LTH,
				RegistryKeyTbl.ParentKey_LTH, RegistryKeyTbl.Wow64ParentKey_LTH,
				RegistryKeyTbl.Hive_LTH, RegistryKeyTbl.Path_LTH,
				RegistryKeyTbl.Wow64Name_LTH, RegistryKeyTbl.TimeModified_LTH,
				RegistryKeyTbl.SymLink_LTH, RegistryKeyTbl.LinkType_LTH,
				RegistryKeyTbl.AllSubkeysCollected_LTHD, RegistryKeyTbl.AllValuesCollected_LTHD,
				RegistryKeyTbl.Exists_LTHD, RegistryKeyTbl.Error_LTHD
			};
        /// <summary>
        /// Returns the keys whose UIDs are listed in the groups table under type 2 for any of the
        /// given group names.
        /// </summary>
        public static ICollection<StRegKey> LookupItemsInGroup ( Db db, List<string> Groups )
        {
            List<StRegKey> Retlist = new List<StRegKey> ();
            try
            {                
                // Any exception, including this one, is logged, and the items gathered so far are
                // returned. The caller never sees an exception.
                if ( db == null )
					throw new ArgumentNullException ( "db" );

                Sql<SdGroupsTbl> s = new Sql<SdGroupsTbl> (db);
                s.AddFields ( SdGroupsTbl.ItemUID_LTH );
                s.Where.And (SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.Equal, 2);
                System.Text.StringBuilder Regs = new System.Text.StringBuilder ();
                foreach (var grp in Groups)
                    Regs.AppendFormat ("'{0}',", (grp ?? "").Replace ("'", "''"));
                // The final empty entry closes the trailing comma. Groups {"a","b"} give
                // 'a','b',''.
                Regs.Append ( "''" );
                s.Where.And ( SdGroupsTbl.Group_LTH, SqlWhere.Operator.InList, Regs.ToString () );
                DataTable dt = s.ExecuteRows ();
                foreach (DataRow r in dt.Rows)
                {
                    // Each UID is loaded with its own Lookup call. A UID of 0 or a bad value
                    // throws, which stops the loop at that row.
                    long uid = long.Parse (r [0].ToString ());
                    var obj = Lookup (db, uid);
                    Retlist.Add (obj);
                }
            }
            catch ( Exception ex )
            {
                DebugLog.Current.Write ( DebugLog.EntryType.Error, ex.Message );
            }
            return Retlist;
        }
	}
}
