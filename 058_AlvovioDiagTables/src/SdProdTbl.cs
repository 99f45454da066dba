/*
 * Describes the product table read by SdProd. The Fields enum gives each column's stored type and
 * index. One static property per column returns a Field bound to the table name, for use in Sql
 * and SqlWhere clauses.
 */
using System;
using System.Data.OleDb;
using System.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Tables
{
	public class SdProdTbl : Table
	{
		/// <summary>
		/// Shared by ToString and every Field below.
		/// </summary>
		private const string _tableName = "SdProdTbl";

        public static new string ToString()
		{
			return _tableName;
		}

		/// <summary>
		/// SdProd refers to these members both in FieldProperty attributes and, through the
		/// properties below, in its where clauses, so a rename reaches both.
		/// </summary>
		public enum Fields
		{
			[FieldEnum(FieldType.Long)]
			RowId,
			[FieldEnum(FieldType.Bool)]
			IsDisplayed,
			/// <summary>
			/// Read by SdProd.GetName and mapped to SdProd.Name.
			/// </summary>
			[FieldEnum(FieldType.String)]
			Name_LTHD,
			[FieldEnum(FieldType.String)]
			ShortName,
			[FieldEnum(FieldType.String)]
			Source,
			/// <summary>
			/// Integer status that SdProd.GetStatus reads and converts to ProductStatus;
			/// Status_LTHD is its text companion.
			/// </summary>
			[FieldEnum(FieldType.Int)]
			StatusI,
			[FieldEnum(FieldType.String)]
			Status_LTHD,
			/// <summary>
			/// TypeI and Type_LTH are the indexed columns, and LookupDisplayedProducts filters on
			/// TypeI.
			/// </summary>
			[FieldEnum(FieldType.Int, FieldIndex.Index)]
			TypeI,
			[FieldEnum(FieldType.String, FieldIndex.Index)]
			Type_LTH,
			[FieldEnum(FieldType.String)]
			Version_LTH, // product version
			[FieldEnum(FieldType.Int)]
			VersionI,
			[FieldEnum(FieldType.String)]
			VersionIStr,
			/// <summary>
			/// RVersion and RId are string columns, while SdProd maps them to nullable ints.
			/// </summary>
			[FieldEnum(FieldType.String)]
			RVersion,
			[FieldEnum(FieldType.String)]
			RId,
			[FieldEnum(FieldType.Long)]
			VarClassUID
		}

		public Fields Columns { get; private set; }

		public static Field RowId
		{
			get { return new Field(_tableName, Fields.RowId); }
		}

		public static Field IsDisplayed
		{
			get { return new Field(_tableName, Fields.IsDisplayed); }
		}

		public static Field Name_LTHD
		{
			get { return new Field(_tableName, Fields.Name_LTHD); }
		}

		public static Field ShortName
		{
			get { return new Field(_tableName, Fields.ShortName); }
		}

		public static Field Source
		{
			get { return new Field(_tableName, Fields.Source); }
		}

		public static Field StatusI
		{
			get { return new Field(_tableName, Fields.StatusI); }
		}

		public static Field Status_LTHD
		{
			get { return new Field(_tableName, Fields.Status_LTHD); }
		}

		public static Field TypeI
		{
			get { return new Field(_tableName, Fields.TypeI); }
		}

		public static Field Type_LTH
		{
			get { return new Field(_tableName, Fields.Type_LTH); }
		}

		public static Field Version_LTH
		{
			get { return new Field(_tableName, Fields.Version_LTH); }
		}

		public static Field VersionI
		{
			get { return new Field(_tableName, Fields.VersionI); }
		}

		public static Field VersionIStr
		{
			get { return new Field(_tableName, Fields.VersionIStr); }
		}

        public static Field RVersion
		{
			get { return new Field(_tableName, Fields.RVersion); }
		}

        public static Field RId
		{
			get { return new Field(_tableName, Fields.RId); }
		}

        public static Field VarClassUID
        {
            get { return new Field(_tableName, Fields.VarClassUID); }
        }       
	}
}
