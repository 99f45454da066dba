/*
 * Describes the script-file table for the query layer. The Fields enum lists its columns, with
 * each column's stored type and index given through FieldEnum attributes. One static property per
 * column wraps that column in a Field bound to the table name.
 */
using System;
using System.Data.OleDb;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Tables
{
    public class SdProdScriptFileTbl : Table
    {
		/// <summary>
		/// The one name shared by ToString and every Field below, so each of them names the same
		/// table.
		/// </summary>
		private const string _tableName = "SdProdScriptFileTbl";


        /// <summary>
        /// Static and marked new, so SdProdScriptFileTbl.ToString() returns the table name.
        /// </summary>
        public static new string ToString()
		{
			return _tableName;
		}

        public enum Fields
        {
            [FieldEnum(FieldType.Long)]
            RowId,
            [FieldEnum(FieldType.ForeignKey, FieldIndex.ForeignKey)]
            ProdScanRowIdFK,
            [FieldEnum(FieldType.ForeignKey, FieldIndex.ForeignKey)]
            ProdRowIdFK,
            [FieldEnum(FieldType.String)]
            ResourceFile,
            [FieldEnum(FieldType.String)]
            ResourceName,
            [FieldEnum(FieldType.Int)]
            Level,
            /// <summary>
            /// StatusI and Status_LTHD form an integer and text pair, the same shape SdProdTbl uses
            /// for status.
            /// </summary>
            [FieldEnum(FieldType.Int)]
            StatusI,
            [FieldEnum(FieldType.String)]
            Status_LTHD,
            [FieldEnum(FieldType.String)]
            ForProduct,
            [FieldEnum(FieldType.String)]
            Description_LTHD,
            /// <summary>
            /// Declared as a string column, while ScriptFile takes the weight as a double.
            /// </summary>
            [FieldEnum(FieldType.String)]
            ProgressWeight_LTH 
        }

        public Fields Columns { get; private set; }

        /// <summary>
        /// Each get builds a new Field rather than returning a cached one.
        /// </summary>
        public static Field RowId
        {
            get { return new Field(_tableName, Fields.RowId); }
        }

        public static Field ProdScanRowIdFK
        {
            get { return new Field(_tableName, Fields.ProdScanRowIdFK); }
        }

        public static Field ProdRowIdFK
        {
            get { return new Field(_tableName, Fields.ProdRowIdFK); }
        }

        public static Field ResourceFile
        {
            get { return new Field(_tableName, Fields.ResourceFile); }
        }

        public static Field ResourceName
        {
            get { return new Field(_tableName, Fields.ResourceName); }
        }

        public static Field Level
        {
            get { return new Field(_tableName, Fields.Level); }
        }

        public static Field StatusI
        {
            get { return new Field(_tableName, Fields.StatusI); }
        }

        public static Field Status_LTHD
        {
            get { return new Field(_tableName, Fields.Status_LTHD); }
        }

        public static Field ForProduct
        {
            get { return new Field(_tableName, Fields.ForProduct); }
        }

        public static Field Description_LTHD
        {
            get { return new Field(_tableName, Fields.Description_LTHD); }
        }

        public static Field ProgressWeight_LTH
        {
            get { return new Field(_tableName, Fields.ProgressWeight_LTH); }
        }
    }
}
