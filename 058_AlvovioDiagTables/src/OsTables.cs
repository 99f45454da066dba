/*
 * Declares database table schemas and row types for operating-system diagnostic data, plus data
 * holders for facts such as installed .NET versions, memory figures and page files. Each Table
 * subclass pairs a constant table name with a Fields enum whose FieldEnum attributes give column
 * types and indexes, and its static Field properties build column references for query building.
 * TableRow subclasses bind their properties to those columns through FieldProperty attributes, so
 * framework lookups such as LookupList return typed rows. OsVarTbl.Get builds a Sql query that
 * selects Value_LTH filtered by name and numeric variable type, and the ifNotFound overloads wrap
 * it so that any exception becomes a caller-chosen default. The DbVarClass subclasses expose a Dll
 * name and settable properties, and DotNet adds version parsing and comparison over its
 * VersionList.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Holds name/value rows tagged with a numeric variable type; Name_LTH, TypeI and ViewI carry
    /// FieldIndex.Normal, so the name-and-type filter used by Get runs on indexed columns.
    /// </summary>
    public class OsVarTbl : Alvovio.Diag.Framework.Table
	{

		#region Constructor
		/// <summary>
		/// Used as the table name in every Field built below and returned by the static ToString,
		/// so changing it changes every column reference this class produces.
		/// </summary>
		const string _tableName = "OsVarTbl";

		/// <summary>
		/// Gives callers the table name from the type itself, without needing an instance.
		/// </summary>
		public static new string ToString() { return _tableName; }

		/// <summary>
		/// Each member names one column; its FieldEnum attribute supplies the column type and,
		/// where a FieldIndex is given, whether the column is indexed.
		/// </summary>
		public enum Fields
		{
			[FieldEnum(FieldType.VarChar, FieldIndex.Normal)]
			Name_LTH,

			[FieldEnum(FieldType.VarChar)]
			Value_LTH,

			[FieldEnum(FieldType.Int, FieldIndex.Normal)]
			TypeI,

			[FieldEnum(FieldType.VarChar, FieldIndex.None)]
			Type_LTHD,

			[FieldEnum(FieldType.Int, FieldIndex.Normal)]
			ViewI,

			[FieldEnum(FieldType.VarChar, FieldIndex.None)]
			ViewStr
		}

		public Fields Columns { get; private set; }

		/// <summary>
		/// Each getter builds a new Field on every access from this table's name and the enum
		/// member, so callers never share one Field object.
		/// </summary>
		public static Field Name_LTH { get { return new Field(_tableName, Fields.Name_LTH); } }
		public static Field Value_LTH { get { return new Field(_tableName, Fields.Value_LTH); } }
		public static Field TypeI { get { return new Field(_tableName, Fields.TypeI); } }
		public static Field Type_LTHD { get { return new Field(_tableName, Fields.Type_LTHD); } }
		public static Field ViewI { get { return new Field(_tableName, Fields.ViewI); } }
		public static Field ViewStr { get { return new Field(_tableName, Fields.ViewStr); } }
		#endregion

		/// <summary>
		/// Only the first seven names get distinct values, 0 through 6; every later name is an
		/// alias equal to one of them, so ENV, EnvVar, Environment, Env and Process all cast to 2,
		/// the value of Dos_Process. Because aliases share values, Enum.ToString on any of them may
		/// return any of the equal names, so store and compare the number, not the name.
		/// </summary>
		public enum VarType
		{
			Dos_Machine, Dos_User, Dos_Process, WindowFolders, UserName, UserObjectName, ComputerName,
			// the environment targets the Linux collector names
			System = Dos_Machine, User = Dos_User, Process = Dos_Process,
			// the Windows collectors' names (042)
			ENV = Dos_Process, SYSTEM = Dos_Machine, SPECIAL_FOLDER = WindowFolders, USER_OBJECT_NAME = UserObjectName,
			EnvVar = Dos_Process, Environment = Dos_Process, // 038's reports
			// EPClient reads the Windows folder CommonApplicationData
			PROGRAM_DATA_DIR = WindowFolders,
			Env = Dos_Process, // EPConsole reads COMPUTERNAME; Syvenor's folder map: an environment variable
			// Syvenor's folder map: a Windows folder
			Folders = WindowFolders
		}

		/// <summary>
		/// Builds a single-column select of Value_LTH filtered by Name_LTH and by the integer value
		/// of type, and hands conversion of the scalar result to ExecuteScalar&lt;T&gt;. With Like,
		/// lookupName is passed through unchanged, so the caller must supply any wildcard
		/// characters in it.
		/// </summary>
		public static T Get<T>(Db db, VarType type, string lookupName, MatchType matchType = MatchType.Equal)
		{
			Sql<OsVarTbl> sql = new Sql<OsVarTbl>(db);
			sql.AddField(OsVarTbl.Value_LTH);
			// Equal and its aliases Exact and MatchNameOnly take this branch; only Like selects
			// the pattern operator.
			if (matchType == MatchType.Equal)
				sql.Where.And(Name_LTH, SqlWhere.Operator.Equal, lookupName);
			else
				sql.Where.And(Name_LTH, SqlWhere.Operator.Like, lookupName);
			// The cast stores the enum's numeric value, so SYSTEM, System and Dos_Machine all
			// query the same rows with TypeI = 0.
			sql.Where.And(TypeI, SqlWhere.Operator.Equal, (int)type);
			return sql.ExecuteScalar<T>();
		}

		/// <summary>
		/// Exact and MatchNameOnly both equal Equal (0), so Get treats them exactly like Equal.
		/// </summary>
		public enum MatchType
		{
			Equal,
			Like,
			Exact = Equal, MatchNameOnly = Equal // 038's reports
		}

		/// <summary>
		/// Builds the same exact-name, type-filtered Value_LTH query as the Equal case of the first
		/// overload.
		/// </summary>
		public static T Get<T>(Db db, VarType type, string lookupName, SystemView view)
		{
			Sql<OsVarTbl> sql = new Sql<OsVarTbl>(db);
			sql.AddField(OsVarTbl.Value_LTH);
			sql.Where.And(Name_LTH, SqlWhere.Operator.Equal, lookupName);
			sql.Where.And(TypeI, SqlWhere.Operator.Equal, (int)type);
			return sql.ExecuteScalar<T>();
		}

		/// <summary>
		/// Any exception from the lookup, including one raised while converting the result to T, is
		/// swallowed and ifNotFound is returned. A query that completes without throwing returns
		/// whatever ExecuteScalar&lt;T&gt; produced, so ifNotFound is not a guaranteed result when
		/// no row matches.
		/// </summary>
		public static T Get<T>(Db db, VarType type, string lookupName, T ifNotFound)
		{
			try
			{
				// Resolves to the first overload with its default Equal match.
				return Get<T>(db, type, lookupName);
			}
			catch (Exception) { }
			return ifNotFound;
		}

		/// <summary>
		/// Same exception-to-default fallback as above, but the caller can choose Like matching.
		/// </summary>
		public static T Get<T>(Db db, VarType type, string lookupName, T ifNotFound, MatchType matchType = MatchType.Equal)
		{
			try
			{
				return Get<T>(db, type, lookupName, matchType);
			}
			catch (Exception) { }
			return ifNotFound;
		}
	}
}
namespace Alvovio.Diag.Os
{
	/// <summary>
	/// Holds two culture strings; like every DbVarClass subclass in this file, its Dll override
	/// returns the same library name.
	/// </summary>
	public class CurrentCulture : Tables.DbVarClass<CurrentCulture>
	{
		protected override string Dll { get { return "ValreFen.dll"; } }

		public string EnglishCulture { get; set; }

		public string IsoLang { get; set; }
    }
}
namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Schema only: no column here passes a FieldIndex, so each column uses the attribute's default
    /// index setting, and GroupId_LTH and AttributeI_LTH are the only Int columns.
    /// </summary>
    public class DomainGroupsTbl : Alvovio.Diag.Framework.Table
	{

		#region Constructor
		const string _tableName = "DomainGroupsTbl";

		public static new string ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.VarChar)]
			Type_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			Server_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			Name_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			Comment_LTH,
	
			[FieldEnum(FieldType.Int)]
			GroupId_LTH,
	
			[FieldEnum(FieldType.Int)]
			AttributeI_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			Attribute_LTH
		}

		public Fields Columns { get; private set; }

		public static Field Type_LTH { get { return new Field(_tableName, Fields.Type_LTH); } }
		public static Field Server_LTH { get { return new Field(_tableName, Fields.Server_LTH); } }
		public static Field Name_LTH { get { return new Field(_tableName, Fields.Name_LTH); } }
		public static Field Comment_LTH { get { return new Field(_tableName, Fields.Comment_LTH); } }
		public static Field GroupId_LTH { get { return new Field(_tableName, Fields.GroupId_LTH); } }
		public static Field AttributeI_LTH { get { return new Field(_tableName, Fields.AttributeI_LTH); } }
		public static Field Attribute_LTH { get { return new Field(_tableName, Fields.Attribute_LTH); } }
		#endregion
	}
}
namespace Alvovio.Diag.Os
{
	public class DotNet : Tables.DbVarClass<DotNet>
	{
		protected override string Dll { get { return "ValreFen.dll"; } }

		public string MaxVersion
		{
			get
			{
				// An empty list returns an empty string straight away, before the loop, which
				// would otherwise leave maxver null.
				if (VersionList.Count == 0)
					return "";
				Framework.SdVersion maxver;
				string maxstring;
				try
				{
					maxver = null;
					// Each entry has its first character, the leading 'v', dropped before it is
					// compared and parsed as a four-part version, and an entry replaces maxver
					// only when the current maximum compares Less than it. For ["v2.0.50727",
					// "v4.0.30319", "v3.5"] the loop keeps 4.0.30319, and the result is "v"
					// followed by SdVersion's rendering of it.
					foreach (string s in VersionList)
						if (maxver == null || maxver.CompareTo(s.Substring(1)) == Framework.SdVersion.Result.Less)
							maxver = new Framework.SdVersion(Framework.SdVersion.Type.FourParts, s.Substring(1));
					maxstring = "v" + maxver.ToString();
				}
				catch
				{
					// Any failure while parsing or comparing makes the whole property empty
					// instead of throwing. For example, "".Substring(1) throws
					// ArgumentOutOfRangeException, so a single empty entry empties the result.
					maxstring = string.Empty;
				}
				return maxstring;
			}
		}

		/// <summary>
		/// Max version without the 'v'
		/// </summary>
		public string MaxVersionNoV
		{
			get
			{
				// Removes at most one leading 'v'; an empty MaxVersion comes back as an empty
				// string.
				string result = MaxVersion;
				if (result.StartsWith("v"))
					return result.Substring(1);
				else
					return result;
			}
		}

		/// <summary>
		/// Entries are expected to be 'v' followed by a dotted number: MaxVersion and the string
		/// overload of IsVersionInstalled drop the first character before parsing, and both
		/// overloads match against a leading 'v'.
		/// </summary>
		public List<string> VersionList { get; set; }

		public bool IsInstalled { get; set; }

		/// <summary>
		/// IsVersionInstalled builds a prefix from each member's name by turning underscores into
		/// dots, so the spelling of each member is what gets matched; for example, v4_5_1 becomes
		/// "v4.5.1.".
		/// </summary>
		public enum Version
		{
			v1_0,
			v1_1,
			v2_0,
			v3_0,
			v3_5,
			v4_0,
			v4_5,
			v4_5_1,
			v4_5_2,
			v4_6,
			v4_6_1,
			v4_6_2
		}

		/// <summary>
		/// Tells you whether a specific version of Dotnet is installed
		/// </summary>
		public bool IsVersionInstalled(Version version)
		{
			// The IsInstalled flag is checked first, so while it is false the answer is false even
			// if VersionList has entries.
			if (!IsInstalled)
				return false;

			// The trailing dot makes the match end on a component boundary: v4_5 becomes "v4.5.",
			// which matches an entry "v4.5.2" (tested as "v4.5.2.") but not "v4.51".
			string ver = version.ToString().Replace("_", ".") + ".";

			// A dot is appended to each entry as well, so an exact entry such as "v4.0" becomes
			// "v4.0." and matches the prefix "v4.0.".
			int idx = VersionList.FindIndex(s => (s + ".").StartsWith(ver));

			if (idx != -1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Tells you whether a specific version of Dotnet is installed
		/// </summary>
		/// <param name="version">Format of string must be '3.5'</param>
		/// <param name="accept_newer">If true return installed if dotnet larger version is installed</param>
		public bool IsVersionInstalled(string version, bool accept_newer)
		{
			// Unlike the enum overload, this one does not check IsInstalled, and it takes version
			// without the leading 'v'.
			foreach (string verInstalled in VersionList)
			{
				// add '.' to make sure versions match completely
				if ((verInstalled + ".").StartsWith("v" + version + "."))
					return true;
				// if newer is an option, see if they have a later and return true
				else if (accept_newer)
				{
					// Reached only when the exact prefix test fails and accept_newer is true. The
					// installed entry is parsed without its 'v', and the method returns true if
					// SdVersion reports it Greater than the requested string, for example
					// installed "v4.0.30319" against "3.5".
					Alvovio.Diag.Framework.SdVersion fullchk = new Framework.SdVersion(Framework.SdVersion.Type.FourParts, verInstalled.Substring(1));
					if (fullchk.CompareTo(version) == Framework.SdVersion.Result.Greater)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Starts with an empty list and IsInstalled false, so MaxVersion returns an empty string
		/// and the enum overload of IsVersionInstalled returns false until these members are
		/// filled.
		/// </summary>
		public DotNet()
		{
			VersionList = new List<string>();
			IsInstalled = false;
		}
	}

	/// <summary>
	/// This class collects memory stats using the Win32 GlobalMemoryStatus function.
	/// The test that collects data uses the values from this function to avaluate memory use.
	/// This function only support 4GB physical memory. For 64-bit OS support, see GlobalMemoryStatusEx..
	/// See http://msdn.microsoft.com/en-us/library/aa366589(VS.85).aspx for more info on GlobalMemoryStatus.
	/// </summary>
	public class Memory : Tables.DbVarClass<Memory>
	{
		protected override string Dll { get { return "ValreFen.dll"; } }

		/// <summary>
		/// Each figure has a numeric property and a separate string companion, and nothing here
		/// keeps the two in step, so code that fills this object must set both.
		/// </summary>
		public uint MemoryLoad { get; set; }

		public string MemoryLoadStr { get; set; }

		public ulong TotalPhys { get; set; }

		public string TotalPhysStr { get; set; }

		public ulong AvailPhys { get; set; }

		public string AvailPhysStr { get; set; }

		public ulong TotalPageFile { get; set; }

		public string TotalPageFileStr { get; set; }

		public ulong AvailPageFile { get; set; }

		public string AvailPageFileStr { get; set; }

		public ulong TotalVirtual { get; set; }

		public string TotalVirtualStr { get; set; }

		public ulong AvailVirtual { get; set; }

		public string AvailVirtualStr { get; set; }

		public ulong AvailExtendedVirtual { get; set; }

		public string AvailExtendedVirtualStr { get; set; }

		public ulong CommitTotal { get; set; }

		public string CommitTotalStr { get; set; }

		public ulong CommitLimit { get; set; }

		public string CommitLimitStr { get; set; }

		/// <summary>
		/// Compares a stored memory figure with value using a 2% tolerance band: it returns -1
		/// below 98% of value, 0 from 98% to 102% inclusive, and 1 above that. For value 1000, a
		/// figure of 979 gives -1, 990 gives 0 and 1030 gives 1. Both numbers are converted to
		/// double, so ulong values above 2^53 lose their lowest bits before the comparison.
		/// </summary>
		public int CompareTo(ulong dcMemoryValue, ulong value)
		{
			double lowerbound = Convert.ToDouble(value) * .98; // Lower bound is 98% of given value.
			double upperbound = Convert.ToDouble(value) * 1.02; // Upper bound is 102% of given value.
			double valueDC = Convert.ToDouble(dcMemoryValue);
			if (valueDC < lowerbound)
				return -1;
			else if (valueDC <= upperbound)
				return 0;
			else
				return 1;
		}
	}

	/// <summary>
	/// Serves as a helper class and stores basic page file information.
	/// </summary>
	public class PageFileProperties
	{
		public string PageFilePathStr { get; set; }

		public string PageFileMinSize { get; set; }

		public string PageFileUsedSize { get; set; }

		public string PageFileMaxSize { get; set; }

		/// <summary>
		/// Constructor that takes no parameters.
		/// </summary>
		public PageFileProperties()
		{
			// The parameterless constructor sets every property to an empty string, so readers
			// never see null from it.
			this.PageFilePathStr = string.Empty;
			this.PageFileMinSize = string.Empty;
			this.PageFileUsedSize = string.Empty;
			this.PageFileMaxSize = string.Empty;
		}

		/// <summary>
		/// Constructor that takes four string objects as parameters.
		/// </summary>
		public PageFileProperties(string xiPageFilePathStr, string xiPageFileMinSize, string xiPageFileUsedSize, string xiPageFileMaxSize)
		{
			// Stores the arguments as given, including null; sizes are kept as strings and are not
			// parsed.
			this.PageFilePathStr = xiPageFilePathStr;
			this.PageFileMinSize = xiPageFileMinSize;
			this.PageFileUsedSize = xiPageFileUsedSize;
			this.PageFileMaxSize = xiPageFileMaxSize;
		}
	}

	public class PageFile : Tables.DbVarClass<PageFile>
	{
		protected override string Dll { get { return "ValreFen.dll"; } }
		
		public List<PageFileProperties> PageFileList { get; set; }

		public PageFile()
		{
			// Starts PageFileList as an empty list rather than null.
			this.PageFileList = new List<PageFileProperties>();
		}
	}

    /// <summary>
    /// BootMode uses the Windows Forms BootMode enum, so this type requires the
    /// System.Windows.Forms assembly.
    /// </summary>
    public class SystemInformation : Alvovio.Diag.Tables.DbVarClass<SystemInformation>
	{
		protected override string Dll { get { return "ValreFen.dll"; } }

		/// <summary>
		/// The boot mode of the operating system.
		/// </summary>
		public System.Windows.Forms.BootMode BootMode { get; set; }

		/// <summary>
		/// Whether Doubble Byte Character Set (Asian languages) support is enabled.
		/// </summary>
		public bool DbcsEnabled { get; set; }

		/// <summary>
		/// Whether the system is running a terminal server session.
		/// </summary>
		public bool TerminalServerSession { get; set; }

		/// <summary>
		/// The computer name from environment variables.
		/// </summary>
		public string ComputerName { get; set; }

		/// <summary>
		/// The user domain name from environment variables.
		/// </summary>
		public string UserDomainName { get; set; }

		/// <summary>
		/// The user name from environment variables.
		/// </summary>
		public string UserName { get; set; }
    }
}
namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Row type for PerfMonTbl: each property is bound to one column by its FieldProperty
    /// attribute, and every column is text, Value and TimeSpan included.
    /// </summary>
    public class PerfMon : Alvovio.Diag.Framework.TableRow<PerfMon, PerfMonTbl>
	{
		[FieldProperty(typeof(PerfMonTbl), PerfMonTbl.Fields.Object_LTH)]
		public string Object { get; set; }

		[FieldProperty(typeof(PerfMonTbl), PerfMonTbl.Fields.Parent_LTH)]
		public string Parent { get; set; }

		[FieldProperty(typeof(PerfMonTbl), PerfMonTbl.Fields.Instance_LTH)]
		public string Instance { get; set; }

		[FieldProperty(typeof(PerfMonTbl), PerfMonTbl.Fields.Counter_LTH)]
		public string Counter { get; set; }

		[FieldProperty(typeof(PerfMonTbl), PerfMonTbl.Fields.ExplainText_LTH)]
		public string ExplainText { get; set; }

		[FieldProperty(typeof(PerfMonTbl), PerfMonTbl.Fields.Value_LTH)]
		public string Value { get; set; }

		[FieldProperty(typeof(PerfMonTbl), PerfMonTbl.Fields.TimeSpan_LTH)]
		public string TimeSpan { get; set; }
    }
    public class PerfMonTbl : Alvovio.Diag.Framework.Table
	{

		#region Constructor
		const string _tableName = "PerfMonTbl";

		public static new string ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.VarChar)]
			Object_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			Parent_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			Instance_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			Counter_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			ExplainText_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			Value_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			TimeSpan_LTH
		}

		public Fields Columns { get; private set; }

		public static Field Object_LTH { get { return new Field(_tableName, Fields.Object_LTH); } }
		public static Field Parent_LTH { get { return new Field(_tableName, Fields.Parent_LTH); } }
		public static Field Instance_LTH { get { return new Field(_tableName, Fields.Instance_LTH); } }
		public static Field Counter_LTH { get { return new Field(_tableName, Fields.Counter_LTH); } }
		public static Field ExplainText_LTH { get { return new Field(_tableName, Fields.ExplainText_LTH); } }
		public static Field Value_LTH { get { return new Field(_tableName, Fields.Value_LTH); } }
		public static Field TimeSpan_LTH { get { return new Field(_tableName, Fields.TimeSpan_LTH); } }
		#endregion
	}
    /// <summary>
    /// InheritOnly_LTHD is a bool bound to a SmallInt column, and ItemUID_LTH is a long bound to a
    /// BigInt column; conversion between them is left to the TableRow framework.
    /// </summary>
    public class PermissionsAclEntry : Alvovio.Diag.Framework.TableRow<PermissionsAclEntry, PermissionsAcl>
	{
		[FieldProperty(typeof(PermissionsAcl), PermissionsAcl.Fields.ItemUID_LTH)]
		public long ItemUID_LTH { get; set; }

		[FieldProperty(typeof(PermissionsAcl), PermissionsAcl.Fields.ItemType_LTHD)]
		public int ItemType_LTHD { get; set; }

		[FieldProperty(typeof(PermissionsAcl), PermissionsAcl.Fields.RuleType_LTHD)]
		public int RuleType_LTHD { get; set; }

		[FieldProperty(typeof(PermissionsAcl), PermissionsAcl.Fields.InheritOnly_LTHD)]
		public bool InheritOnly_LTHD { get; set; }

		[FieldProperty(typeof(PermissionsAcl), PermissionsAcl.Fields.InheritanceFlags_LTHD)]
		public int InheritanceFlags_LTHD { get; set; }

		[FieldProperty(typeof(PermissionsAcl), PermissionsAcl.Fields.AccessMask_LTH)]
		public int AccessMask_LTH { get; set; }

		[FieldProperty(typeof(PermissionsAcl), PermissionsAcl.Fields.SID_LTH)]
		public string SID_LTH { get; set; }

		/// <summary>
		/// Gets the permissions for the argument file.
		/// </summary>
		/// <param name="db">Database connection.</param>
		/// <param name="fileID">File ID of the file in FsFiles table we are inquiring permissions about.</param>
		/// <returns>List of ACLs for the file.</returns>
		public static List<PermissionsAclEntry> LookupPermissionsForFile(Db db, long fileID)
		{
			// The filter is on ItemUID_LTH alone, so every ACL row whose UID equals fileID is
			// returned. Copying the rows into a new List gives each caller a list of its own.
			SqlWhere whereClause = new SqlWhere();
			whereClause.And(PermissionsAcl.ItemUID_LTH, SqlWhere.Operator.Equal, fileID);
			return new List<PermissionsAclEntry>(PermissionsAclEntry.LookupList(db, whereClause));
		}

		/// <summary>
		/// Gets the list of user sids for the provided file
		/// </summary>
		public static List<Tables.UserSidsEntry> LookupUserSidsForFile(Db db, long fileID)
		{
			List<UserSidsEntry> userSidsList = new List<UserSidsEntry>();
			List<PermissionsAclEntry> permissionsList = LookupPermissionsForFile(db, fileID);
			foreach (PermissionsAclEntry per in permissionsList)
			{
				// Runs one LookupSid query per ACL entry, in ACL order, so a SID that appears in
				// several entries appears that many times in the result.
				userSidsList.Add(UserSidsEntry.LookupSid(db, per.SID_LTH));
			}
			return userSidsList;
		}

		/// <summary>
		/// Gets the list of user sids' names for the provided file
		/// </summary>
		public static List<string> LookupUserSidsNamesForFile(Db db, long fileID)
		{
			List<string> sidNameList = new List<string>();
			List<PermissionsAclEntry> permissionsList = LookupPermissionsForFile(db, fileID);
			foreach (PermissionsAclEntry per in permissionsList)
			{
                // Reads Name_LTH directly from the LookupSid result, so if that lookup yields null
                // this line throws NullReferenceException.
                sidNameList.Add(UserSidsEntry.LookupSid(db, per.SID_LTH).Name_LTH);
			}
			return sidNameList;
		}
	}
}
namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// ItemUID_LTH is BigInt so it can hold the long IDs that
    /// PermissionsAclEntry.LookupPermissionsForFile filters on.
    /// </summary>
    public class PermissionsAcl : Alvovio.Diag.Framework.Table
	{

		#region Constructor
		const string _tableName = "PermissionsAcl";

		public static new string ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.BigInt)]
			ItemUID_LTH,

			[FieldEnum(FieldType.Int)]
			ItemType_LTHD,

			[FieldEnum(FieldType.Int)]
			RuleType_LTHD,

			[FieldEnum(FieldType.SmallInt)]
			InheritOnly_LTHD,

			[FieldEnum(FieldType.Int)]
			InheritanceFlags_LTHD,

			[FieldEnum(FieldType.Int)]
			AccessMask_LTH,

			[FieldEnum(FieldType.VarChar)]
			SID_LTH
		}

		public Fields Columns { get; private set; }

		public static Field ItemUID_LTH { get { return new Field(_tableName, Fields.ItemUID_LTH); } }
		public static Field ItemType_LTHD { get { return new Field(_tableName, Fields.ItemType_LTHD); } }
		public static Field RuleType_LTHD { get { return new Field(_tableName, Fields.RuleType_LTHD); } }
		public static Field InheritOnly_LTHD { get { return new Field(_tableName, Fields.InheritOnly_LTHD); } }
		public static Field InheritanceFlags_LTHD { get { return new Field(_tableName, Fields.InheritanceFlags_LTHD); } }
		public static Field AccessMask_LTH { get { return new Field(_tableName, Fields.AccessMask_LTH); } }
		public static Field SID_LTH { get { return new Field(_tableName, Fields.SID_LTH); } }
		#endregion
	}
}
namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// Schema only: it stores the owner and group SIDs as text alongside an item's UID and type.
    /// </summary>
    public class PermissionsOwner : Alvovio.Diag.Framework.Table
	{

		#region Constructor
		const string _tableName = "PermissionsOwner";

		public static new string ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.BigInt)]
			ItemUID_LTH,

			[FieldEnum(FieldType.Int)]
			ItemType_LTHD,

			[FieldEnum(FieldType.VarChar)]
			OwnerSID_LTH,
	
			[FieldEnum(FieldType.VarChar)]
			GroupSID_LTH
		}

		public Fields Columns { get; private set; }

		public static Field ItemUID_LTH { get { return new Field(_tableName, Fields.ItemUID_LTH); } }
		public static Field ItemType_LTHD { get { return new Field(_tableName, Fields.ItemType_LTHD); } }
		public static Field OwnerSID_LTH { get { return new Field(_tableName, Fields.OwnerSID_LTH); } }
		public static Field GroupSID_LTH { get { return new Field(_tableName, Fields.GroupSID_LTH); } }
		#endregion
	}
    /// <summary>
    /// Row type for PingStatTbl; every column, TripTime and Status included, is a string.
    /// </summary>
    public class PingStat : Alvovio.Diag.Framework.TableRow<PingStat, PingStatTbl>
	{
		[FieldProperty(typeof(PingStatTbl), PingStatTbl.Fields.Name_LTH)]
		public string Name { get; set; }

		[FieldProperty(typeof(PingStatTbl), PingStatTbl.Fields.Address_LTH)]
		public string Address { get; set; }

		[FieldProperty(typeof(PingStatTbl), PingStatTbl.Fields.TripTime_LTH)]
		public string TripTime { get; set; }

		[FieldProperty(typeof(PingStatTbl), PingStatTbl.Fields.Status_LTH)]
		public string Status { get; set; }
    }
    public class PingStatTbl : Alvovio.Diag.Framework.Table
	{

		#region Constructor
		const string _tableName = "PingStatTbl";

		public static new string ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.VarChar)]
			Name_LTH,

			[FieldEnum(FieldType.VarChar)]
			Address_LTH,

			[FieldEnum(FieldType.VarChar)]
			TripTime_LTH,

			[FieldEnum(FieldType.VarChar)]
			Status_LTH
		}

		public PingStatTbl.Fields Columns { get; private set; }

		public static Field Name_LTH { get { return new Field(_tableName, Fields.Name_LTH); } }
		public static Field Address_LTH { get { return new Field(_tableName, Fields.Address_LTH); } }
		public static Field TripTime_LTH { get { return new Field(_tableName, Fields.TripTime_LTH); } }
		public static Field Status_LTH { get { return new Field(_tableName, Fields.Status_LTH); } }
		#endregion
	}
    /// <summary>
    /// ProcessID and FileId map to the ProcessIDFK and FileUidFK columns of ProcessModuleTbl, and
    /// LookupMissingFileXRefList implements the file cross-reference interface.
    /// </summary>
    public class ProcessModule : Alvovio.Diag.Framework.TableRow<ProcessModule, ProcessModuleTbl>, Alvovio.Diag.Framework.IGetMissingFileXRef<ProcessModule>, Alvovio.Diag.Framework.IGetMissingXRef<ProcessModule>
	{
		[FieldProperty(typeof(ProcessModuleTbl), ProcessModuleTbl.Fields.ProcessIDFK)]
		public long ProcessID { get; set; }

		[FieldProperty(typeof(ProcessModuleTbl), ProcessModuleTbl.Fields.ModuleName_LTH)]
		public string Name { get; set; }

		[FieldProperty(typeof(ProcessModuleTbl), ProcessModuleTbl.Fields.FileUidFK)]
		public long FileId { get; set; }

		public ICollection<ProcessModule> LookupMissingFileXRefList(Db db)
		{
			// Delegates the work to FsFiles.GetMissingFileXRefs, passing FileUidFK as the column
			// that links a module row to a file.
			return FsFiles.GetMissingFileXRefs<ProcessModule, ProcessModuleTbl>(db, ProcessModuleTbl.FileUidFK);
		}
	}
}
