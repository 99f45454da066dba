using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class Win_HWClass : TableRow<Win_HWClass, Win_HWClassTbl>
	{
		[FieldProperty(typeof(Win_HWClassTbl), Win_HWClassTbl.Fields.RowId)]
		public Int64 RowId { get; set; }
		[FieldProperty(typeof(Win_HWClassTbl), Win_HWClassTbl.Fields.HW_Class_GUID)]
		public String ClassGUID { get; set; }
		[FieldProperty(typeof(Win_HWClassTbl), Win_HWClassTbl.Fields.HW_Class_Name)]
		public String ClassName { get; set; }
	}

	public class Win_HWClassTbl : Table
	{
		const string _tableName = "Win_HWClassTbl";
		public static new String ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.Autonum)] RowId,
			[FieldEnum(FieldType.Ascii, FieldIndex.UC )] HW_Class_GUID,
			[FieldEnum(FieldType.Ascii, FieldIndex.NC )] HW_Class_Name
		}
		public new Fields Columns { get; private set; }

		/* Table Constructor - DO NOT EDIT */
		public static Field RowId            { get { return new Field(_tableName, Fields.RowId            ); } }
		public static Field HW_Class_GUID    { get { return new Field(_tableName, Fields.HW_Class_GUID    ); } }
		public static Field HW_Class_Name    { get { return new Field(_tableName, Fields.HW_Class_Name    ); } }
	}
}
