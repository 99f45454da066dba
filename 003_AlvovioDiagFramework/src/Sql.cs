/*
 * Builds and runs SQL through the SqlInst and SqlBase layers. Sql is a thin public face: its
 * instance AddField overloads wrap raw values in FieldValue objects, and its static methods
 * forward to SqlBase so callers can run statements without building an object. Sql<T> takes its
 * table name from Table.GetTableName<T>(). SqlFunction wraps one field in UPPER or LOWER for use
 * in a select string. SqlGroupBy collects fields into a GROUP BY fragment that
 * SqlInst.StatementSelect appends after the WHERE clause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Provides shorthand methods for queries of the form "SELECT FIELDLIST FROM SQLTABLE + WHERE CLAUSE"
    /// </summary>
    public class Sql : SqlInst {
        /// <summary>
        /// Hides the base property so the setter is public here, while reads and writes still go to
        /// the same base storage.
        /// </summary>
        public new List<string> FieldsNotDisplayed {
            get { return base.FieldsNotDisplayed; }
            set { base.FieldsNotDisplayed = value; }
        }
        #region Public Static Methods
        /// <summary>
        /// Creates a list that can be added to the FieldConverter member of this class.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="converter"></param>
        /// <returns></returns> 
        public static string[] DescribeConverter(Field field, Type converter) {
            // Returns three entries in a fixed order: the field text, the converter's full type
            // name, and only the file-name part of the converter assembly's CodeBase.
            return new string[] { field.ToString(), converter.FullName, Path.GetFileName(converter.Assembly.CodeBase) };
        }
        #endregion
        /// <summary>
        /// Constructor. Sets up the database and table.
        /// </summary>
        /// <param name="db">Database of interest</param>
        /// <param name="tableName">Table name</param>
        public Sql() {

        }
        public Sql(CommonDb db) : base(db) {

        }
        /// <summary>
        /// The base constructor runs Init first and then sets TableName, so the table name survives
        /// the reset of all builder state.
        /// </summary>
        public Sql(CommonDb db, string tableName)
            : base(db,tableName) {
           
        }
        #region Adding fields

        public void AddField(string fieldName, string fieldValue) {
            AddField(fieldName, new FieldValue(fieldValue));
        }

        public void AddField(string fieldName, int fieldValue) {
            AddField(fieldName, new FieldValue(fieldValue));
        }

        public void AddField(string fieldName, long fieldValue) {
            AddField(fieldName, new FieldValue(fieldValue));
        }

        public void AddField(string fieldName, DateTime fieldValue) {
            AddField(fieldName, new FieldValue(fieldValue));
        }

        /// <summary>
        /// Parses the text according to valueType, so text that does not parse (for example "yes"
        /// with Bool) throws from the Parse call before anything is added. Blob stores the UTF-8
        /// bytes of the text, and any type not listed here is stored as plain text.
        /// </summary>
        public void AddField(string fieldName, string fieldValue, FieldValue.ValueType valueType) {
            switch (valueType) {
                case FieldValue.ValueType.Bool: AddField(fieldName, new FieldValue(bool.Parse(fieldValue)));
                    break;
                case FieldValue.ValueType.DateTime: AddField(fieldName, new FieldValue(DateTime.Parse(fieldValue)));
                    break;
                case FieldValue.ValueType.Int32: AddField(fieldName, new FieldValue(int.Parse(fieldValue)));
                    break;
                case FieldValue.ValueType.Int64: AddField(fieldName, new FieldValue(long.Parse(fieldValue)));
                    break;
                case FieldValue.ValueType.Blob: AddField(fieldName, new FieldValue(Encoding.UTF8.GetBytes(fieldValue)));
                    break;
                default: AddField(fieldName, new FieldValue(fieldValue));
                    break;
            }
        }

        /// <summary>
        /// Exposes the internal base overload: each name joins the select list with a null value.
        /// </summary>
        public void AddFields(params string[] fieldNames) {
            base.AddFields(fieldNames);
        }

        #endregion

        #region Execute Statements

        #region Static

        public static void ExecuteNonScalar(CommonDb db, string sql) {
            SqlBase.ExecuteNonScalar(db, sql);
        }

        public static long ExecuteNonScalarInsert(CommonDb db, string sql) {
            return SqlBase.ExecuteNonScalarInsert(db, sql);
        }

        /// <summary>
        /// With Throw.Yes, exceptions reach the caller. Otherwise any exception is swallowed and an
        /// empty DataTable comes back, which looks the same as a query that matched no rows.
        /// </summary>
        public static DataTable ExecuteRows(CommonDb db, string sql, DbException.Throw throwException=DbException.Throw.Yes) {
            if (throwException == DbException.Throw.Yes) {
                return SqlBase.ExecuteRows(db, sql);
            }
            try {
                return SqlBase.ExecuteRows(db, sql);
            } catch (Exception) { }
            return new DataTable();
        }

        /// <summary>
        /// The debug log entry is written only on the throwing path.
        /// </summary>
        public static DataSet ExecuteDataSet(CommonDb db, string sql, DbException.Throw throwException = DbException.Throw.Yes) {
            if (throwException == DbException.Throw.Yes) {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.DebugLow, "Source: ExecuteDataSet");
                return SqlBase.ExecuteDataSet(db, sql);
            }
            try {
                return SqlBase.ExecuteDataSet(db, sql);
            } catch (Exception) { }
            return new DataSet();
        }

        public static T ExecuteScalar<T>(CommonDb db, string sql) {
            return SqlBase.ExecuteScalar<T>(db, sql);
        }

        public static bool IsValidTable(CommonDb db, string table) {
            return SqlBase.IsValidTable(db,table);
        }

        public static void TransactionBegin(CommonDb db) {
            SqlBase.TransactionBegin(db);
        }

        public static void TransactionEnd(CommonDb db) {
            SqlBase.TransactionEnd(db);
        }

        public static void TransactionReset(CommonDb db) {
            SqlBase.TransactionReset(db);
        }

        public static void TransactionRollBack(CommonDb db) {
            SqlBase.TransactionRollBack(db);
        }

        /// <summary>
        /// When where is null, the Where object from Init stays empty, so StatementDelete gets no
        /// WHERE clause. The using block disposes the temporary Sql after the delete, including
        /// when the delete throws.
        /// </summary>
        public static void DeleteRows(CommonDb db, string table_name, SqlWhere where = null) {
            using (var sql = new Sql(db, table_name)) {
                if (where != null)
                    sql.Where = where;
                sql.Delete();
            }
        }

        /// <summary>
        /// table_name is inserted into the query text unchanged. Column names come from the
        /// result's schema, and "limit 1" keeps the fetched data to at most one row.
        /// </summary>
        public static List<string> GetColumnNames(CommonDb db, string table_name) {
            
            var noErrorCols = new List<string>();
            var dt = SqlBase.ExecuteRows(db, "select * from " + table_name + " limit 1");
            foreach (DataColumn col in dt.Columns) {
                noErrorCols.Add(col.ColumnName);
            }

            return noErrorCols;
        }
        #endregion Static

        #endregion
    }

    /// <summary>
    /// The table name is resolved from T at construction time. With the default null db, the base
    /// constructor receives null.
    /// </summary>
    public class Sql<T> : SqlInst where T:Table {
        public Sql(CommonDb db = null):base(db,Table.GetTableName<T>()) {
            
        }
    }

    /// <summary>
    /// Used to generate SqlStatements for select statements that are to be placed in a Sql object selectString member (primarily). For now this just support Upper and Lower statements
    /// with one field.
    /// </summary>
    public class SqlFunction {
        private Field _FieldName;
        private Function _Function;
        
        public enum Function {
            Upper,
            Lower
        }
        
        /// <summary>
        /// Shortcut that builds a throwaway instance only to render its text.
        /// </summary>
        public static string ToString(Field fieldName, Function function) {
            SqlFunction test = new SqlFunction(fieldName, function);
            return test.ToString();
        }

        public SqlFunction(Field fieldName,Function function) {
            _FieldName = fieldName;
            _Function = function;
        }

        /// <summary>
        /// Renders, for example, Lower over a field as "LOWER(" + its DottedName + ")". An enum
        /// value outside Upper and Lower yields an empty string.
        /// </summary>
        public override string ToString() {
            switch (_Function) {
                case Function.Lower:
                    return "LOWER(" + _FieldName.DottedName + ")";
                case Function.Upper:
                    return "UPPER(" + _FieldName.DottedName + ")";
                default: return  string.Empty;
            }
        }
    }

    public class SqlGroupBy {
        StringBuilder _GroupBy = new StringBuilder();

        public SqlGroupBy() {
        }

        public string GroupBy {
            get { return _GroupBy.ToString(); }
            // Assigning appends to the existing text rather than replacing it, so Add relies on
            // each assignment adding one piece.
            set { _GroupBy.Append(value); }
        }

        /// <summary>
        /// The first field goes in without a separator and each later one gets ", " before it, so
        /// Add(a, b) yields "a, b" (written as DottedNames). Repeated calls keep extending the same
        /// list.
        /// </summary>
        public SqlGroupBy Add(params Field[] fieldName) {
            foreach (Field field in fieldName) {
                if (_GroupBy.Length == 0) { 
                    GroupBy = field.DottedName;
                }
                else {
                    GroupBy = ", " + field.DottedName;
                }
            }
            return this;
        }

        public string WithGroupBy {
            get { 
                if (_GroupBy.Length == 0) { 
                    return string.Empty;
                }
                // Returns an empty string when no field was added, so StatementSelect can
                // concatenate it unconditionally.
                return " GROUP by " + GroupBy; 
            }
        }
    }
}
