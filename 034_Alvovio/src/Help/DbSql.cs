/*
 * Runs text SQL on the connection inherited from DbBase: scalars as strings or byte arrays,
 * non-queries with or without typed parameters, result tables, readers and a table-existence
 * check. Every command is built through the IDbFactory and bound to that one shared connection, so
 * Open must have succeeded first. Most failures are written to DebugLog and rethrown. An
 * InvalidOperationException from the scalar and non-query methods is instead retried by recursive
 * calls that pass errLoop + 1 and sleep between tries, up to MAX_LOCKED_DB retries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    public abstract class DbSql : DbBase
    {
        /// <summary>
        /// Upper bound on retries after an InvalidOperationException; with the 5 ms pause below,
        /// 3000 retries sleep for about 15 seconds in total before the method gives up.
        /// </summary>
        private const int MAX_LOCKED_DB = 3000;
        private const int MAX_LOCKED_DB_PAUSE = 5; // In milliseconds (to wait for 5 milli seconds)

        private String dataSource;
        public String DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
            }
        }

        private String userName;
        public String UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
            }
        }

        private String password;
        public String Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// Unlike the base version, builds the connection string from DataSource, UserName and
        /// Password as well as DbName and read_only.
        /// </summary>
        public override void Open(bool read_only = false)
        {
            try
            {
                if (DbConnection == null)
                    DbConnection = IDbFactory.CreateConnection();

                // The string is built on every call, but it is applied only while the connection
                // is not open.
                String connStr = IDbFactory.ConnectionString(DataSource, DbName, UserName, Password, read_only);
                if (DbConnection.State != ConnectionState.Open)
                {
                    DbConnection.ConnectionString = connStr;
                    DbConnection.Open();
                }
                // Logged on every successful call, including when the connection was already open.
                DebugLog.Current.Write("Db.Open",
                    DebugLog.EntryType.Info,
                    String.Format("Source: {0}, Database opened.", DbName));
            }
            catch (DbException ex)
            {
                DebugLog.Current.Write("Db.Open",
                    DebugLog.EntryType.Exception,
                    String.Format("Source: {0}, DbException: {1}",
                                    DbName,
                                    ex.Message));
                // Closes the connection before the exception is passed on to the caller.
                DbConnection.Close();
                throw;
            }
        }

        /// <summary>
        /// Runs sql as a text command on the shared connection and returns the first column of the
        /// first row as a string, or null when the query yields no row. errLoop is the number of
        /// retries already made; each retry recurses with errLoop + 1.
        /// </summary>
        internal String ExecuteScalar(String sql, bool isDisplayError, int errLoop)
        {
            String val = null;
            try
            {
                using (DbCommand dbCommand = IDbFactory.CreateCommand())
                {
                    dbCommand.Connection = DbConnection;
                    dbCommand.CommandText = sql;
                    dbCommand.CommandType = CommandType.Text;
                    Object o = dbCommand.ExecuteScalar();

                    // A DBNull result is not null here, so it comes back as DBNull's string form,
                    // an empty string.
                    if (o == null)
                        val = null;
                    else
                        val = o.ToString();
                }
            }
            catch (DbException ex)
            {
                // Database errors are logged with the SQL text and rethrown without any retry.
                DebugLog.Current.Write("Db.ExecuteScalar", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, DBException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }
            catch (OverflowException ex)
            {
                DebugLog.Current.Write("Db.ExecuteScalar",
                    DebugLog.EntryType.Exception,
                    String.Format("Source: {0}, Sql: {1}, OverflowException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }
            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.ExecuteScalar",
                    DebugLog.EntryType.Exception,
                    String.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }

            catch (InvalidOperationException ex)
            {
                // Only this exact message text is rethrown at once; any other
                // InvalidOperationException goes on to the retry branches below.
                if ((ex.Message).CompareTo("Database is not open") == 0)
                {
                    DebugLog.Current.Write("Db.ExecuteScalar",
                        DebugLog.EntryType.Exception,
                        String.Format("Source: {0}, Sql: {1}, InvalidOperationException: {2}",
                        DbName,
                        sql,
                        ex.Message));
                    throw;
                }
                else if (errLoop < MAX_LOCKED_DB)
                {
                    Thread.Sleep(MAX_LOCKED_DB_PAUSE);
                    val = this.ExecuteScalar(sql, isDisplayError, errLoop + 1);
                }
                else if (isDisplayError)
                {
                    DebugLog.Current.Write("Db.ExecuteScalar",
                        DebugLog.EntryType.Exception,
                        String.Format("Source: {0}, Sql: {1}, isDisplayError == true",
                        DbName,
                        sql));
                    throw;
                }
            }
            // Holds the string from the successful try or retry, or null when retries ran out
            // without an exception.
            return val;
        }

        /// <summary>
        /// Follows the same flow and retry rules as ExecuteScalar, but hands the scalar to
        /// SdConvert.ChangeType for a byte array instead of turning it into a string.
        /// </summary>
        internal byte[] ExecuteScalarBlob(String sql, bool isDisplayError, int errLoop)
        {
            byte[] valB = null;
            try
            {
                using (DbCommand dbCommand = IDbFactory.CreateCommand())
                {
                    dbCommand.Connection = DbConnection;
                    dbCommand.CommandText = sql;
                    dbCommand.CommandType = CommandType.Text;
                    valB = SdConvert.ChangeType<byte[]>(dbCommand.ExecuteScalar(), null);
                }
            }
            catch (DbException ex)
            {
                DebugLog.Current.Write("Db.ExecuteScalarBlob", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, DbException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }
            catch (OverflowException ex)
            {
                DebugLog.Current.Write("Db.ExecuteScalarBlob",
                    DebugLog.EntryType.Exception,
                    String.Format("Source: {0}, Sql: {1}, OverflowException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }
            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.ExecuteScalarBlob",
                    DebugLog.EntryType.Exception,
                    String.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }

            catch (InvalidOperationException ex)
            {
                if ((ex.Message).CompareTo("Database is not open") == 0)
                {
                    DebugLog.Current.Write("Db.ExecuteScalarBlob",
                        DebugLog.EntryType.Exception,
                        String.Format("Source: {0}, Sql: {1}, InvalidOperationException: {2}",
                        DbName,
                        sql,
                        ex.Message));
                    throw;
                }
                else if (errLoop < MAX_LOCKED_DB)
                {
                    Thread.Sleep(MAX_LOCKED_DB_PAUSE);
                    valB = this.ExecuteScalarBlob(sql, isDisplayError, errLoop + 1);
                }
                else if (isDisplayError)
                {
                    DebugLog.Current.Write("Db.ExecuteScalarBlob",
                        DebugLog.EntryType.Exception,
                        String.Format("Source: {0}, Sql: {1}, isDisplayError == true",
                        DbName,
                        sql));
                    throw;
                }
            }
            return valB;
        }

        /// <summary>
        /// Runs sql with ExecuteNonQuery and discards the affected row count. isDisplayError is
        /// only passed on to retries; this overload does not read it otherwise.
        /// </summary>
        internal void ExecuteNonScalar(String sql, bool isDisplayError, int errLoop)
        {
            try
            {
                using (DbCommand dbCommand = IDbFactory.CreateCommand())
                {
                    dbCommand.Connection = DbConnection;
                    dbCommand.CommandText = sql;
                    dbCommand.CommandType = CommandType.Text;
                    dbCommand.ExecuteNonQuery();
                }
            }
            catch (DbException ex)
            {
                DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, DbException: {2}", DbName, sql, ex.Message));
                throw;
            }

            catch (InvalidOperationException ex)
            {
                // Retries any InvalidOperationException except one with the exact text "Database
                // is not open"; once errLoop reaches 3000, or for that message, the error is
                // logged and rethrown, so unlike ExecuteScalar this overload never ends silently.
                if (errLoop < MAX_LOCKED_DB && ex.Message != "Database is not open")
                {
                    Thread.Sleep(MAX_LOCKED_DB_PAUSE);
                    this.ExecuteNonScalar(sql, isDisplayError, errLoop + 1);
                }
                else
                {
                    DebugLog.Current.Write("Db.ExecuteNonScalar",
                        DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, InvalidOperationException: {2}", DbName, sql, ex.Message));
                    throw;
                }
            }
            catch (StackOverflowException ex)
            {
                DebugLog.Current.Write("Db.ExecuteNonScalar",
                    DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, StackOverflowException: {2}", DbName, sql, ex.Message));
                throw;
            }
            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.ExecuteNonScalar",
                    DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                throw;
            }

        }
        /// <summary>
        /// Builds a provider parameter from a FieldValue: the name comes from ParamName, the DbType
        /// from the value's kind (each of the six kinds has a case), and Size only from a SizeBytes
        /// of 0 or more.
        /// </summary>
        private DbParameter MakeDbParameter(FieldValue value)
        {
            DbParameter param = IDbFactory.CreateParameter();
            param.ParameterName = value.ParamName;

            switch (value.Type)
            {
                case FieldValue.ValueType.Blob:
                    param.DbType = System.Data.DbType.Binary;
                    break;
                case FieldValue.ValueType.Bool:
                    param.DbType = System.Data.DbType.Boolean;
                    break;
                case FieldValue.ValueType.DateTime:
                    param.DbType = System.Data.DbType.DateTime;
                    break;
                case FieldValue.ValueType.Int32:
                    param.DbType = System.Data.DbType.Int32;
                    break;
                case FieldValue.ValueType.Int64:
                    param.DbType = System.Data.DbType.Int64;
                    break;
                case FieldValue.ValueType.String:
                    param.DbType = System.Data.DbType.String;
                    break;
            }

            // SizeBytes is -1 for bools, dates, strings and null blobs, which leaves Size at the
            // provider default; an Int64 gives 8 and a 10-byte blob gives 10.
            if (value.SizeBytes >= 0)
            {
                param.Size = value.SizeBytes;
            }
            param.Value = value.Value;
            return param;
        }

        /// <summary>
        /// Parameterised form: each FieldValue in parameters becomes a DbParameter in list order.
        /// The pair's key is never read, so the names used in the SQL must match each ParamName.
        /// </summary>
        internal void ExecuteNonScalar(String sql,
                                       List<KeyValuePair<String, FieldValue>> parameters,
                                       bool isDisplayError,
                                       int errLoop)
        {
            try
            {
                using (DbCommand dbCommand = IDbFactory.CreateCommand())
                {
                    dbCommand.Connection = DbConnection;
                    dbCommand.CommandText = sql;
                    dbCommand.CommandType = CommandType.Text;

                    foreach (KeyValuePair<String, FieldValue> param in parameters)
                    {
                        dbCommand.Parameters.Add(MakeDbParameter(param.Value));
                    }
                    dbCommand.ExecuteNonQuery();
                }
            }
            catch (DbException ex)
            {
                DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, DbException: {2}", DbName, sql, ex.Message));
                throw;
            }

            catch (InvalidOperationException ex)
            {
                // Unlike the plain overload, every InvalidOperationException is retried here,
                // including "Database is not open", until errLoop reaches 3000.
                if (errLoop < MAX_LOCKED_DB)
                {
                    Thread.Sleep(MAX_LOCKED_DB_PAUSE);
                    // The retry creates a new command and rebuilds every parameter from the same
                    // list.
                    this.ExecuteNonScalar(sql, parameters, isDisplayError, errLoop + 1);
                }
                else
                {
                    DebugLog.Current.Write("Db.ExecuteNonScalar",
                        DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, InvalidOperationException: {2}", DbName, sql, ex.Message));
                    throw;
                }
            }
            catch (StackOverflowException ex)
            {
                DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, StackOverflowException: {2}", DbName, sql, ex.Message));
                throw;
            }
            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                throw;
            }

        }


        /// <summary>
        /// Fills a DataTable from sql through a data adapter. When dataTable is given, its rows are
        /// cleared and it is refilled and returned under its existing name; otherwise a new table
        /// named tableName, or "dt" when that is null or empty, is created. No retry is made here,
        /// and an InvalidOperationException reaches the caller unlogged.
        /// </summary>
        internal DataTable SqlDataTable(String sql, String tableName, bool isDisplayError, DataTable dataTable = null)
        {
            try
            {
                using (DbDataAdapter qda = IDbFactory.CreateDataAdaptor())
                {
                    qda.SelectCommand = IDbFactory.CreateCommand();
                    qda.SelectCommand.CommandText = sql;
                    qda.SelectCommand.CommandType = CommandType.Text;
                    qda.SelectCommand.Connection = this.DbConnection;
                    if (String.IsNullOrEmpty(tableName))
                    {
                        tableName = "dt";
                    }
                    DataTable dt;
                    if (dataTable != null)
                    {
                        dt = dataTable;
                        dt.Clear();
                    }
                    else
                    {
                        dt = new DataTable(tableName);
                    }
                    qda.Fill(dt);
                    return dt;
                }
            }
            catch (DbException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, DbException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }
            catch (OverflowException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, OverflowException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }

            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Exception, String.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Returns the reader over sql's result; the caller is responsible for disposing it. Only a
        /// NullReferenceException is logged here; other exceptions reach the caller unlogged.
        /// </summary>
        internal DbDataReader ExecuteReader(String sql)
        {
            try
            {
                using (DbCommand dbCommand = IDbFactory.CreateCommand())
                {
                    dbCommand.CommandText = sql;
                    dbCommand.Connection = DbConnection;
                    dbCommand.CommandType = CommandType.Text;
                    return dbCommand.ExecuteReader();
                }
            }
            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.ExecuteReader", 
                    DebugLog.EntryType.Exception, 
                    String.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}",
                    DbName,
                    sql,
                    ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Same as the base CopyFrom but typed for DbSql; DataSource, UserName and Password are not
        /// copied.
        /// </summary>
        internal void CopyFrom(DbSql db, IDbFactory dbFactory)
        {
            DbConnection = db.DbConnection;
            IDbFactory = dbFactory;
        }

        /// <summary>
        ///  Returns true if the passed in parameter 'table' is a valid table in given database.
        ///  Even if the table is empty, this will return true.
        /// </summary>
        public bool IsValidTable(String table)
        {
            try
            {
                // The query text comes from the factory. The result is true only when that query
                // returns at least one row; any exception is swallowed and yields false.
                using (DbDataReader reader = this.ExecuteReader(IDbFactory.GetValidTableQuery(table)))
                {
                    if (reader.HasRows)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Delegates to the factory with this instance's connection; instances that share a
        /// connection through CopyFrom pass the same one.
        /// </summary>
        internal Int64 LastInsertRowId()
        {
            return IDbFactory.GetLastInsertRowID(this.DbConnection);
        }
    }
}
