using System;
using System.Collections.Generic;
using System.Data;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using RegValue = Alvovio.Diag.Framework.Win.RegValue;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
	// A symlink or a mergelink that constitutes a hacker-defeating redirection
	// of a registry key to another registry key elsewhere.
	public enum RegLinkType
	{
		None		= 0,
		Symlink		= 1,
		Mergelink	= 2
	}	// public enum RegLinkType


	// StRegValue extension class.
	public static class StRegValueExtension
	{
		public static bool IsPresent(this StRegValue value)
		{
			return value != null && value.Exists;
		}
	}

	// Snapshot registry value item.
	public class StRegValue
	{
		public static bool IsPresent(StRegValue value)
		{
			return StRegValueExtension.IsPresent(value);
		}

		#region construction and internals

		// Creates an instance from a registry value read off the registry. In this case,
		// we have the raw data as well as the value object.
		internal StRegValue(RegValue value, long parent_uid)
		{
			if (value == null)	// avoid false warnings.
				throw new ArgumentNullException("value");
			// A parent UID of 0 is rejected because 0 marks an invalid UID in every lookup.
			if (parent_uid == 0L)
				throw new ArgumentOutOfRangeException("parent_uid", parent_uid, "Invalid registry value UID.");

			// Store snapshot data.
			m_value = value;
			m_data = value.Data;
			ParentUID = parent_uid;
			Name = value.Name;
			Type = value.Kind;
			Value = value.ToString();
			ExpandedValue = value.ExpandedValue;
			// When no expanded form is given, the plain string form is stored so ExpandedValue is
			// never null.
			if (ExpandedValue == null)
				ExpandedValue = Value;

			// Store other properties.
			Exists = true;
			Error = WinError.Success;
			// UID is the parent UID XORed with the name's string hash, so it is only as stable as
			// string.GetHashCode; two names whose hashes collide under one parent give the same
			// UID.
			UID = parent_uid ^ Name.GetHashCode();
		}	// internal StRegValue(RegValue, long)

		// Creates an instance of StRegValue that represents a registry value that
		// does not exist.
		internal StRegValue(string name, long parent_uid, WinError error)
		{
			// A null name is stored as empty, which Name then reports as the default value.
			if (name == null)
				name = "";
			if (parent_uid == 0L)
				throw new ArgumentOutOfRangeException("parent_uid", parent_uid, "Invalid registry value UID.");

			// Store snapshot data.
			m_value = null;
			m_data = null;
			ParentUID = parent_uid;
			Name = name;
			Type = RegValueKind.Invalid;
			Value = ExpandedValue = "";

			// Store other properties.
			Exists = false;
			Error = error;
			// The empty name of a missing default value hashes the stored "" after Name maps it,
			// so this uses "(Default)", matching the UID a present default value gets from its
			// name.
			UID = parent_uid ^ Name.GetHashCode();
		}	// internal StRegValue(string, long, WinError)

		// Creates an instance from database row data.
		private StRegValue(DataRow row)
		{
			UID = SdConvert.ChangeType<long>(row[0], 0);
			ParentUID = SdConvert.ChangeType<long>(row[1], 0);
			Name = row[2].ToString();
			Type = (RegValueKind)SdConvert.ChangeType<int>(row[3], 0);
			Value = row[4].ToString();
			ExpandedValue = row[5].ToString();
			Exists = SdConvert.ChangeType<bool>(row[6], false);
			Error = (WinError)SdConvert.ChangeType<int>(row[7], 0);
			// Raw data is read only for existing values; missing ones keep m_data null, so
			// GetValue returns null and the typed accessors fall back to their defaults.
			if (Exists)
				m_data = (byte[])row[8];
		}	// private StRegValue(DataRow)

		// Stores snapshot into database.
		internal void Store(Db db)
		{
			if (db == null)
				throw new ArgumentNullException("db");
			var sql = new Sql<RegistryValueTbl>(db);
			sql.AddField(RegistryValueTbl.UID_LTH, UID);
			sql.AddField(RegistryValueTbl.ParentKey_LTH, ParentUID);
			sql.AddField(RegistryValueTbl.Name_LTH, Name);
			sql.AddField(RegistryValueTbl.Type_LTH, (int)Type);
			sql.AddField(RegistryValueTbl.TypeName_LTH, TypeName);
			sql.AddField(RegistryValueTbl.Value_LTH, Value);
			sql.AddField(RegistryValueTbl.ExpandedValue_LTH, ExpandedValue);
			sql.AddField(RegistryValueTbl.Exists_LTHD, Exists);
			sql.AddField(RegistryValueTbl.Error_LTHD, (int)Error);
			// Missing values carry no raw data, so the data column is left out of the insert
			// rather than written as null.
			if (m_data != null)
				sql.AddField(RegistryValueTbl.Data_LTH, m_data);
			sql.Insert(DbException.Throw.Yes);
		}	// internal void Store(Db)

		// Deletes the specified registry value snapshot if it exists.
		public static void DeleteByFullPath(Db db, string fullPath, SystemView view = SystemView.ThirtyTwo)
		{
			if (string.IsNullOrEmpty(fullPath))
				return;

			// The last path segment is taken as the value name and the rest as the key path, so
			// "A\B\C" deletes value "C" under key "A\B".
			var path = new RegPath(System.IO.Path.GetDirectoryName(fullPath));
			var name = System.IO.Path.GetFileName(fullPath);

			// View is treated as flags; when both bits are set the value is deleted from the
			// 32-bit and the 64-bit view in turn.
			if ((view & SystemView.ThirtyTwo) == SystemView.ThirtyTwo)
				DeleteByPath(db, path, name, SystemView.ThirtyTwo);
			if ((view & SystemView.SixtyFour) == SystemView.SixtyFour)
				DeleteByPath(db, path, name, SystemView.SixtyFour);
		}

		public static void DeleteByPath(Db db, RegPath path, string name,
			SystemView view = SystemView.ThirtyTwo)
		{
			StRegValue value = LookupByPath(db, path, name, view);
			if (value != null)
				value.Delete(db);
		}

		#endregion	// construction and internals

		#region static members
		// Looks up specified item by UID.
		public static StRegValue Lookup(Db db, long uid)
		{
			if (uid == 0L)
				throw new ArgumentOutOfRangeException("uid", uid, "Invalid RegistryValue UID.");
			return LookupSingleItem(db,
				new SqlWhere().And(RegistryValueTbl.UID_LTH, SqlWhere.Operator.eq, uid));
		}	// public static StRegValue Lookup(long)

		public static bool TryLookup(Db db, long uid, out StRegValue regValue)
		{
			if (uid == 0L)
			{
				regValue = null;
				return false;
			}
			try
			{
				regValue = LookupSingleItem(db,
					new SqlWhere().And(RegistryValueTbl.UID_LTH, SqlWhere.Operator.eq, uid));
				// A row found for a missing value still returns false, but regValue is left set to
				// that row.
				return regValue.IsPresent();
			}
			catch
			{
				regValue = null;
				return false;
			}
		}


		public static StRegValue LookupByName(Db db, long key_uid, string value_name)
		{
			if (key_uid == 0L)
				throw new ArgumentOutOfRangeException("uid", key_uid, "Invalid RegistryKey UID.");
			var where = new SqlWhere();
			where.And(RegistryValueTbl.ParentKey_LTH, SqlWhere.Operator.eq, key_uid);
			where.And(RegistryValueTbl.Name_LTH, SqlWhere.Operator.like, value_name);
			return LookupSingleItem(db, where);
		}	// public static StRegValue LookupByName(long, string)

		// Looks up a registry value given its registry key full path.
		public static StRegValue LookupByPath(Db db, string full_path_to_key, string value_name,
			SystemView view = SystemView.ThirtyTwo)
		{
			StRegKey parent_key = StRegKey.LookupByPath(db, full_path_to_key, view);
			if (parent_key == null)
				return null;
			return parent_key.GetValue(value_name);
		}	// public static StRegValue LookupByPath(string, string)

		public static StRegValue LookupByPath(Db db, RegPath path_to_key, string value_name,
			SystemView view = SystemView.ThirtyTwo)
		{
			StRegKey parent_key = StRegKey.LookupByPath(db, path_to_key, view);
			if (parent_key == null)
				return null;
			return parent_key.GetValue(value_name);
		}	// public static StRegValue LookupByPath(RegPath, string)

		// Looks up all registry values belonging to the specified registry key.
		public static ICollection<StRegValue> LookupAllByKey(Db db, long key_uid)
		{
			if (key_uid == 0L)
				throw new ArgumentOutOfRangeException("key_uid", key_uid, "Invalid registry key UID.");
			return LookupItems(db,
				new SqlWhere().And(RegistryValueTbl.ParentKey_LTH, SqlWhere.Operator.eq, key_uid));
		}	// public static ICollection<StRegValue> LookupAllByKey(long)

		public static ICollection<StRegValue> LookupAllByPath(Db db, string full_path_to_key,
			SystemView view = SystemView.ThirtyTwo)
		{
			// Get the parent key.
			StRegKey parent_key = StRegKey.LookupByPath(db, full_path_to_key, view);
			if (parent_key == null)
				return new List<StRegValue>();

			// Retrieve the values.
			return parent_key.GetValues();
		}	// public static ICollection<StRegValue> LookupAllByPath(string)

		public static ICollection<StRegValue> LookupAllByPath(Db db, RegPath path_to_key,
			SystemView view = SystemView.ThirtyTwo)
		{
			StRegKey parent_key = StRegKey.LookupByPath(db, path_to_key, view);
			if (parent_key == null)
				return new List<StRegValue>();

			// Retrieve the values.
			return parent_key.GetValues();
		}	// public static ICollection<StRegValue> LookupAllByPath(RegPath)

		// Looks up registry keys and values in database by comparing with the specified filer.
		public static ICollection<StRegValue> LookupWithConditions(Db db, SqlWhere filter,
			out Dictionary<long, StRegKey> parent_keys)
		{
			// Store off the associated parent keys as a look-up dictionary.
			parent_keys = new Dictionary<long, StRegKey>();
			// Later keys with the same UID overwrite earlier ones in the dictionary.
			foreach (StRegKey key in StRegKey.LookupParentKeys(db, filter))
				parent_keys[key.UID] = key;

			// Retrieve items.
			return LookupItems(db, filter);
		}	// public static ICollection<StRegValue> LookupWithConditions(Db, SqlWhere, out Dictionary<long, StRegKey>)

		public static StRegValue CollectValueOf(Db db, string keyPath, string valueName, SystemView view)
		{
			var collector = new RegistryCollector(db);
			// The value is collected into the database first and then read back by the UID the
			// collector returns.
			return Lookup(db, collector.CollectValue(keyPath, valueName, view));
		}

		#endregion	// static members

		#region internal static members
		/// <summary>
		/// Column order must match the row indexes the DataRow constructor reads, 0 through 8.
		/// </summary>
		static Field[] columns = new Field[]
		{
			RegistryValueTbl.UID_LTH,
			RegistryValueTbl.ParentKey_LTH,
			RegistryValueTbl.Name_LTH,
			RegistryValueTbl.Type_LTH,
			RegistryValueTbl.Value_LTH,
			RegistryValueTbl.ExpandedValue_LTH,
			RegistryValueTbl.Exists_LTHD,
			RegistryValueTbl.Error_LTHD,
			RegistryValueTbl.Data_LTH
		};

		// Looks up selected values.
		private static StRegValue LookupSingleItem(Db db, SqlWhere clause)
		{
			if (db == null)
				throw new ArgumentNullException("db");
			var sql = new Sql<RegistryValueTbl>(db);
			sql.AddFields(columns);
			sql.Where = clause;
			// Database errors are not thrown here; with no rows the method returns null.
			DataTable result = sql.ExecuteRows(DbException.Throw.No);
			if (result.Rows.Count > 0)
			{
				return new StRegValue(result.Rows[0]);
			}
			return null;
		}	// private static StRegValue LookupSingleItem(Db, SqlWhere)

		// Looks up selected values.
		private static ICollection<StRegValue> LookupItems(Db db, SqlWhere clause)
		{
			if (db == null)
				throw new ArgumentNullException("db");
			var items = new List<StRegValue>();
			var sql = new Sql<RegistryValueTbl>(db);
			sql.AddFields(columns);
			sql.Where = clause;
			DataTable result = sql.ExecuteRows(DbException.Throw.No);
			foreach (DataRow row in result.Rows)
				items.Add(new StRegValue(row));
			return items;
		}	// private static ICollection<StRegValue> LookupItems(Db, SqlWhere)

		public static ICollection<StRegValue> LookupItemsInGroup(Db db, List<string> Groups)
		{

			var items = new List<StRegValue>();
			try
			{
				if (db == null)
					throw new ArgumentNullException("db");
				var sql = new Sql<SdGroupsTbl>(db);
				sql.AddFields(new Field[] { SdGroupsTbl.ItemUID_LTH });
				// Only group rows of item type 3 are selected here.
				sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.eq, 3);
				System.Text.StringBuilder temp = new System.Text.StringBuilder();
				foreach (var item in Groups)
				{
					// Each group name is quoted and its single quotes doubled, so "a'b" becomes
					// 'a''b'; a null entry becomes ''.
					temp.AppendFormat("'{0}',", (item ?? "").Replace("'", "''"));
				}
				// Appending an empty literal closes the trailing comma and keeps the IN list valid
				// when Groups is empty.
				temp.Append("''");

				sql.Where.And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.ins_, temp.ToString());
				DataTable result = sql.ExecuteRows(DbException.Throw.No);


				foreach (DataRow row in result.Rows)
				{
					// Each group row gives one item UID; Lookup throws on a UID of 0, and any
					// exception ends the loop, is logged, and returns the items gathered so far.
					long uid = long.Parse(row[0].ToString());
					StRegValue item = Lookup(db, uid);
					// Lookup may return null when no row matches, so the list can contain null
					// entries.
					items.Add(item);
				}

			}
			catch (Exception ex)
			{
				DebugLog.Current.Write(DebugLog.EntryType.Error, ex.Message);
			}
			return items;
		}

		#endregion	// internal static members


		// Deletes the specified registry values using its unique ID number.
		public void Delete(Db db)
		{
			if (db == null)
				throw new ArgumentNullException("db");
			var sql = new Sql<RegistryValueTbl>(db);
			// The same column list is added to the delete; rows are chosen only by UID.
			sql.AddFields(columns);
			sql.Where = new SqlWhere().And(RegistryValueTbl.UID_LTH, SqlWhere.Operator.eq, UID);
			sql.Delete(DbException.Throw.Yes);
		}	// public void Delete(Db)

		#region error state

		public bool IsErrorNotPresent()
		{
			// Both path-not-found and file-not-found mean the value or its key was absent, not
			// that reading failed.
			if (Error == WinError.PathNotFound || Error == WinError.FileNotFound)
				return true;
			return false;
		}	// public bool IsErrorNotPresent

		#endregion	// error state

		#region properties
		public long UID	{ get; private set; }
		public long ParentUID { get; private set; }
		string _Name;
		public string Name
		{
			// An empty or null name stands for the key's default value and is shown as
			// "(Default)".
			get
			{
				if (!string.IsNullOrEmpty(_Name))
					return _Name;
				else
					return "(Default)";
			}
			private set
			{
				_Name = value;
			}
		}	// public string Name
		public RegValueKind Type { get; private set; }

		/// <summary>
		/// the API name of the value type is returned by TypeName
		/// </summary>
		public string TypeName
		{
			get
			{
				// Type names are taken from StRegEnum so the stored TypeName column matches the
				// API spelling.
				return StRegEnum.GetApiName(Type);
			}

		}	// public string TypeName

		// The value, which may refer to unexpanded variables. This means that the value is a string
		// representationo of the raw data.
		public string Value { get; private set; }

		// The value, which has been expanded from its unexpanded form.
		public string ExpandedValue { get; private set; }

		// Whether the value exists.
		public bool Exists { get; private set; }

		// WinError code if error occured.
		public WinError Error { get; private set; }

		// Cloned raw data. Note that you may return null even though value item exists.
		public byte[] Data
		{
			get
			{
				// A copy is returned so callers cannot change the cached raw data.
				if (m_data != null)
					return (byte[])m_data.Clone();
				return null;
			}
		}	// public byte[] Data

		// The following are a set of common accessor methods to data within the value item.
		//	Note that these use the cached value object and return a default when there is no data.
		public DateTime FiletimeValue
		{
			get
			{
				// GetValue is called first to build m_value from the raw data on demand; the
				// accessors then read the cached m_value.
				RegValue value = GetValue();
				if (value == null)
					return DateTime.MinValue;
				return m_value.FiletimeValue;
			}
		}	// public DateTime FiletimeValue

		public bool BoolValue
		{
			get
			{
				RegValue value = GetValue();
				return value != null && m_value.BoolValue;
			}
		}	// public bool BoolValue

		public int IntValue
		{
			get
			{
				RegValue value = GetValue();
				if (value == null)
					return 0;
				return m_value.IntValue;
			}
		}	// public int IntValue

		public uint DwordValue
		{
			get
			{
				RegValue value = GetValue();
				if (value == null)
					return 0;
				return m_value.DwordValue;
			}
		}	// public uint DwordValue
		public long LongValue
		{
			get
			{
				RegValue value = GetValue();
				if (value == null)
					return 0L;
				return m_value.LongValue;
			}
		}	// public long LongValue

		public ulong QwordValue
		{
			get
			{
				RegValue value = GetValue();
				if (value == null)
					return 0UL;
				return m_value.QwordValue;
			}
		}	// public ulong QwordValue

		public string[] MultiString
		{
			get
			{
				RegValue value = GetValue();
				if (value == null)
					return null;
				return m_value.StringValues;
			}
		}

		#endregion	// properties

		#region content access
		// Raw data of the value.
		byte[] m_data;

		// Property accessors use this to cache value data.
		RegValue m_value;

		// Retrieves this instance's value content.
		public RegValue GetValue()
		{
			// Rows loaded from the database hold only raw data; the RegValue is built once here
			// and cached for later calls.
			if (m_value == null && m_data != null)
				m_value = RegValue.MakeInstance(m_data, Type, Name, ExpandedValue);
			return m_value;
		}	// public RegValue GetValue()

		#endregion	// content access

	}	// public class StRegValue
}	// namespace Alvovio.Diag.Os
