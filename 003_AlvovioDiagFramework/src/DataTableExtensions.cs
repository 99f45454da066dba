using System;
using System.Data;
using System.Text;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework {
    /// <summary>
    /// Extension methods to db objects
    /// </summary>
    public static class DataTableExtensions {
        /// <summary>
        /// Create a table in a database
        /// </summary>
        public static void Create(this System.Data.DataTable dt, Db db) {
            // Only the name is checked; an existing table is used with whatever columns it already
            // has.
            if (db.IsValidTable(dt.TableName))
                return;     // Exists

            string create_sql = String.Format("Create Table {0} ({1})", dt.TableName, GetColumns(dt));
            try {
                // Runs without its own transaction, so the caller decides when the change commits.
                db.ExecuteNonScalar(create_sql, false);   // Not atomic, the caller should control TXN state
            } catch (DbException e) {
                throw new DbException("Error creating table with SQL:\n" + create_sql, e);
            }
        }

        /// <summary>
        /// Insert the DatatTable into a database creating the table if needed
        /// </summary>
        public static void Insert(this System.Data.DataTable dt, Db db) {
            Create(dt, db);     // Create if needed

            string columns = Columns(dt);

            string sql;
            foreach (DataRow row in dt.Rows)
            {
                // One statement per row, with every value quoted as text after escaping.
                sql = String.Format("Insert into {0} ({1}) values({2})", dt.TableName, columns, Values(row));
                try
                {
                    db.ExecuteNonScalar(sql, false);   // Not atomic, the caller should control TXN state
                }
                catch (DbException e) {
                    // A failed row is reported by telemetry and the loop continues, so later rows
                    // are still inserted.
                    new DbPing("DbException", "Insert error for DataTable row").Send(
                    new DbPingParameter("Message", e.Message));
                }
            }

        }

        private static string GetColumns(DataTable dt) {
            StringBuilder sb = new StringBuilder();
            foreach (DataColumn column in dt.Columns)
                sb.AppendDelimited(string.Format("{0} {1}", column.ColumnName, GetType(column)), ",");
            return sb.ToString();
        }

        private static string GetType(DataColumn column) {
            if (column.DataType == typeof(string)) return "TEXT";
            if (column.DataType == typeof(bool)) return "BOOL";
            // DATETIME columns get a fixed default when an insert omits them.
            if (column.DataType == typeof(DateTime)) return "DATETIME DEFAULT '1000-01-01 00:00:00'";
            if (column.DataType == typeof(int)) return "INT";
            if (column.DataType == typeof(long)) return "BIGINT";
            return "TEXT";
        }

        private static string Columns(DataTable dt) {
            StringBuilder sb = new StringBuilder();
            foreach (DataColumn column in dt.Columns)
                sb.AppendDelimited(column.ColumnName, ",");
            return sb.ToString();
        }

        private static string Values(DataRow row) {
            StringBuilder sb = new StringBuilder();
            foreach (object obj in row.ItemArray)
                sb.AppendDelimited(string.Format("'{0}'", SqlBase.EscapeValues(ToSqliteString(obj))), ",");
            return sb.ToString();
        }

        /// <summary>
        /// Performs special handling for different instrinsic types when converting a value
        /// to its string form for data storage.
        /// </summary>
        private static string ToSqliteString(object o) {
		    // Handles null case
			if (o == null) return string.Empty;
		    // Type based mappings
			Type type = o.GetType();
		    // Null was turned into an empty string above, so it is stored as '' rather than NULL.
		    if (type == typeof(string)) return string.Format("{0}", o);
		    // A fixed 24-hour, zero-padded layout, independent of the current culture.
		    if (type == typeof(DateTime)) return string.Format("{0}", ((System.DateTime)o).ToString("yyyy-MM-dd HH:mm:ss"));
		    return o.ToString();      // else, use default string representation of the object
        }
    }
}
