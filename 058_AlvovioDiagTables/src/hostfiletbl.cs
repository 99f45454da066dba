using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	public class HostFileTbl : Table
	{
		const string _tableName = "HostFileTbl";
		public static new String ToString() { return _tableName; }

		public enum Fields
		{
			[FieldEnum(FieldType.Ascii)] IPAddress_LTH,
			[FieldEnum(FieldType.Ascii)] HostName_LTH
		}
		public new Fields Columns { get; private set; }

		/* Table Constructor - DO NOT EDIT */
		public static Field IPAddress_LTH { get { return new Field(_tableName, Fields.IPAddress_LTH         ); } }
		public static Field HostName_LTH { get { return new Field(_tableName, Fields.HostName_LTH         ); } }
	}
}
