/*
 * Defines the FsDirectories schema for file system directory records, keyed by a BigInt UID. The
 * static getters pair each Fields member with the table name. GetMissingDirXRefs runs a query over
 * another table and returns the rows whose directory reference has no matching row here, plus
 * those whose matching directory has a nonzero Error_LTHD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class FsDirectories : Table
	{
		private const string _tableName = "FsDirectories";

		/// <summary>
		/// Static, so it hides the instance ToString instead of overriding it, and returns the
		/// table name for calls on the type.
		/// </summary>
		public static string ToString()
		{
			return _tableName;
		}

		public Fields Columns { get; private set; }

		public enum Fields
		{
			/// <summary>
			/// Primary key; GetMissingDirXRefs joins other tables' reference columns against this
			/// column.
			/// </summary>
			[FieldEnum(FieldType.BigInt, FieldIndex.Primary)]
			UID,

			[FieldEnum(FieldType.BigInt)]
			ParentDirectory_LTH,

			[FieldEnum(FieldType.BigInt)]
			Wow64ParentDirectory_LTH,
			
			[FieldEnum(FieldType.VarChar)]
			Path_LTH,
			
			[FieldEnum(FieldType.VarChar)]
			Name_LTH,

			[FieldEnum(FieldType.VarChar)]
			ShortName_LTH,
			
			[FieldEnum(FieldType.DateTime)]
			TimeCreated_LTH,
			
			[FieldEnum(FieldType.DateTime)]
			TimeAccessed_LTH,
			
			[FieldEnum(FieldType.DateTime)]
			TimeModified_LTH,

			[FieldEnum(FieldType.Int)]
			Attributes_LTH,
			
			[FieldEnum(FieldType.Int)]
			ReparseTag_LTH,
			
			/// <summary>
			/// These three _LTHD columns are the ones GetMissingDirXRefs relies on through
			/// Error_LTHD, where zero means the row is not counted as missing.
			/// </summary>
			[FieldEnum(FieldType.Bool)]
			IsComplete_LTHD,
			
			[FieldEnum(FieldType.Bool)]
			Exists_LTHD,
			
			[FieldEnum(FieldType.Int)]
			Error_LTHD,
			
			[FieldEnum(FieldType.BigInt)]
			BlocksAllocated_LTH,
			
			[FieldEnum(FieldType.BigInt)]
			BlockSize_LTH,

			[FieldEnum(FieldType.BigInt)]
			DeviceId_LTH,

			[FieldEnum(FieldType.BigInt)]
			Devicetype_LTH,

			[FieldEnum(FieldType.Int)]
			FileAccessPermission_LTH,

			[FieldEnum(FieldType.Int)]
			FileSpecialAttributes_LTH,

			[FieldEnum(FieldType.Int)]
			FileType_LTH,
			
			[FieldEnum(FieldType.BigInt)]
			Inode_LTH,

			[FieldEnum(FieldType.Int)]
			LinkCount_LTH,

			[FieldEnum(FieldType.BigInt)]
			OwnerGroupId_LTH,

			[FieldEnum(FieldType.BigInt)]
			OwnerUserId_LTH,
		}
		
		public static Field UID								{ get { return new Field(_tableName, Fields.UID); } }
		public static Field ParentDirectory_LTH				{ get { return new Field(_tableName, Fields.ParentDirectory_LTH); } }
		public static Field Wow64ParentDirectory_LTH		{ get { return new Field(_tableName, Fields.Wow64ParentDirectory_LTH); } }
		public static Field Path_LTH						{ get { return new Field(_tableName, Fields.Path_LTH); } }
		public static Field Name_LTH						{ get { return new Field(_tableName, Fields.Name_LTH); } }
		public static Field ShortName_LTH					{ get { return new Field(_tableName, Fields.ShortName_LTH); } }
		public static Field TimeCreated_LTH					{ get { return new Field(_tableName, Fields.TimeCreated_LTH); } }
		public static Field TimeAccessed_LTH					{ get { return new Field(_tableName, Fields.TimeAccessed_LTH); } }
		public static Field TimeModified_LTH					{ get { return new Field(_tableName, Fields.TimeModified_LTH); } }
		public static Field Attributes_LTH					{ get { return new Field(_tableName, Fields.Attributes_LTH); } }
		public static Field ReparseTag_LTH					{ get { return new Field(_tableName, Fields.ReparseTag_LTH); } }
		public static Field IsComplete_LTHD					{ get { return new Field(_tableName, Fields.IsComplete_LTHD); } }
		public static Field Exists_LTHD						{ get { return new Field(_tableName, Fields.Exists_LTHD); } }
		public static Field Error_LTHD						{ get { return new Field(_tableName, Fields.Error_LTHD); } }
		/// <summary>
		/// The property is spelled BlockAllocated_LTH, but it maps to the enum member
		/// BlocksAllocated_LTH.
		/// </summary>
		public static Field BlockAllocated_LTH				{ get { return new Field(_tableName, Fields.BlocksAllocated_LTH); } }
		public static Field BlockSize_LTH					{ get { return new Field(_tableName, Fields.BlockSize_LTH); } }
		public static Field DeviceId_LTH					{ get { return new Field(_tableName, Fields.DeviceId_LTH); } }
		/// <summary>
		/// The property is spelled DeviceType_LTH, but it maps to the enum member Devicetype_LTH.
		/// </summary>
		public static Field DeviceType_LTH					{ get { return new Field(_tableName, Fields.Devicetype_LTH); } }
		public static Field FileAccessPermission_LTH		{ get { return new Field(_tableName, Fields.FileAccessPermission_LTH); } }
		public static Field FileSpecialAttributes_LTH		{ get { return new Field(_tableName, Fields.FileSpecialAttributes_LTH); } }
		public static Field FileType_LTH					{ get { return new Field(_tableName, Fields.FileType_LTH); } }
		public static Field Inode_LTH						{ get { return new Field(_tableName, Fields.Inode_LTH); } }
		public static Field LinkCount_LTH					{ get { return new Field(_tableName, Fields.LinkCount_LTH); } }
		public static Field OwnerGroupId_LTH				{ get { return new Field(_tableName, Fields.OwnerGroupId_LTH); } }
		public static Field OwnerUserId_LTH					{ get { return new Field(_tableName, Fields.OwnerUserId_LTH); } }

		/// <summary>
		/// T is the row type of table U, and joinOnField is a column of U that holds a directory
		/// UID. The query starts from U and left-joins this table on UID = joinOnField. For
		/// example, a row pointing at 42 is returned when no directory 42 exists or when directory
		/// 42 has Error_LTHD 5, and it is left out when directory 42 has Error_LTHD 0.
		/// </summary>
		internal static ICollection<T> GetMissingDirXRefs<T, U>(Db db, Field joinOnField)
			where T : TableRow<T, U>, new()
			where U : Table
		{
			var sql = new Sql<U>(db);

			// A left join keeps every referencing row; one with no directory row has a null UID.
			sql.Join(SqlInst.JoinType.Left, UID, joinOnField);
			// After the left join, a null UID marks a referencing row with no directory row.
			sql.Where.And(UID, SqlWhere.Operator.IsNull, "");
			// Added with Or, so a directory that exists but recorded a nonzero error also counts
			// as missing.
			sql.Where.Or(Error_LTHD, SqlWhere.Operator.NotEqual, 0);

			// Runs the built query and returns the matching U rows as T objects.
			return TableRow<T, U>.LookupList(sql);
		}
	}
}
