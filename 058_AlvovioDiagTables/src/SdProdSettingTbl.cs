/*
 * Describes the product-setting table: its columns, with the setting type and state each stored as
 * an integer and a text column. It also holds the Type and State enums that those columns carry.
 */
using System;
using System.Data.OleDb;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Tables
{
	public class SdProdSettingTbl : Table
	{
		private const string _tableName = "SdProdSettingTbl";


        public static new string ToString()
		{
			return _tableName;
		}


		public enum Fields
		{
			/// <summary>
			/// Declared unique, which SdProdSetting.Get relies on to find a single row by name.
			/// </summary>
			[FieldEnum(FieldType.String, FieldIndex.Unique)]
			LookupName,
			[FieldEnum(FieldType.String)]
			Value,
			[FieldEnum(FieldType.String)]
			ShortNameFK,
			[FieldEnum(FieldType.Int)]
			StateI,
			[FieldEnum(FieldType.String)]
			StateStr,
			[FieldEnum(FieldType.Int)]
			TypeI,
			[FieldEnum(FieldType.String)]
			TypeStr,
			
		}
		public enum Type
		{
			State,
			DateTime
		}
		/// <summary>
		/// NoData through Is64_LT are 0 to 8. oper32 and oper64 share 7 and 8, and Undefined,
		/// NotPresent and Unknown share 0. A shared value converted back to text may come out as
		/// any of its names.
		/// </summary>
		public enum State
		{
			NoData,
			Enabled,
			Disabled,
			Yes,
			No,
			On,
			Off,
			Is32_LT,
			Is64_LT,
			// ServerOr64 writes Is32_LT/Is64_LT, Error74 reads them as oper32/oper64
			oper32 = Is32_LT, oper64 = Is64_LT,
			Undefined = NoData, NotPresent = NoData, Unknown = NoData
		}
		public Fields Columns { get; private set; }

		public static Field LookupName
		{
			get { return new Field(_tableName, Fields.LookupName); }
		}

		public static Field Value
		{
			get { return new Field(_tableName, Fields.Value); }
		}

		public static Field ShortNameFK
		{
			get { return new Field(_tableName, Fields.ShortNameFK); }
		}

		public static Field StateI
		{
			get { return new Field(_tableName, Fields.StateI); }
		}

		public static Field StateStr
		{
			get { return new Field(_tableName, Fields.StateStr); }
		}

		public static Field TypeI
		{
			get { return new Field(_tableName, Fields.TypeI); }
		}

		public static Field TypeStr
		{
			get { return new Field(_tableName, Fields.TypeStr); }
		}

	}
}
