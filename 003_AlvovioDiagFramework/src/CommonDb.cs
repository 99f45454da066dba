/*
 * Wraps a single ADO.NET connection whose connections, commands, parameters, data adapters and
 * dialect-specific queries all come from an IDbFactory. Open, OpenMSSQLWithConnectString or
 * CopyFrom must run before any command helper, because every helper attaches its command to the
 * shared connection field. The text helpers log failures through DebugLog. They replace a provider
 * DbException with this framework's DbException. The scalar and non-query helpers also retry, with
 * a short sleep, while an InvalidOperationException message contains "ocked". Close disposes and
 * drops the connection, so the next Open builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;

[assembly: CLSCompliant(true)]
namespace Alvovio.Diag.Framework
{
    public class CommonDb
    {
        public ObjectName Source { get; private set; }
        public string DbName { get; set; }
        public string DataSource { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Attempt limit for the retrying helpers: 3000 tries with a 5 ms sleep after each locked
        /// failure is roughly 15 seconds of pauses before a helper gives up.
        /// </summary>
        private const int MAX_LOCKED_DB = 3000;
        /// <summary>
        /// Used twice: as the sleep in milliseconds between locked retries, and as the number of
        /// attempts Open makes at creating the connection object.
        /// </summary>
        private const int MAX_LOCKED_DB_PAUSE = 5; // ms

        /// <summary>
        /// Replaced by OpenMSSQLWithConnectString and CopyFrom, so the factory in use can differ
        /// from the one given to the constructor.
        /// </summary>
        private Alvovio.Help.IDbFactory _DbFactory = null;

        /// <summary>
        /// The one connection every command helper uses; CopyFrom can make two instances hold the
        /// same object, and then Close on either closes it for both.
        /// </summary>
        private DbConnection m_ConnDB = null;

        // are they inside of a transaction
        internal bool IsTransactionInProgress = false;
        internal List<string> TransactionParents = null;

        /// <summary>
        /// Reports Closed while no connection object exists, which is the case before the first
        /// Open and again after Close.
        /// </summary>
        public ConnectionState State
        {
            get
            {
                if (m_ConnDB != null) return m_ConnDB.State;
                else return ConnectionState.Closed;
            }
        }
        public bool IsConnectionOpen
        {
            get
            {
                // ConnectionState is a flags enum, so any state other than exactly Open, including
                // Broken or Connecting, gives false.
                if (State != ConnectionState.Open) return false;
                return true;
            }
        }

        /// <summary>
        /// Gives an empty ObjectName as the source; no connection is created until Open.
        /// </summary>
        public CommonDb(Alvovio.Help.IDbFactory dbFactory)
            : this(dbFactory, new ObjectName())
        {
        }

        /// <summary>
        /// A database of the given type, named as the EV collectors name it: SQL Server, through
        /// SqlServerFactory (the factory OpenMSSQLWithConnectString switches to).
        /// </summary>
        public CommonDb(Alvovio.Help.DBType dbType)
            : this(dbType == Alvovio.Help.DBType.SQLServer ? new Alvovio.Help.SqlServerFactory() : throw new NotSupportedException(dbType.ToString()))
        {
        }

        /// <summary>
        /// Only stores the factory and source; the connection object is created lazily by Open.
        /// </summary>
        public CommonDb(Alvovio.Help.IDbFactory dbFactory, ObjectName source)
        {
            Source = source;

            // A null factory is not rejected here; it fails later, at the first CreateConnection
            // or CreateCommand.
            _DbFactory = dbFactory;}

        /// <summary>
        /// Leaves both Source and the factory unset, so a factory has to arrive through
        /// OpenMSSQLWithConnectString or CopyFrom before any other member that uses it.
        /// </summary>
        public CommonDb(): base() { }


        /// <summary>
        /// The connection object is created once and then reused. The connection string is rebuilt
        /// from the current properties on every call and applied only when the connection is not
        /// open. A provider DbException closes the connection and is rethrown.
        /// </summary>
        public virtual void Open(bool read_only = false, bool throwExceptionIfError = true)
        {
            try
            {
                if (m_ConnDB == null)
                {
                    // Up to five attempts at creating the connection object, with no pause between
                    // them. Only a provider DbException whose message contains "Failed to
                    // initialize logging" is retried. For example, a failure at j = 4 meets 4 >= 4
                    // and is rethrown.
                    for (int j = 0; j < MAX_LOCKED_DB_PAUSE; j++)
                        try
                        {
                            m_ConnDB = _DbFactory.CreateConnection();
                            break;
                        }
                        catch (System.Data.Common.DbException e)
                        {
                            if ((j >= MAX_LOCKED_DB_PAUSE - 1) || (!e.Message.Contains("Failed to initialize logging")))
                                throw;
                        }
                }

                // Built from DataSource, DbName, UserName and Password as they stand now, so
                // changes to those properties take effect on the next Open of a closed connection.
                string cs = _DbFactory.ConnectionString(DataSource, DbName, UserName, Password, read_only);
                // ADO.NET does not allow ConnectionString to change on an open connection, so a
                // call on an already-open connection keeps its old settings and only logs.
                if (m_ConnDB.State != ConnectionState.Open)
                {
                    m_ConnDB.ConnectionString = cs;
                    m_ConnDB.Open();
                }
                DebugLog.Current.Write("Db.Open", DebugLog.EntryType.Debugging, string.Format("Source: {0}, Database opened.", DbName));
            }
            catch (System.Data.Common.DbException ex)
            {
                DebugLog.Current.Write("Db.Open", DebugLog.EntryType.Error, string.Format("Source: {0}, DbException: {1}", DbName, ex.Message));
                // The connection can still be null here when every creation attempt failed.
                if (m_ConnDB != null)
                    m_ConnDB.Close();
                throw;
            }
        }

        public virtual void OpenMSSQLWithConnectString(string dbConnectString)
        {
            // Switches this instance to SQL Server for good: the later Open, the command helpers
            // and LastInsertRowId all use the new factory from here on.
            Source = new ObjectName();
            _DbFactory = new Alvovio.Help.SqlServerFactory();
            try
            {
                if (m_ConnDB == null)
                {
                    m_ConnDB = _DbFactory.CreateConnection();
                }

                // Unlike Open, the caller's string is applied before the state check and is used
                // exactly as given, without going through the factory.
                m_ConnDB.ConnectionString = dbConnectString;
                if (m_ConnDB.State != ConnectionState.Open)
                {
                    m_ConnDB.Open();
                }
                DebugLog.Current.Write("Db.OpenbyConnectString", DebugLog.EntryType.Debugging, string.Format("ConnectionString: {0}, Database opened.", m_ConnDB.ConnectionString));
            }
            catch (System.Data.Common.DbException ex)
            {
                DebugLog.Current.Write("Db.OpenbyConnectString", DebugLog.EntryType.Error, string.Format("ConnectionString: {0}, DbException: {1}", m_ConnDB.ConnectionString, ex.Message));
                m_ConnDB.Close();
                throw;
            }
        }

        /// <summary>
        /// Stores the four values in the properties, so a later parameterless Open reuses them. On
        /// a Db the virtual call reaches Db's override, which replaces DataSource with FileName.
        /// </summary>
        public virtual void Open(string DataSource, string DBName, string username, string password)
        {
            this.DataSource = DataSource;
            DbName = DBName;
            UserName = username;
            Password = password;
            Open(false, true);
        }

        /// <summary>
        /// The connection object is released after disposal, so a later Open creates a fresh one.
        /// ObjectDisposedException is swallowed so that a second Close does not throw.
        /// </summary>
        public void Close()
        {
            // Closing twice is harmless: the first call nulls the field, so the second finds
            // nothing to do.
            if (m_ConnDB != null)
            {
                try
                {
                    m_ConnDB.Close();
                    m_ConnDB.Dispose();
                }
                catch (ObjectDisposedException)
                {
                }
                // Cleared even when disposal threw ObjectDisposedException, so the next Open
                // creates a new connection object.
                m_ConnDB = null;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. Null means no row came back. A
        /// database NULL comes back as DBNull, whose ToString is an empty string, so a caller can
        /// tell the two cases apart.
        /// </summary>
        internal string ExecuteScalar(string sql, bool isDisplayError)
        {
            // Each pass builds a new command; only a locked InvalidOperationException leads to
            // another pass, and every other path returns or throws.
            for (int i = 0; i < MAX_LOCKED_DB; i++)
            {
                try
                {
                    using (DbCommand commandDB = _DbFactory.CreateCommand())
                    {
                        commandDB.Connection = m_ConnDB;
                        commandDB.CommandText = sql;
                        commandDB.CommandType = CommandType.Text;
                        object objValue = commandDB.ExecuteScalar();
                        if (objValue == null)
                            return null;
                        else
                            return objValue.ToString();
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, DBException: {2}", DbName, sql, ex.Message));
                    // The caller gets this framework's DbException carrying the provider's message
                    // and the provider's own inner exception, not the provider exception itself.
                    DbException dbException = new DbException(ex.Message, ex.InnerException);
                    throw dbException;
                }
                catch (OverflowException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, OverflowException: {2}", DbName, sql, ex.Message));
                    throw;
                }
                catch (NullReferenceException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                    throw;
                }
                catch (InvalidOperationException ex)
                {
                    // The closed-connection case is logged and rethrown at once, without retrying.
                    if (ex.Message.CompareTo("Database is not open") == 0)
                    {
                        DebugLog.Current.Write("Db.ExecuteScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, InvalidOperationException: {2}", DbName, sql, ex.Message));
                        throw;
                    }
                    // No message is given to user if we are waiting for the lock to be released.
                    // The MAX_LOCKED_DB is a safety valve to assure if it is not released due to a but
                    // the process can end.
                    if ((i < MAX_LOCKED_DB) && (ex.Message.Contains("ocked")))
                    {
                        // The sleep is 5 ms, so the full 3000 attempts wait about 15 seconds in
                        // all.
                        Thread.Sleep(MAX_LOCKED_DB_PAUSE);
                        continue;
                    }

                    // If we have tried a bunch of times, we will give a message.
                    if (isDisplayError)
                    {
                        DebugLog.Current.Write("Db.ExecuteScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, isDisplayError == true", DbName, sql));
                    }
                    throw;
                }
            }
            // Reached only when all 3000 attempts hit a lock, and the result is then the same null
            // as an empty query.
            return null;
        }

        /// <summary>
        /// Same retry and error handling as the string ExecuteScalar; the raw scalar is turned into
        /// bytes by SdConvert.ChangeType.
        /// </summary>
        internal byte[] ExecuteScalarBlob(string sql, bool isDisplayError)
        {
            for (int i = 0; i < MAX_LOCKED_DB; i++)
            {
                try
                {
                    using (DbCommand commandDB = _DbFactory.CreateCommand())
                    {
                        commandDB.Connection = m_ConnDB;
                        commandDB.CommandText = sql;
                        commandDB.CommandType = CommandType.Text;
                        return SdConvert.ChangeType(commandDB.ExecuteScalar(), (byte[])null);
                    }

                }
                catch (System.Data.Common.DbException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteScalarBlob", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, DbException: {2}", DbName, sql, ex.Message));
                    DbException dbException = new DbException(ex.Message, ex.InnerException);

                    throw dbException;
                }
                catch (OverflowException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteScalarBlob", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, OverflowException: {2}", DbName, sql, ex.Message));
                    throw;
                }
                catch (NullReferenceException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteScalarBlob", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                    throw;
                }
                catch (InvalidOperationException ex)
                {
                    if (ex.Message.CompareTo("Database is not open") == 0)
                    {
                        DebugLog.Current.Write("Db.ExecuteScalarBlob", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, InvalidOperationException: {2}", DbName, sql, ex.Message));
                        throw;
                    }
                    // No message is given to user if we are waiting for the lock to be released.
                    // The MAX_LOCKED_DB is a safety valve to assure if it is not released due to a but
                    // the process can end.
                    if ((i < MAX_LOCKED_DB) && (ex.Message.Contains("ocked")))
                    {
                        Thread.Sleep(MAX_LOCKED_DB_PAUSE);
                        continue;
                    }

                    // If we have tried a bunch of times, we will give a message.
                    if (isDisplayError)
                    {
                        DebugLog.Current.Write("Db.ExecuteScalarBlob", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, isDisplayError == true", DbName, sql));
                    }
                    throw;
                }
            }
            // All attempts locked: null, the same as a query with no value.
            return null;
        }


        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery. -1 comes back both after all locked
        /// retries and, by ADO.NET convention, for statements that report no row count.
        /// </summary>
        internal int ExecuteNonScalar(string sql, bool isDisplayError)
        {
            for (int i = 0; i < MAX_LOCKED_DB; i++)
            {
                try
                {
                    using (DbCommand commandDB = _DbFactory.CreateCommand())
                    {
                        commandDB.Connection = m_ConnDB;
                        commandDB.CommandText = sql;
                        commandDB.CommandType = CommandType.Text;
                        return commandDB.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, DbException: {2}", DbName, sql, ex.Message));
                    DbException dbException = new DbException(ex.Message, ex.InnerException);
                    throw dbException;
                }
                catch (InvalidOperationException ex)
                {
                    // No message is given to user if we are waiting for the lock to be released.
                    // The MAX_LOCKED_DB is a safety valve to assure if it is not released due to a but
                    // the process can end.
                    if ((i < MAX_LOCKED_DB) && (ex.Message != "Database is not open") && (ex.Message.Contains("ocked")))
                    {
                        Thread.Sleep(MAX_LOCKED_DB_PAUSE);
                        continue;
                    }
                    // Every InvalidOperationException that is not retried is logged, since
                    // isDisplayError is not consulted in this overload.
                    DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, InvalidOperationException: {2}", DbName, sql, ex.Message));
                    throw;
                }
                catch (StackOverflowException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, StackOverflowException: {2}", DbName, sql, ex.Message));
                    throw;
                }
                catch (NullReferenceException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                    throw;
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps the framework value type to a DbType. Any type outside the six cases keeps the
        /// provider's default DbType.
        /// </summary>
        private DbParameter MakeDbParameter(FieldValue value)
        {
            DbParameter parameter = _DbFactory.CreateParameter();
            parameter.ParameterName = value.ParamName;
            switch (value.Type)
            {
                case FieldValue.ValueType.Blob: parameter.DbType = DbType.Binary; break;
                case FieldValue.ValueType.Bool: parameter.DbType = DbType.Boolean; break;
                case FieldValue.ValueType.DateTime: parameter.DbType = DbType.DateTime; break;
                case FieldValue.ValueType.Int32: parameter.DbType = DbType.Int32; break;
                case FieldValue.ValueType.Int64: parameter.DbType = DbType.Int64; break;
                case FieldValue.ValueType.String: parameter.DbType = DbType.String; break;
            }
            // A negative SizeBytes leaves Size for the provider to infer; zero and positive values
            // are set as given.
            if (value.SizeBytes >= 0) parameter.Size = value.SizeBytes;
            parameter.Value = value.Value;

            return parameter;
        }

        /// <summary>
        /// Only the Value of each pair is used; the parameter name comes from FieldValue.ParamName,
        /// not from the key.
        /// </summary>
        internal int ExecuteNonScalar(string sql, List<KeyValuePair<string, FieldValue>> parameters, bool isDisplayError)
        {
            for (int i = 0; i < MAX_LOCKED_DB; i++)
            {
                try
                {
                    using (DbCommand commandDB = _DbFactory.CreateCommand())
                    {
                        commandDB.Connection = m_ConnDB;
                        commandDB.CommandText = sql;
                        commandDB.CommandType = CommandType.Text;

                        // Parameters are rebuilt on every retry because each attempt has a new
                        // command. A null list throws NullReferenceException, which the catch
                        // below logs and rethrows.
                        foreach (var parameter in parameters)
                        {
                            commandDB.Parameters.Add(MakeDbParameter(parameter.Value));
                        }
                        return commandDB.ExecuteNonQuery();
                    }
                }
                catch (System.Data.Common.DbException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, DbException: {2}", DbName, sql, ex.Message));
                    DbException dbException = new DbException(ex.Message, ex.InnerException);
                    throw dbException;
                }
                catch (InvalidOperationException ex)
                {
                    // No message is given to user if we are waiting for the lock to be released.
                    // The MAX_LOCKED_DB is a safety valve to assure if it is not released due to a but
                    // the process can end.
                    if ((i < MAX_LOCKED_DB) && (ex.Message.Contains("ocked")))
                    {
                        Thread.Sleep(MAX_LOCKED_DB_PAUSE);
                        continue;
                    }
                    DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, InvalidOperationException: {2}", DbName, sql, ex.Message));
                    throw;
                }
                catch (StackOverflowException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, StackOverflowException: {2}", DbName, sql, ex.Message));
                    throw;
                }
                catch (NullReferenceException ex)
                {
                    DebugLog.Current.Write("Db.ExecuteNonScalar", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                    throw;
                }
            }
            return -1;
        }

        /// <summary>
        /// Runs once, without the lock retries. An InvalidOperationException such as a closed
        /// connection passes out unlogged.
        /// </summary>
        internal DataTable SqlDataTable(string sql, string tableName, bool isDisplayError, DataTable dataTable = null)
        {
            DataTable dt;
            try
            {
                using (DbDataAdapter dbDA = _DbFactory.CreateDataAdaptor())
                {
                    dbDA.SelectCommand = _DbFactory.CreateCommand();
                    dbDA.SelectCommand.CommandText = sql;
                    dbDA.SelectCommand.CommandType = CommandType.Text;
                    dbDA.SelectCommand.Connection = m_ConnDB;
                    // The default name is used only when a new table is created; a table passed in
                    // keeps its own name.
                    if (string.IsNullOrEmpty(tableName)) tableName = "dt";

                    if (dataTable != null)
                    {
                        dt = dataTable;
                        // Clear removes the rows but keeps the columns, so Fill appends the new
                        // rows to the existing schema.
                        dt.Clear();
                    }
                    else
                    {
                        dt = new DataTable(tableName);
                    }

                    dbDA.Fill(dt);
                    return dt;
                }
            }
            catch (System.Data.Common.DbException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, DbException: {2}", DbName, sql, ex.Message));
                DbException dbException = new DbException(ex.Message, ex.InnerException);
                throw dbException;
            }
            catch (OverflowException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, OverflowException: {2}", DbName, sql, ex.Message));
                throw;
            }
            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Fills one DataTable per result set; the adapter names them Table, Table1 and so on. No
        /// retry.
        /// </summary>
        internal DataSet SqlDataSet(string sql, string dataSetName, bool isDisplayError, DataSet dataSet = null)
        {
            DataSet ds;
            try
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Debugging, "DB: ExecuteMultipleRows");
                using (DbDataAdapter dbDA = _DbFactory.CreateDataAdaptor())
                {
                    dbDA.SelectCommand = _DbFactory.CreateCommand();
                    dbDA.SelectCommand.CommandText = sql;
                    dbDA.SelectCommand.CommandType = CommandType.Text;
                    dbDA.SelectCommand.Connection = m_ConnDB;
                    if (string.IsNullOrEmpty(dataSetName)) dataSetName = "ds";

                    if (dataSet != null)
                    {
                        ds = dataSet;
                        // DataSet.Clear empties every table's rows but keeps the tables, so
                        // refilling reuses them.
                        ds.Clear();
                    }
                    else
                    {
                        ds = new DataSet(dataSetName);
                    }

                    dbDA.Fill(ds);

                    return ds;
                }
            }
            catch (System.Data.Common.DbException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, DbException: {2}", DbName, sql, ex.Message));
                DbException dbException = new DbException(ex.Message, ex.InnerException);
                throw dbException;
            }
            catch (OverflowException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, OverflowException: {2}", DbName, sql, ex.Message));
                throw;
            }
            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.SqlDataTable", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// The command is disposed when the method returns, but the reader it opened is handed
        /// back; the caller owns it and must dispose it.
        /// </summary>
        internal DbDataReader ExecuteReader(string sql)
        {
            try
            {
                // Only NullReferenceException is logged; provider errors reach the caller
                // unwrapped.
                using (DbCommand commandDB = _DbFactory.CreateCommand())
                {
                    commandDB.CommandText = sql;
                    commandDB.Connection = m_ConnDB;
                    commandDB.CommandType = CommandType.Text;
                    return commandDB.ExecuteReader();
                }
            }
            catch (NullReferenceException ex)
            {
                DebugLog.Current.Write("Db.ExecuteReader", DebugLog.EntryType.Error, string.Format("Source: {0}, Sql: {1}, NullReferenceException: {2}", DbName, sql, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// The first column of the first row (null when there is none), with the values bound as
        /// parameters.
        /// </summary>
        internal object ExecuteScalar(string sql, params DbParameter[] parameters)
        {
            using (DbCommand commandDB = _DbFactory.CreateCommand())
            {
                commandDB.CommandText = sql;
                commandDB.Connection = m_ConnDB;
                commandDB.CommandType = CommandType.Text;
                commandDB.Parameters.AddRange(parameters);
                // Errors pass straight to the caller, with no retry, no logging and no wrapping,
                // unlike the string-returning overload.
                return commandDB.ExecuteScalar();
            }
        }

        /// <summary>
        /// Shares the other instance's connection object, not a copy. The factory comes from the
        /// argument. Source, DbName and the credentials are not copied.
        /// </summary>
        internal void CopyFrom(CommonDb db, Alvovio.Help.IDbFactory dbFactory)
        {
            m_ConnDB = db.m_ConnDB;
            _DbFactory = dbFactory;
        }

        /// <summary>
        /// True only when the factory's table query returns at least one row. Any exception,
        /// including one from a closed connection, counts as false.
        /// </summary>
        public bool IsValidTable(string table)
        {
            try
            {
                using (DbDataReader dataReader = this.ExecuteReader(_DbFactory.GetValidTableQuery(table)))
                {
                    if (dataReader.HasRows)
                        return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        internal long LastInsertRowId()
        {
            // How the id is read is left to the factory, which gets the live connection.
            return _DbFactory.GetLastInsertRowID(m_ConnDB);
        }
    }
}
