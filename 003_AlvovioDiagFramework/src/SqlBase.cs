using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Runs statements on a CommonDb: the static forms take the database, the instance forms use
    /// the one given to the constructor.
    /// </summary>
    public class SqlBase : IDisposable {

        internal static IEscapeSql _Escape = new SqlEscape();

        public CommonDb Db { get; set; }

        public SqlBase() { }

        public SqlBase(CommonDb db) {
            Db = db;
        }

        public void Dispose() { }

        #region Static

        public static int ExecuteNonScalar(CommonDb db, string sql) {
            return db.ExecuteNonScalar(sql, true);
        }

        public static long ExecuteNonScalarInsert(CommonDb db, string sql) {
            db.ExecuteNonScalar(sql, true);
            return db.LastInsertRowId();
        }

        public static DataTable ExecuteRows(CommonDb db, string sql) {
            return db.SqlDataTable(sql, null, true);
        }

        public static DataSet ExecuteDataSet(CommonDb db, string sql) {
            return db.SqlDataSet(sql, null, true);
        }

        /// <summary>
        /// No row throws for a value type, as a lookup that finds nothing does (callers catch it); T? gives null.
        /// </summary>
        public static T ExecuteScalar<T>(CommonDb db, string sql) {
            string value = db.ExecuteScalar(sql, true);
            if (value == null && default(T) != null) throw new NullReferenceException("No row for: " + sql);
            return SdConvert.ChangeType<T>(value);
        }

        public static bool IsValidTable(CommonDb db, string table) {
            return db.IsValidTable(table);
        }

        /// <summary>
        /// sql is a count query; true when it counts at least one row.
        /// </summary>
        public static bool IsRowsReturned(CommonDb db, string sql) {
            return ExecuteScalar<long>(db, sql) > 0;
        }

        /// <summary>
        /// Nested begins are counted; only the outermost begin and end reach the database.
        /// </summary>
        public static void TransactionBegin(CommonDb db) {
            lock (db) {
                if (db.TransactionParents == null) db.TransactionParents = new List<string>();
                if (!db.IsTransactionInProgress) {
                    db.ExecuteNonScalar("BEGIN TRANSACTION", true);
                    db.IsTransactionInProgress = true;
                }
                db.TransactionParents.Add(db.Source == null ? null : db.Source.Name);
            }
        }

        public static void TransactionEnd(CommonDb db) {
            lock (db) {
                if (db.TransactionParents != null && db.TransactionParents.Count > 0)
                    db.TransactionParents.RemoveAt(db.TransactionParents.Count - 1);
                if (db.IsTransactionInProgress && (db.TransactionParents == null || db.TransactionParents.Count == 0))
                    TransactionReset(db);
            }
        }

        /// <summary>
        /// Commits whatever is open, however deeply nested.
        /// </summary>
        public static void TransactionReset(CommonDb db) {
            lock (db) {
                if (db.TransactionParents != null) db.TransactionParents.Clear();
                if (!db.IsTransactionInProgress) return;
                db.IsTransactionInProgress = false;
                db.ExecuteNonScalar("COMMIT TRANSACTION", true);
            }
        }

        public static void TransactionRollBack(CommonDb db) {
            lock (db) {
                if (db.TransactionParents != null) db.TransactionParents.Clear();
                if (!db.IsTransactionInProgress) return;
                db.IsTransactionInProgress = false;
                db.ExecuteNonScalar("ROLLBACK TRANSACTION", true);
            }
        }

        public static string EscapeValues(string val) {
            return val == null ? null : val.Replace("'", "''");
        }

        /// <summary>
        /// Quoted, escaped and comma separated, for an IN() clause.
        /// </summary>
        public static string EscapeValues<T>(IEnumerable<T> values) {
            return _Escape.EscapeValueList(values);
        }

        #endregion

        #region Instance

        public DataTable ExecuteRows(string sql) {
            return ExecuteRows(Db, sql);
        }

        public T ExecuteScalar<T>(string sql) {
            return ExecuteScalar<T>(Db, sql);
        }

        public int ExecuteNonScalar(string sql) {
            return ExecuteNonScalar(Db, sql);
        }

        public int ExecuteNonScalar(string sql, List<KeyValuePair<string, FieldValue>> fields) {
            return Db.ExecuteNonScalar(sql, Values(fields), true);
        }

        public long ExecuteNonScalarInsert(string sql, List<KeyValuePair<string, FieldValue>> fields) {
            Db.ExecuteNonScalar(sql, Values(fields), true);
            return Db.LastInsertRowId();
        }

        public bool IsValidTable(string table) {
            return IsValidTable(Db, table);
        }

        public void TransactionBegin() {
            TransactionBegin(Db);
        }

        public void TransactionEnd() {
            TransactionEnd(Db);
        }

        /// <summary>
        /// Only fields with a value are parameters; a field without one is named in the statement only.
        /// </summary>
        private static List<KeyValuePair<string, FieldValue>> Values(List<KeyValuePair<string, FieldValue>> fields) {
            return fields.FindAll(pair => pair.Value != null);
        }

        #endregion

        private class SqlEscape : IEscapeSql {
            public string EscapeValue<T>(T value) {
                return "'" + EscapeValues(value == null ? string.Empty : value.ToString()) + "'";
            }

            public string EscapeValueList<T>(IEnumerable<T> values) {
                var sb = new StringBuilder();
                foreach (T value in values) {
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(EscapeValue(value));
                }
                return sb.ToString();
            }
        }
    }
}
