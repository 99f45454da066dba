/*
 * Walks the Windows registry through the framework's RegKey wrapper and records each key and value
 * it reaches as StRegKey and StRegValue rows in the Db passed to the constructor. Every public
 * entry point checks the view and then goes through the private CollectKey. That method first
 * stores all ancestors of a key, maps 32-bit (WOW64) paths to their native wow6432node location
 * and detects symlinks. It returns both the logical uid and the uid of the key the path finally
 * resolves to, and values, subkeys and permissions are then read from that resolved key in the
 * native view. Two in-memory caches, one keyed by path and one by uid, spare repeated database
 * lookups, and call counters and hit statistics can be shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using SdOs = Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// An instance keeps its caches and the current-user hive name between calls for as long as it
	/// lives, so keys stored by one call are found by later calls without another database query.
	/// </summary>
	public class RegistryCollector
	{
		/// <summary>
		/// Mutable two-field holder used as the cache entry type: either a uid with a link flag, or
		/// a resolved path with a resolved uid.
		/// </summary>
		private class Pair<T1,T2>
		{
			public T1 first;
			public T2 second;

			public Pair(T1 first, T2 second)
			{
				this.first = first;
				this.second = second;
			}
		}

		/// <summary>
		/// Process-wide call counters, incremented at the start of most collector methods and
		/// shared by every collector instance because they are static; ShowStats only reads them
		/// and never resets them.
		/// </summary>
		internal static class __count
		{
			public static long ctor;
			public static long collectkey_p_v;
			public static long collectsubkeys;
			public static long collectfullkeycontents_p_v_b;
			public static long collectfullkeycontents_a_u_v_b;
			public static long collectkeyvalues;
			public static long collectvalue;
			public static long collectvalues;
			public static long collectkey_a_v_a_u;
			public static long rebasekeyifmatch;
			public static long redirectkey;
			public static long getnativepath;
			public static long collecthive;
			public static long collecthivesymlink;
			public static long getcurrentuserkey;
			public static long getlogicalpathifredirect;
			public static long issubjecttowow64redirect;
			public static long isreflectedinclassesroot;
			public static long collectmergelink;
			public static long collectsymlinkinfo;
			public static long generateuid_a;
			public static long generateuid_u_s;
			public static long setkeyvaluescomplete;
			public static long setkeysubkeyscomplete;
			public static long collectkeyinfo;
			public static long collectvalueinfo;
			public static long getkeyaddressfromdatabase;
			public static long lookupkeyuid;
			public static long resolvefromdatabase;

			/// <summary>
			/// Builds one multi-line string from the counter values and shows it in a message box.
			/// </summary>
			public static void ShowStats()
			{
				string title = "RegistryCollector performance:";
				title += "\n  [constructor]: " + ctor;
				title += "\n  collectkey(path, view): " + collectkey_p_v;
				title += "\n  collectsubkeys: " + collectsubkeys;
				title += "\n  collectsubkeys: " + collectsubkeys;
				title += "\n  collectfullkeycontents(path,view,bool):" + collectfullkeycontents_p_v_b;
				title += "\n  collectfullkeycontents(addr,uid,view,bool):" + collectfullkeycontents_a_u_v_b;
				title += "\n  collectkeyvalues:" + collectkeyvalues;
				title += "\n  collectvalue:" + collectvalue;
				title += "\n  collectvalues:" + collectvalues;
				title += "\n  collectkey(addr,view,addr,uid):" + collectkey_a_v_a_u;
				title += "\n  rebasekeyifmatch:" + rebasekeyifmatch;
				title += "\n  redirectkey:" + redirectkey;
				title += "\n  getnativepath:" + getnativepath;
				title += "\n  collecthive:" + collecthive;
				title += "\n  collecthivesymlink:" + collecthivesymlink;
				title += "\n  getcurrentuserkey:" + getcurrentuserkey;
				title += "\n  getlogicalpathifredirect:" + getlogicalpathifredirect;
				title += "\n  issubjecttowow64redirect:" + issubjecttowow64redirect;
				title += "\n  isreflectedinclassesroot:" + isreflectedinclassesroot;
				title += "\n  collectmergelink:" + collectmergelink;
				title += "\n  collectsymlinkinfo:" + collectsymlinkinfo;
				title += "\n  generateuid(addr):" + generateuid_a;
				title += "\n  generateuid(uid,name):" + generateuid_u_s;
				title += "\n  setkeyvaluescomplete:" + setkeyvaluescomplete;
				title += "\n  setkeysubkeyscomplete:" + setkeysubkeyscomplete;
				title += "\n  collectkeyinfo:" + collectkeyinfo;
				title += "\n  collectvalueinfo:" + collectvalueinfo;
				title += "\n  getkeyaddressfromdatabase:" + getkeyaddressfromdatabase;
				title += "\n  lookupkeyuid:" + lookupkeyuid;
				title += "\n  resolvefromdatabase:" + resolvefromdatabase;
				Alvovio.Diag.Framework.SdMessageBox.Show(title);
			}
		}

		/// <summary>
		/// Chooses which progress events are raised: Keys reports each key reached in the private
		/// CollectKey, Values reports each value read, and All reports both; SubItem and
		/// SilentNoBars are aliases of All and None.
		/// </summary>
		public enum ProgressType
		{
			None,
			Keys,
			Values,
			All,
			SubItem = All,
			SilentNoBars = None
		}
		/// <summary>
		/// Read only inside the class; the constructor sets it to None, so no progress is reported
		/// until a caller assigns another value.
		/// </summary>
		public RegistryCollector.ProgressType DisplayProgress
		{
			private get;
			set;
		}
		/// <summary>
		/// Set once from the app architecture; when false, ValidateView forces every view to Native
		/// and no WOW64 mapping is attempted.
		/// </summary>
		private bool _is_64bit_os;
		/// <summary>
		/// Name of the HKEY_USERS subkey found to be the same key as HKEY_CURRENT_USER; it is
		/// filled on the first successful search and returned directly after that.
		/// </summary>
		private string _current_user_key;
		/// <summary>
		/// Statistics for LookupKeyUid: db_count counts calls, db_hits counts keys found, and
		/// db_cache_hits counts those found in the path cache; the instance ShowStats reports them.
		/// </summary>
		private long db_hits;
		private long db_cache_hits;
		private long db_count;

		/// <summary>
		/// Optional second progress sink; when it is null, only the app's ProgressSubItem is
		/// incremented.
		/// </summary>
		public Alvovio.Help.ProgressController ProgressController
		{
			private get;
			set;
		}

		/// <summary>
		/// Counters for ResolveFromDatabase: calls made, StRegKey.Lookup queries issued, and
		/// answers taken from the uid cache.
		/// </summary>
		private long count_ResolveFromDatabase;
		private long count_ResolveFromDatabase_get;
		private long count_ResolveFromDatabase_cache_hit;
		// this cache is used to look up a hash, and to acquire resolved hash attributes from that value.
		// it is mostly useful for symlinks and redirects.
		private CacheTable<long, Pair<RegPath, long> > cache_resolved_symlinks = new CacheTable<long, Pair<RegPath, long> >(64);
		// this cache is based on keys.  it stores the unique hash for the key, and the is-symlink attribute
		private CacheTable<RegPath, Pair<long, bool> > cache_collected_key_uids = new CacheTable<RegPath, Pair<long, bool> >(64);

		/// <summary>
		/// Throws ArgumentNullException for a null db, so Db is never null on a constructed
		/// collector; the counter, the progress mode and the architecture flag are set before that
		/// check.
		/// </summary>
		public RegistryCollector(Alvovio.Diag.Framework.Db db)
		{ //@ctor
			__count.ctor++;
			DisplayProgress = RegistryCollector.ProgressType.None; //@nullinit
			this._is_64bit_os = Alvovio.Diag.Framework.App.Current.Architecture == SdOs.OsArchitecture.x64; //@nullinit

			if (db == null)
			{
				throw new ArgumentNullException("db");
			}
			Db = db;
		}
		/// <summary>
		/// Collects the key and returns its logical uid. The result is 0 when the private
		/// CollectKey returns 0, for example when view is Both, which this overload allows; in that
		/// case permissions, values and subkeys are skipped. Permissions, values and subkeys are
		/// read from the resolved key, so a symlinked path contributes its target's contents.
		/// </summary>
		public long CollectKey(string key_path, SystemView view, ScRegKey.CollectType collectType, bool collect_Permission=false)
		{ //RegistryCollector.CollectKey
			__count.collectkey_p_v++;
			ValidateView(ref view, true);
			RegPath key = new RegPath(key_path);
			RegPath resolved_key;
			long resolved_uid;
			long uid = CollectKey(key, view, out resolved_key, out resolved_uid);
			if (uid == 0) {
				// Do not collect permissions because the logical key does not exist
				return uid;
			}
			if (collect_Permission)
			{ //@if this.collect_Permission
				RegKeySecurityDescriptor.Collect(this.Db, resolved_uid, resolved_key.FullPath, SystemView.Native);
			} //@end-if
			// SubKeys includes values as well, so both collect types reach this call.
			if (collectType == ScRegKey.CollectType.KeyValues || collectType == ScRegKey.CollectType.SubKeys)
			{
				CollectValues(resolved_key, resolved_uid, SystemView.Native, null);
			}
			if (collectType == ScRegKey.CollectType.SubKeys)
			{
				// Each subkey goes back through the public CollectKey with the same type, which
				// walks the whole tree below. The subkeys-complete flag is set only when
				// CollectSubkeys could open the key.
				if (CollectSubkeys(resolved_key.FullPath, SystemView.Native, collectType, collect_Permission))
				{
					SetKeySubkeysComplete(resolved_uid);
				}
			}
			return uid;
		}
		/// <summary>
		/// Calls the public CollectKey for each direct subkey. Returns true when the key opened;
		/// returns false when the open returned no handle or a Win32Exception was thrown while
		/// opening, enumerating or collecting a child, and that exception is swallowed.
		/// </summary>
		public bool CollectSubkeys(string key_path, SystemView view, ScRegKey.CollectType collect_type, bool collect_permissions= false)
		{ //RegistryCollector.CollectSubkeys
			RegPath key = new RegPath(key_path);
			__count.collectsubkeys++;
			ValidateView(ref view, false);
			Alvovio.Diag.Framework.Win.RegKey os_key = null;
			try {
				os_key = RegKey.Open(key, view);
				if (os_key != null) {
					foreach (string sub_key_name in os_key.SubkeyNames) {
						RegPath sub_key = new RegPath(key, sub_key_name);
						this.CollectKey(sub_key.FullPath, view, collect_type, collect_permissions);
					}
					os_key.Close();
					return true;
				}
			} catch (System.ComponentModel.Win32Exception) {
			} finally {
				if (os_key != null) {
					os_key.Close();
				}
			}
			return false;
		}
		/// <summary>
		/// Collects the key, then walks it and all its descendants in the given view, optionally
		/// storing values, and returns the logical uid of the starting key. The walk starts from
		/// the logical path but passes the resolved uid as the uid of that key.
		/// </summary>
		public long CollectFullKeyContents(string key_path, SystemView view, bool collect_values=false)
		{
			__count.collectfullkeycontents_p_v_b++;
			ValidateView(ref view, false);
			RegPath key = new RegPath(key_path);
			RegPath resolved_key;
			long resolved_uid;
			long key_uid = CollectKey(key, view, out resolved_key, out resolved_uid);
			CollectFullKeyContents(key, resolved_uid, view, collect_values, null, null);
			return key_uid;
		}
		/// <summary>
		/// Same walk, but also returns every key uid and every value or error uid that was stored;
		/// keys are added in depth-first order, parent before children.
		/// </summary>
		public long CollectFullKeyContents(string key_path, SystemView view, bool collect_values, out List<long> key_uids, out List<long> value_uids)
		{ //RegistryCollector.CollectFullKeyContents
			__count.collectfullkeycontents_p_v_b++;
			ValidateView(ref view, false);
			RegPath key = new RegPath(key_path);
			RegPath resolved_key;
			long resolved_uid;
			long key_uid = CollectKey(key, view, out resolved_key, out resolved_uid);
			key_uids = new List<long>();
			value_uids = new List<long>();
			CollectFullKeyContents(key, resolved_uid, view, collect_values, key_uids, value_uids);
			return key_uid;
		}
		/// <summary>
		/// Collects the key and every value of the key it resolves to, reading them in the native
		/// view, and returns the logical uid.
		/// </summary>
		public long CollectKeyValues(string key_path, SystemView view)
		{ //RegistryCollector.CollectKeyValues
			__count.collectkeyvalues++;
			ValidateView(ref view, false);
			RegPath key = new RegPath(key_path);
			RegPath resolved_key;
			long resolved_uid;
			long key_uid = CollectKey(key, view, out resolved_key, out resolved_uid);
			CollectValues(resolved_key, resolved_uid, SystemView.Native, null);
			return key_uid;
		}
		/// <summary>
		/// As above, and also returns the uids of stored values and of error rows for values that
		/// failed to read.
		/// </summary>
		public long CollectKeyValues(string key_path, SystemView view, out List<long> value_uids)
		{ //RegistryCollector.CollectKeyValues
			__count.collectkeyvalues++;
			ValidateView(ref view, false);
			RegPath key = new RegPath(key_path);
			RegPath resolved_key;
			long resolved_uid;
			long key_uid = CollectKey(key, view, out resolved_key, out resolved_uid);
			value_uids = new List<long>();
			CollectValues(resolved_key, resolved_uid, SystemView.Native, value_uids);
			return key_uid;
		}
		// collect registry values by name from the subkeys of the given key
		public long CollectValueForSubkeys(string key_path, string value_name, SystemView view, out List<long> value_uids)
		{ //RegistryCollector.CollectValueForSubkeys
			__count.collectvalue++;
			if (value_name == null) { throw new ArgumentNullException("value_name"); }
			ValidateView(ref view, false);
			RegPath key = new RegPath(key_path);
			value_name = value_name.ToLowerInvariant();
			value_uids = new List<long>();
			RegPath resolved_key;
			long key_uid;
			CollectKey(key, view, out resolved_key, out key_uid);
			Alvovio.Diag.Framework.Win.RegKey os_key = null;
			try {
				// Subkeys are listed from the resolved key but each one is named under the logical
				// path; CollectKey then resolves each child path in turn.
				os_key = RegKey.Open(resolved_key, SystemView.Native);
				if (os_key != null)
				{
					foreach (string sub_key_name in os_key.SubkeyNames)
					{
						RegPath sub_key = new RegPath(key, sub_key_name);
						long sub_key_uid;
						// The out argument replaces sub_key with the resolved path, which the
						// progress name and the open below then use.
						CollectKey(sub_key, view, out sub_key, out sub_key_uid);
						if (this.DisplayProgress == RegistryCollector.ProgressType.Values || this.DisplayProgress == RegistryCollector.ProgressType.All)
						{ //@if
							string progress_name = RegPath.Combine(sub_key.FullPath, value_name);
							Alvovio.Diag.Framework.App.Current.ProgressSubItem.Increment(progress_name, false);
							if (null != ProgressController)
								ProgressController.Increment(progress_name, false);
						} //@end-if
						Alvovio.Diag.Framework.Win.RegKey sub_reg_key = null;
						try {
							sub_reg_key = RegKey.Open(sub_key, SystemView.Native);
							if (sub_reg_key == null) {
								value_uids.Add(CollectValueError(sub_key_uid, value_name, WinError.PathNotFound));
								continue;
							}
							RegValue value = sub_reg_key.GetValue(value_name);
							if (value != null) {
								long value_uid = CollectValueInfo(sub_key_uid, value);
								value_uids.Add(value_uid);
							} else {
								long error_uid = CollectValueError(sub_key_uid, value_name, WinError.FileNotFound);
								value_uids.Add(error_uid);
							}
						} catch (Win32Exception wx) {
							long error_uid = CollectValueError(sub_key_uid, value_name, (WinError)(wx.NativeErrorCode));
							value_uids.Add(error_uid);
						} finally {
							if (sub_reg_key != null) {
								sub_reg_key.Close();
							}
						}
					}
				} else {
					// The parent itself could not be opened, so a single error row stands in for
					// all subkeys.
					long error_uid = CollectValueError(key_uid, value_name, WinError.PathNotFound);
					value_uids.Add(error_uid);
				}
			} catch (Win32Exception wx) {
				long error_uid = CollectValueError(key_uid, value_name, (WinError)(wx.NativeErrorCode));
				value_uids.Add(error_uid);
			} finally {
				if (os_key != null) {
					os_key.Close();
				}
			}
			return key_uid;
		}
		/// <summary>
		/// Stores one value row, or an error row when the key or the value is missing or reading
		/// throws, and returns that row's uid. The key is collected first so that the row has a
		/// parent uid.
		/// </summary>
		public long CollectValue(string key_path, string value_name, SystemView view)
		{ //RegistryCollector.CollectValue
			__count.collectvalue++;
			if (value_name == null) { throw new ArgumentNullException("value_name"); }
			ValidateView(ref view, false);
			RegPath key = new RegPath(key_path);
			value_name = value_name.ToLowerInvariant();
			RegPath resolved_key;
			long key_uid;
			CollectKey(key, view, out resolved_key, out key_uid);
			Alvovio.Diag.Framework.Win.RegKey os_key = null;
			try {
				os_key = RegKey.Open(resolved_key, SystemView.Native);
				if (os_key != null)
				{
					if (DisplayProgress == ProgressType.Values || DisplayProgress == ProgressType.All) { //@if
						string progress_name = RegPath.Combine(resolved_key.FullPath, value_name);
						Alvovio.Diag.Framework.App.Current.ProgressSubItem.Increment(progress_name, false);
						if (null != ProgressController)
							ProgressController.Increment(progress_name, false);
					} //@end-if
					Alvovio.Diag.Framework.Win.RegValue value = os_key.GetValue(value_name);
					if (value != null)
					{
						return CollectValueInfo(key_uid, value);
					} else {
						return CollectValueError(key_uid, value_name, WinError.FileNotFound);
					}
				} else {
					return CollectValueError(key_uid, value_name, WinError.PathNotFound);
				}
			} catch (Win32Exception wx) {
				return CollectValueError(key_uid, value_name, (WinError)(wx.NativeErrorCode));
			} finally {
				if (os_key!=null) { os_key.Close(); }
			}
		}
		/// <summary>
		/// With Both, the key is collected with permissions once per view and the Wow64 uid is
		/// returned; otherwise the uid from the single view is returned.
		/// </summary>
		public long CollectKeyPermissions(string key_path, SystemView view, ScRegKey.CollectType collectType)
		{ //RegistryCollector.CollectKeyPermissions
			long uid;
			if (view == SystemView.Both) {
				uid = CollectKey(key_path, SystemView.Native, collectType, true);
				uid = CollectKey(key_path, SystemView.Wow64, collectType, true);
			} else {
				uid = CollectKey(key_path, view, collectType, true);
			}
			return uid;
		}

		/// <summary>
		/// On a 64-bit OS this rejects any flag outside those of Both, and rejects Both itself
		/// unless allow_both is set. On a 32-bit OS any input, even an invalid one, is replaced
		/// with Native.
		/// </summary>
		private void ValidateView(ref SystemView view, bool allow_both=false)
		{ //RegistryCollector.ValidateView
			if (_is_64bit_os) {
				if (((int)view & ~(int)SystemView.Both) != 0) {
					throw new ArgumentOutOfRangeException("view", "An invalid view was specified.");
				} else if (view == SystemView.Both && !allow_both) {
					throw new ArgumentOutOfRangeException("view", "Cannot specify both views for this function.");
				}
			} else {
				view = SystemView.Native;
			}
		}
		// throws SqlException, Win32Exception
		private int CollectFullKeyContents(RegPath key, long key_uid, SystemView view, bool collect_values, List<long> key_uids, List<long> value_uids)
		{ //RegistryCollector.CollectFullKeyContents
			__count.collectfullkeycontents_a_u_v_b++;
			// A uid of 0 is never added, so the lists hold only uids of stored rows.
			if (key_uids != null && key_uid != 0) { key_uids.Add(key_uid); }
			int retval = 1; // this key
			Alvovio.Diag.Framework.Win.RegKey os_key = null;
			try {
				WinError error;
				if (RegKey.TryOpen(key, view, out os_key, out error))
				{ //@if
					if (os_key != null) { //@if
						// collect the values that exist in this key
						if (collect_values)
						{
							foreach (string value_name in os_key.ValueNames)
							{
								try {
									RegValue value = os_key.GetValue(value_name);
									if (value != null) {
										long value_uid = CollectValueInfo(key_uid, value);
										if (value_uids != null && value_uid != 0) { value_uids.Add(value_uid); }
									}
								} catch (Win32Exception wx) {
									long error_uid = CollectValueError(key_uid, value_name, (WinError)(wx.NativeErrorCode));
									if (value_uids != null && error_uid != 0) { value_uids.Add(error_uid); }
								}
							}
						}
						IEnumerable<string> subkey_names = os_key.SubkeyNames;
						os_key.Close();
						// collect the subkeys
						//
						foreach (string subkey_name in subkey_names)
						{ //@each value
							RegPath subkey = new RegPath(key, subkey_name);
							RegPath resolved_key;
							long resolved_uid;
							CollectKey(subkey, view, out resolved_key, out resolved_uid);
							// Increment count of subkeys found
							retval += CollectFullKeyContents(subkey, resolved_uid, view, collect_values, key_uids, value_uids);
						}
					}
					// This is also reached when TryOpen succeeds with a null handle, so such a key
					// is still marked as fully collected.
					SetKeySubkeysComplete(key_uid);
					if (collect_values) {
						SetKeyValuesComplete(key_uid);
					}
				} else {
					long error_uid = CollectValueError(key_uid, "", error);
					if (value_uids != null && error_uid != 0) { value_uids.Add(error_uid); }
				}
			} catch (Win32Exception wx) {
				long error_uid = CollectValueError(key_uid, "", (WinError)(wx.NativeErrorCode));
				if (value_uids != null && error_uid != 0) { value_uids.Add(error_uid); }
			} finally {
				if (os_key != null) { os_key.Close(); }
			}
			return retval;
		}
		// throws SqlException, Win32Exception
		private int CollectValues(RegPath key, long key_uid, SystemView view, List<long> value_uids)
		{ //RegistryCollector.CollectValues
			__count.collectvalues++;
			int retval = 0;
			Alvovio.Diag.Framework.Win.RegKey os_key = null;
			ICollection<string> value_names = null;
			try {
				os_key = RegKey.Open(key, view);
				if (os_key != null) {
					value_names = os_key.ValueNames;
				}
			} catch (Win32Exception wx) {
				CollectValueError(key_uid, "", (WinError)(wx.NativeErrorCode));
				return 0;
			}
			try {
				if (value_names != null) {
					foreach (string value_name in value_names)
					{ //@each value
						try {
							if (DisplayProgress == ProgressType.Values || DisplayProgress == ProgressType.All) { //@if
								string progress_name = RegPath.Combine(key.FullPath, value_name);
								Alvovio.Diag.Framework.App.Current.ProgressSubItem.Increment(progress_name, false);
								if (null != ProgressController)
									ProgressController.Increment(progress_name, false);
							} //@end-if
							RegValue value = os_key.GetValue(value_name);
							if (value != null) {
								long value_uid = CollectValueInfo(key_uid, value);
								if (value_uids != null && value_uid != 0) { value_uids.Add(value_uid); }
								retval++;
							}
						} catch (Win32Exception wx) {
							long error_uid = CollectValueError(key_uid, value_name, (WinError)(wx.NativeErrorCode));
							if (value_uids != null && error_uid != 0) { value_uids.Add(error_uid); }
						}
					}
				}
			} finally {
				if (os_key != null) { os_key.Close(); }
			}
			SetKeyValuesComplete(key_uid);
			return retval;
		}
		/// <summary>
		/// Central resolver: returns the uid under which this path is stored, and through the outs
		/// the path and uid the key finally resolves to after symlinks are followed. The order
		/// matters: views are mapped first, then the cache and database are checked for an earlier
		/// row, then each ancestor is collected recursively so parent uids exist, and only then is
		/// this key stored as a link or as an ordinary key. For an ordinary key the returned uid
		/// and the resolved uid are the same.
		/// </summary>
		private long CollectKey(RegPath key, SystemView view, out RegPath resolved_key, out long resolved_uid)
		{ //RegistryCollector.CollectKey
			__count.collectkey_a_v_a_u++;
			// A null path yields 0 and null outs, and callers treat 0 as no key.
			if (key == null) { resolved_key = null; resolved_uid = 0; return 0; }

			if (_is_64bit_os) {
				// Both stores the key once per view and returns 0, so the caller gets no single
				// resolved key to follow.
				if (view == SystemView.Both) {
					// Recursive call Both not allowed without resolve params
					CollectKey(key, SystemView.Native, out resolved_key, out resolved_uid);
					CollectKey(key, SystemView.Wow64, out resolved_key, out resolved_uid);
					resolved_key = null; resolved_uid = 0;
					return 0;

				} else if (view == SystemView.Wow64) {
					// A path in the 32-bit view is turned into its native wow6432node location and
					// collected natively; if the mapping throws, the same path is collected in the
					// native view instead.
					try {
						// Rebase may fail, but the native path may still exist
						RegPath native_key = GetNativePath(key);
						return CollectKey(native_key, SystemView.Native, out resolved_key, out resolved_uid);
					} catch (Win32Exception) {
						// This catches a situation where a key can't be located in WOW64, but can be located when logging in as a user
						return CollectKey(key, SystemView.Native, out resolved_key, out resolved_uid);
					}
				}
			}
			// This key needs to be added to the collectors logical key path
			if (DisplayProgress == RegistryCollector.ProgressType.Keys || DisplayProgress == RegistryCollector.ProgressType.All)
			{ //@if
				Alvovio.Diag.Framework.App.Current.ProgressSubItem.Increment(key.FullPath, false);
				if (null != ProgressController)
					ProgressController.Increment(key.FullPath, false);
			} //@end-if

			// special case for collecting a hive root
			if (key.IsHiveRoot) {
				// Hive roots have no parent to collect, and some of them, such as HKCU, are stored
				// as links.
				return CollectHive(key.Hive, out resolved_key, out resolved_uid);
			}

			// see if the key has already been collected
			bool is_symlink = false;
			// Gives the uid of a path stored earlier, taken from the path cache or the database,
			// or 0 if there is none.
			long duplicate_uid = LookupKeyUid(key, out is_symlink);
			if (duplicate_uid != 0) {
				// For a stored link the outs point at its final target; if the target cannot be
				// resolved, they point at the link itself.
				if (is_symlink) {
					// gets the target
					resolved_uid = ResolveFromDatabase(duplicate_uid, out resolved_key);
					if (resolved_uid == 0) {
						resolved_uid = duplicate_uid;
						resolved_key = key;
					}
				} else {
					resolved_uid = duplicate_uid;
					resolved_key = key;
				}
				return duplicate_uid;
			}
			// Rebase the parent key
			RegPath true_parent_key;
			long parent_uid;
			// Ancestors are collected first, recursively up to the hive root, and the key is then
			// rebased onto the parent's resolved path, so a child of a linked parent is stored
			// relative to the link's target.
			CollectKey(key.Parent, SystemView.Native, out true_parent_key, out parent_uid);
			key = key.Rebase(true_parent_key);
			RegPath redir_key = null;
			long wow64_parent_uid = 0;
			string wow64_key_name = null;
			// Picks the uid of the key's parent in the 32-bit view. For a wow6432node path it uses
			// the parent of the logical path and keeps the logical name. It uses zero when the key
			// is subject to redirection, and otherwise the same path's parent in the Wow64 view. A
			// 32-bit OS has only one view, so the native parent is reused.
			if (_is_64bit_os) {
				try {
					// is this key subject to redirection?
					if (GetLogicalPathIfRedirect(key, out redir_key)) {
						// redirected key, 64-bit uids need to be collected
						CollectKey(redir_key.Parent, SystemView.Wow64, out true_parent_key, out wow64_parent_uid);
						wow64_key_name = redir_key.KeyName;
					} else if (IsSubjectToWow64Redirect(key)) {
						wow64_parent_uid = 0;
					} else {
						CollectKey(key.Parent, SystemView.Wow64, out true_parent_key, out wow64_parent_uid);
					}
				} catch (Win32Exception) {
					wow64_parent_uid = 0;
				}
			} else {
				wow64_parent_uid = parent_uid;
			}
			string symlink_target;
			try {
			// A link whose target lies outside the key is stored as a link row pointing at the
			// collected target, and the target becomes the resolved key. A target equal to the key
			// or below it falls through and is stored as an ordinary key; collecting such a target
			// would otherwise come back to this same key through its ancestors.
			if (RegKey.TryGetSymlinkTarget(key, out symlink_target)) {
				RegPath symlink_rp = RegPath.FromNtSyntax(symlink_target);
				if (symlink_rp == null || !key.EqualsOrIsAncestorOf(symlink_rp)) {
					if (symlink_rp != null) {
						// When the link points exactly at this key's wow6432node counterpart, the
						// 32-bit parent is swapped: it is cleared if it equalled the native
						// parent, and otherwise set to the native parent.
						if (redir_key != null && symlink_rp.Equals(redir_key)) {
							if (parent_uid == wow64_parent_uid) {
								wow64_parent_uid = 0;
							} else {
								wow64_parent_uid = parent_uid;
							}
						}
						long symlink_uid = CollectKey(symlink_rp, SystemView.Native, out resolved_key, out resolved_uid);
						return CollectSymlinkInfo(key, wow64_key_name, parent_uid, wow64_parent_uid, symlink_uid, symlink_target);
					} else {
						// NOTE: We found that one of the keys is 'Software' has the name "*** ERROR MESSAGE FROM RUNONCE ***" and has a target "1"
						resolved_key = key;
						// A target that FromNtSyntax cannot parse is stored with link uid 0, and
						// the link itself serves as the resolved key.
						resolved_uid = CollectSymlinkInfo(key, wow64_key_name, parent_uid, wow64_parent_uid, 0, symlink_target);
						return resolved_uid;
					}
				}
			}
			} catch (Win32Exception) {
			}

			// Ordinary keys, keys whose link target could not be read, and links pointing into
			// themselves are all stored from their current contents.
			resolved_key = key;
			resolved_uid = CollectKeyInfo(key, wow64_key_name, parent_uid, wow64_parent_uid);
			return resolved_uid;
		}

		/// <summary>
		/// Replaces old_base with new_base when the key path equals old_base or continues after a
		/// backslash. With old 'software' and new 'software\\wow6432node', 'software\\foo' becomes
		/// 'software\\wow6432node\\foo', while 'softwarex' is left alone and false is returned. The
		/// string comparison is ordinal and case-sensitive.
		/// </summary>
		private bool RebaseKeyIfMatch(string old_base, string new_base, RegPath key, ref RegPath result)
		{ //@$d<type RegPath %, string %, string %, bool %> :
			__count.rebasekeyifmatch++;
			if (key.KeyPath == old_base || key.KeyPath.StartsWith(old_base + "\\")) {
				result = new RegPath(key.Hive, new_base + (key.KeyPath.Substring(old_base.Length)));
				return true;
			}
			return false;
		}
		/// <summary>
		/// Computes the wow6432node location of a logical path for each hive. HKCR inserts the
		/// segment at the front (HKCR\\foo becomes HKCR\\wow6432node\\foo, and the root becomes
		/// HKCR\\wow6432node). HKCU and HKLM redirect only under their software\\classes and
		/// software branches, and HKU only under _classes keys or software\\classes. Returns false
		/// with a null path when the hive or branch has no redirected form.
		/// </summary>
		private bool RedirectKey(RegPath logical_key, out RegPath native_key)
		{ //@$d<type RegPath %, bool %> :
			__count.redirectkey++;
			native_key = null;
			switch(logical_key.Hive) {
				case RegHive.ClassesRoot: // HKCR
					string wow64nodepath = "wow6432node";
					if (logical_key.KeyPath.Length > 0) { wow64nodepath = wow64nodepath + "\\" + logical_key.KeyPath; }
					native_key = new RegPath(RegHive.ClassesRoot, wow64nodepath);
					return true;
				case RegHive.CurrentUser: // HKCU
					return RebaseKeyIfMatch("software\\classes", "software\\classes\\wow6432node", logical_key, ref native_key);
				case RegHive.LocalMachine: // HKLM
					return RebaseKeyIfMatch("software", "software\\wow6432node", logical_key, ref native_key);
				case RegHive.Users:
					// KP is the HKEY_USERS extended path (ie. HKU\.DEFAULT\Software)
					// BS is the base                      (ie. HKU\.DEFAULT)
					// RS is the rest of the extended path (ie. \Software)
					if (logical_key.KeyPath.Length > 0) {
						string rs, bs;
						// The out part may come back null and is then treated as empty before the
						// pieces are joined.
						rs = logical_key.KeyPath.BisectAt('\\', out bs);
						if (bs == null) { bs = ""; }
						if (rs.EndsWith("_classes")) { // HKEY_Users subkeys are <SID>_class
							native_key = new RegPath(RegHive.Users, rs + "\\wow6432node" + bs);
							return true;
						}
						return RebaseKeyIfMatch("\\software\\classes", rs + "\\software\\classes\\wow6432node", new RegPath(RegHive.Users, bs), ref native_key);
					}
					return false;
			}
			return false;
		}
		// throws SqlException, Win32Exception
		private RegPath GetNativePath(RegPath logical_key)
		{ // RegistryCollector.GetNativePath
			__count.getnativepath++;
			if (logical_key == null) { return null; }
			if (logical_key.IsHiveRoot) { return logical_key; }
			RegPath native_key;
			if (RedirectKey(logical_key, out native_key)) {
				RegKey.KeyCompareResult compare = RegKey.CompareKeys(logical_key, SystemView.Native, logical_key, SystemView.Wow64);
				switch (compare) {
					case RegKey.KeyCompareResult.Affected:
						return logical_key;
					case RegKey.KeyCompareResult.ChildAffected:
						{
							RegPath parent = GetNativePath(logical_key.Parent);
							if (parent == null) { return null; }
							return logical_key.Rebase(parent);
						}
				}
				return native_key;
			}
			return logical_key;
		}
		// throws SqlException
		private long CollectHive(RegHive hive, out RegPath resolved_key, out long resolved_uid)
		{
			__count.collecthive++;
			switch(hive) {
				case RegHive.ClassesRoot: // HKCR
				case RegHive.LocalMachine: // HKLM
				case RegHive.Users: // HKU
					resolved_key = new RegPath(hive); resolved_uid = CollectKeyInfo(resolved_key, null, 0, 0);
					return resolved_uid;
				case RegHive.CurrentConfig: // HKCC
					return CollectHiveSymlink(hive, "\\registry\\machine\\system\\currentcontrolset\\hardware profiles\\current", out resolved_key, out resolved_uid);
				case RegHive.CurrentUser: // HKCU
					string current_user_key = this.GetCurrentUserKey();
					if (current_user_key != null) {
						string target = "\\registry\\user\\" + current_user_key;
						return CollectHiveSymlink(hive, target, out resolved_key, out resolved_uid);
					} else {
						resolved_key = new RegPath(hive); resolved_uid = CollectKeyInfo(resolved_key, null, 0, 0);
						return resolved_uid;
					}
				default:
					throw new ArgumentException("Invalid hive");
			}
		}
		// throws SqlException
		private long CollectHiveSymlink(RegHive hive, string target, out RegPath resolved_key, out long resolved_uid)
		{
			__count.collecthivesymlink++;
			RegPath target_rp = RegPath.FromNtSyntax(target);
			if (target_rp == null) { throw new ArgumentException(target + " is not a valid symlink", "target"); }
			CollectKey(target_rp, SystemView.Native, out resolved_key, out resolved_uid);
			return CollectSymlinkInfo(new RegPath(hive), null, 0, 0, resolved_uid, target);
		}
		private string GetCurrentUserKey()
		{ //RegistryCollector.GetCurrentUserKey
			__count.getcurrentuserkey++;
			if (_current_user_key != null) {
				return _current_user_key;
			}
			//
			// Diag used the way it was originally tested, looking at sessions and
			// trying to find if a key is opened in HKU
			//
			Alvovio.Diag.Framework.Win.RegKey os_key = null;
			Alvovio.Diag.Framework.Win.RegKey os_key1 = null;
			Alvovio.Diag.Framework.Win.RegKey hku_key = null;
			string hku_subkey = null;
			try {
				os_key1 = RegKey.Open(RegHive.Users, SystemView.Native);
				hku_key = RegKey.Open(RegHive.CurrentUser, SystemView.Native);
				foreach (string subkey_name in os_key1.SubkeyNames)
				{
					os_key = os_key1.OpenSubkey(subkey_name);
					if (os_key != null) {
						if (os_key.IsIdenticalTo(hku_key)) {
							hku_subkey = subkey_name;
						}
						os_key.Close();
					}
					if (hku_subkey != null) { break; }
				}
				if (hku_subkey != null) {
					_current_user_key = hku_subkey;
					return hku_subkey.ToLowerInvariant();
				} else {
					return null;
				}
			} catch (Win32Exception) {
				return null;
			} finally {
				if (os_key != null) { os_key.Close(); }
			}
		}
		// throws SqlException
		private bool GetLogicalPathIfRedirect(RegPath resolved_key, out RegPath wow64_key)
		{
			__count.getlogicalpathifredirect++;
			if (resolved_key == null) { wow64_key = null; return false; }
			int index = (resolved_key.KeyPath + "\\").IndexOf("\\wow6432node\\");
			if (index != -1) {
				wow64_key = new RegPath(resolved_key.Hive, resolved_key.KeyPath.Substring(0, index) + resolved_key.KeyPath.Substring(index+12));
				RegKey.KeyCompareResult compare = RegKey.CompareKeys(resolved_key, SystemView.Native, wow64_key, SystemView.Wow64);
				if (compare == RegKey.KeyCompareResult.Affected) {
					return true;
				} else if (compare == RegKey.KeyCompareResult.ChildAffected) {
					RegPath parent = resolved_key.Parent;
					if (GetLogicalPathIfRedirect(parent, out wow64_key)) {
						wow64_key = resolved_key.Rebase(wow64_key);
						return true;
					}
				}
			}
			wow64_key = null;
			return false;
		}
		// throws Win32Exception
		private bool IsSubjectToWow64Redirect(RegPath key)
		{ //RegistryCollector.IsSubjectToWowRedirect
			__count.issubjecttowow64redirect++;
			RegKey.KeyCompareResult compare;
			if (!RegKey.TryCompareKeys(key, SystemView.Native, key, SystemView.Wow64, out compare)) {
				// the key in one of the hives does not exist, so treat it as subject
				return true;
			}
			if (compare == RegKey.KeyCompareResult.Affected) {
				return false;
			} else if (compare == RegKey.KeyCompareResult.ChildAffected) {
				return IsSubjectToWow64Redirect(key.Parent);
			} else {
				return true;
			}
		}
		private bool IsReflectedInClassesRoot(RegHive hive, string key_name, out string classes_root_name)
		{ //@$d<type RegHive %, string %, out string %, bool %> :
			classes_root_name = "";
			return false;
		}
		private long CollectMergeLink(RegHive hive, string key_path, out string resolved_path, out long resolved_uid)
		{
			resolved_path = ""; resolved_uid = 0; return 0;
		}
		// throws SqlException
		private long CollectSymlinkInfo(RegPath path, string wow64_name, long parent_uid, long wow64_parent_uid, long link_uid, string symlink)
		{ //RegistryCollector.CollectSymlinkInfo
			__count.collectsymlinkinfo++;
			DateTime modified;
			try {
				modified = RegKey.GetSymlinkModifiedTime(path);
			} catch (Win32Exception) { modified = DateTime.MinValue; }
			StRegKey st = new StRegKey(path, modified, parent_uid, wow64_parent_uid, link_uid, wow64_name, symlink, RegLinkType.Symlink, false, false);
			st.Store(Db);
			return st.UID;
		}
		private long GenerateUid(long key_uid, string value_name)
		{ //RegistryCollector.GenerateUid
			__count.generateuid_u_s++;
			System.Security.Cryptography.SHA1CryptoServiceProvider cryptoServiceProvider = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			byte[] byteContents = System.Text.Encoding.Default.GetBytes(value_name);
			byte[] hashedBytes = cryptoServiceProvider.ComputeHash(byteContents);
			long uid = System.BitConverter.ToInt64(hashedBytes, 0);
			uid = uid ^ key_uid;
			if (uid == 0) {
				return 1;
			}
			return uid;
		}
		// throws SqlException
		private bool SetKeyValuesComplete(long uid)
		{ //RegistryCollector.SetKeyValuesComplete
			__count.setkeyvaluescomplete++;
			Sql<RegistryKeyTbl> sql = new Sql<RegistryKeyTbl>(Db);
			sql.AddField(RegistryKeyTbl.AllValuesCollected_LTHD, true);
			sql.Where.And<long>(RegistryKeyTbl.UID_LTH, SqlWhere.Operator.EqualTo, uid);
			try {
				sql.Update(DbException.Throw.Always);
				return true;
			} catch (DbException) {
				return false;
			}
		}
		// throws SqlException
		private bool SetKeySubkeysComplete(long uid)
		{ //RegistryCollector.SetKeySubkeysComplete
			__count.setkeysubkeyscomplete++;
			Sql<RegistryKeyTbl> sql = new Sql<RegistryKeyTbl>(Db);
			sql.AddField(RegistryKeyTbl.AllSubkeysCollected_LTHD, true);
			sql.Where.And<long>(RegistryKeyTbl.UID_LTH, SqlWhere.Operator.EqualTo, uid);
			try {
				sql.Update(DbException.Throw.Always);
				return true;
			} catch (DbException) {
				return false;
			}
		}
		// throws Win32Exception, SqlException
		private long CollectKeyInfo(RegPath path, string wow64_name, long parent_uid, long wow64_parent_uid)
		{ //RegistryCollector.CollectKeyInfo
			__count.collectkeyinfo++;
			StRegKey st = null;
			try {
				RegKey os_key; WinError error;
				if (RegKey.TryOpen(path, SystemView.Native, out os_key, out error)) {
					// The handle is disposed as soon as the row is built; a using statement
					// accepts a null handle.
					using (os_key) {
						if (os_key == null) {
							// missing or negated link
							st = new StRegKey(path, parent_uid, wow64_parent_uid, wow64_name, WinError.FileNotFound);
						} else {
							st = new StRegKey(os_key, parent_uid, wow64_parent_uid, wow64_name);
						}
					}
				} else {
					// error found opening key
					st = new StRegKey(path, parent_uid, wow64_parent_uid, wow64_name, error);
				}
			} catch (Win32Exception wx) {
				st = new StRegKey(path, parent_uid, wow64_parent_uid, wow64_name, (WinError)(wx.NativeErrorCode));
			}
			st.Store(Db);

			// Each key stored here is cached, so a later CollectKey for the same path returns at
			// the duplicate check without querying the database.
			cache_collected_key_uids[path] = new Pair<long, bool>(st.UID, false);

			return st.UID;
		}
		// throws SqlException
		private long CollectValueInfo(long key_uid, RegValue value)
		{ //RegistryCollector.CollectValueInfo
			__count.collectvalueinfo++;
			StRegValue st = new StRegValue(value, key_uid);
			st.Store(Db);
			return st.UID;
		}
		// throws SqlException
		private long CollectValueError(long key_uid, string value_name, WinError error_code)
		{ //RegistryCollector.CollectValueError
			StRegValue st = new StRegValue(value_name, key_uid, error_code);
			st.Store(Db);
			return st.UID;
		}
		// throws SqlException
		private RegPath GetKeyAddressFromDatabase(long uid, out bool is_symlink)
		{ //RegistryCollector.GetKeyAddressFromDatabase
			__count.getkeyaddressfromdatabase++;
			return StRegKey.LookupPath(Db, uid, out is_symlink);
		}

		private long LookupKeyUid(RegPath key, out bool is_symlink)
		{ //RegistryCollector.LookupKeyUid
			__count.lookupkeyuid++;
			db_count++;
			Pair<long, bool> info = cache_collected_key_uids[key];
			if (info != null) {
				db_hits++; db_cache_hits++;
				is_symlink = info.second;
				return info.first;
			}

			// the hash may collide with another key, so successive uid values are probed
			long uid = key.Hash;
			while (true)
			{ //@loop
				RegPath lookup_path = GetKeyAddressFromDatabase(uid, out is_symlink);
				if (lookup_path == null) { return 0; }
				if (lookup_path.Hive == key.Hive && lookup_path.KeyPath == key.KeyPath)
				{ //@if
					db_hits++;
					cache_collected_key_uids[key] = new Pair<long,bool>(uid, is_symlink);
					return uid;
				} //@end-if
				// try the next uid value
				++uid;
			} //@end-loop
		}
		// throws SqlException
		private long ResolveFromDatabase(long uid, out RegPath resolved_key)
		{ //RegistryCollector.ResolveFromDatabase
			__count.resolvefromdatabase++;
			count_ResolveFromDatabase++;
			// check the cache for information about this uid
			Pair<RegPath, long> info = cache_resolved_symlinks[uid];
			if (info != null) {
				count_ResolveFromDatabase_cache_hit++;
				resolved_key = info.first;
				return info.second;
			}

			count_ResolveFromDatabase_get++;

			resolved_key = null;
			long last_uid = uid;
			StRegKey st = StRegKey.Lookup(Db, uid);
			while (st != null)
			{
				resolved_key = st.Path;
				if (!st.IsValidLink()) {
					// cache the resolved path and uid
					cache_resolved_symlinks[uid] = new Pair<RegPath,long>(resolved_key, last_uid);
					return last_uid;
				}
				last_uid = st.LinkUID;
				count_ResolveFromDatabase_get++;
				st = StRegKey.Lookup(Db, last_uid);
			}
			// something went wrong, the target should always be found
			return last_uid;
		}
		/// <summary>
		/// Shows this instance's lookup and resolve statistics; unlike __count.ShowStats, these
		/// counters belong to a single collector.
		/// </summary>
		internal void ShowStats()
		{
			string title = "Statistics:\n";
			title += "  Lookup key by UID: " + db_hits + " of " + db_count + " (" + db_cache_hits + " cache hits)\n";
			title += "  Resolve key from database: " + count_ResolveFromDatabase + " calls, " + count_ResolveFromDatabase_get + " queries (" + count_ResolveFromDatabase_cache_hit + " cache hits)\n";
			Alvovio.Diag.Framework.SdMessageBox.Show(title);
		}

		// Db must not be null
		public Alvovio.Diag.Framework.Db Db
		{
			get;
			private set;
		}
	}
}
