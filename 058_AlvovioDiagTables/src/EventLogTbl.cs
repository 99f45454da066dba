/*
 * Defines the EventLogTbl schema for stored event log records. The Fields enum gives each column's
 * type and index kind through FieldEnum attributes. The static getters wrap each member with the
 * table name into a new Field. UID is the primary key, and the log name, index, type, source, IDs
 * and date are indexed for lookups.
 */
using System;
using Alvovio.Diag.Framework;


namespace Alvovio.Diag.Tables
{
	public class EventLogTbl : Table
	{
		private const string _tableName = "EventLogTbl";


		/// <summary>
		/// Static, so it is called on the type and hides the instance ToString instead of
		/// overriding it.
		/// </summary>
		public static string ToString()
		{
			return _tableName;
		}


		public Fields Columns { get; private set; }

		public enum Fields
		{
			/// <summary>
			/// The primary key; EventLogEntry fills it by packing the log name hash and the record
			/// index into one long.
			/// </summary>
			[FieldEnum(FieldType.BigInt, FieldIndex.Primary)]
			UID_LTH,

			[FieldEnum(FieldType.VarChar, FieldIndex.Indexed)]
			LogName_LTH,
			
			[FieldEnum(FieldType.Int, FieldIndex.Indexed)]
			Index_LTH,

			/// <summary>
			/// Indexed int form of the entry type; EventType_LTHD below holds the unindexed text
			/// form of the same value.
			/// </summary>
			[FieldEnum(FieldType.Int, FieldIndex.Indexed)]
			EventTypeI,

			[FieldEnum(FieldType.VarChar)]
			EventType_LTHD,
			
			[FieldEnum(FieldType.VarChar, FieldIndex.Indexed)]
			Source_LTH,

			[FieldEnum(FieldType.VarChar)]
			Computer_LTH,

			[FieldEnum(FieldType.VarChar)]
			User_LTH,
			
			[FieldEnum(FieldType.VarChar)]
			Message_LTH,
			
			[FieldEnum(FieldType.BigInt, FieldIndex.Indexed)]
			InstanceID_LTH,

			[FieldEnum(FieldType.BigInt, FieldIndex.Indexed)]
			EventID_LTH,

			[FieldEnum(FieldType.DateTime, FieldIndex.Indexed)]
			Date_LTH,

			[FieldEnum(FieldType.Int)]
			CategoryI,

			[FieldEnum(FieldType.VarChar)]
			Strings,

			/// <summary>
			/// Binary column that holds the record's raw Data bytes as they are.
			/// </summary>
			[FieldEnum(FieldType.Binary)]
			Data,
		}

		public static Field UID_LTH		{ get { return new Field(_tableName, Fields.UID_LTH); } }
		public static Field LogName_LTH { get { return new Field(_tableName, Fields.LogName_LTH); } }
		public static Field Index_LTH { get { return new Field(_tableName, Fields.Index_LTH); } }
		public static Field EventTypeI		{ get { return new Field(_tableName, Fields.EventTypeI); } }
		public static Field EventType_LTHD	{ get { return new Field(_tableName, Fields.EventType_LTHD); } }
		public static Field Source_LTH		{ get { return new Field(_tableName, Fields.Source_LTH); } }
		public static Field Computer_LTH    { get { return new Field(_tableName, Fields.Computer_LTH); } }
		public static Field User_LTH        { get { return new Field(_tableName, Fields.User_LTH); } }
		public static Field Message_LTH		{ get { return new Field(_tableName, Fields.Message_LTH); } }
		public static Field InstanceID_LTH	{ get { return new Field(_tableName, Fields.InstanceID_LTH); } }
		public static Field EventID_LTH		{ get { return new Field(_tableName, Fields.EventID_LTH); } }
		public static Field Date_LTH		{ get { return new Field(_tableName, Fields.Date_LTH); } }
		public static Field CategoryI		{ get { return new Field(_tableName, Fields.CategoryI); } }
		/// <summary>
		/// These two property names end in _LTH, while their enum members, Strings and Data, do
		/// not.
		/// </summary>
		public static Field Strings_LTH     { get { return new Field(_tableName, Fields.Strings); } }
		public static Field Data_LTH        { get { return new Field(_tableName, Fields.Data); } }
	}
}
