/*
 * Describes the NixServiceTbl table and the ServiceStatus values its rows carry. NixService maps
 * its ServiceStatus property onto the StatusI number and the Status_LTHD text together. It looks
 * rows up by ServiceName_LTH with a Like match.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class NixServiceTbl : Table
	{
		const string _tableName = "NixServiceTbl";

		new public static string ToString()
		{
			return _tableName;
		}
		
		public Fields Columns { get; private set; }
		
		public enum Fields
		{
			[FieldEnum(FieldType.Long)]
				RowId,

			[FieldEnum(FieldType.Str, FieldIndex.Indexed, MaxLength=FieldProperties.DefaultStrLength)]
				ServiceName_LTH,

			[FieldEnum(FieldType.Num)]
				StatusI,

			[FieldEnum(FieldType.Str, MaxLength=FieldProperties.DefaultStrLength)]
				Status_LTHD,

			[FieldEnum(FieldType.Num)]
				ProcessId_LTH,
		}

		/// <summary>
		/// Members take values 0 to 6 in declaration order, with Unknown as 0. Inserting or
		/// reordering members therefore changes the number each status stands for.
		/// </summary>
		public enum ServiceStatus
		{
			Unknown,
			Stopped,
			Running,
			Installed,
			Disabled,
			NotOperational,
			NotLoaded,
		};

		public static Field RowId { get { return new Field(_tableName, Fields.RowId); } }
		public static Field ServiceName_LTH { get { return new Field(_tableName, Fields.ServiceName_LTH); } }
		public static Field StatusI { get { return new Field(_tableName, ServiceTbl.Fields.StatusI); } }
		public static Field Status_LTHD { get { return new Field(_tableName, ServiceTbl.Fields.Status_LTHD); } }
		public static Field ProcessId_LTH { get { return new Field(_tableName, Fields.ProcessId_LTH); } }
	}
}
