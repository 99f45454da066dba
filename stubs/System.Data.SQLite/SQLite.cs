// Stub: stands in for the System.Data.SQLite provider (no build of it runs under Mono on Linux Arm).
// It has only the four classes that SQLite.dll (017 SQLiteFactory) names and hands every call on to
// Mono's own provider Mono.Data.Sqlite, which uses the system's libsqlite3.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new SQLiteCommand { Connection = this }; }

        /// <summary>
        /// The rowid of the last row inserted on this connection.
        /// </summary>
        public long LastInsertRowId
        {
            get
            {
                using (var command = Inner.CreateCommand())
                {
                    command.CommandText = "SELECT last_insert_rowid()";
                    return Convert.ToInt64(command.ExecuteScalar());
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SQLiteCommand : DbCommand
    {
        private readonly SqliteCommand _Inner = new SqliteCommand();
        private readonly SQLiteParameterCollection _Parameters = new SQLiteParameterCollection();
        private SQLiteConnection _Connection;

        public override string CommandText { get { return _Inner.CommandText; } set { _Inner.CommandText = value; } }
        public override int CommandTimeout { get { return _Inner.CommandTimeout; } set { _Inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _Inner.CommandType; } set { _Inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _Inner.UpdatedRowSource; } set { _Inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return _Parameters; } }
        protected override DbTransaction DbTransaction { get { return _Inner.Transaction; } set { _Inner.Transaction = (SqliteTransaction)value; } }

        protected override DbConnection DbConnection
        {
            get { return _Connection; }
            set
            {
                _Connection = (SQLiteConnection)value;
                _Inner.Connection = _Connection == null ? null : _Connection.Inner;
            }
        }

        public override void Cancel() { _Inner.Cancel(); }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SQLiteParameter(); }
        public override int ExecuteNonQuery() { return Bound().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Bound().ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Bound().ExecuteReader(behavior); }

        /// <summary>
        /// The inner command with this command's parameters copied in.
        /// </summary>
        private SqliteCommand Bound()
        {
            _Inner.Parameters.Clear();
            foreach (DbParameter p in _Parameters)
            {
                var inner = new SqliteParameter(p.ParameterName, p.DbType) { Direction = p.Direction, Value = p.Value };
                if (p.Size != 0) inner.Size = p.Size;
                _Inner.Parameters.Add(inner);
            }
            return _Inner;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SQLiteDataAdapter : DbDataAdapter
    {
    }

    public class SQLiteParameter : DbParameter
    {
        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    internal class SQLiteParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> _List = new List<DbParameter>();

        public override int Count { get { return _List.Count; } }
        public override object SyncRoot { get { return _List; } }
        public override int Add(object value) { _List.Add((DbParameter)value); return _List.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { _List.Clear(); }
        public override bool Contains(object value) { return _List.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_List).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _List.GetEnumerator(); }
        public override int IndexOf(object value) { return _List.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return _List.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { _List.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { _List.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { _List.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _List[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _List[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _List[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _List[IndexOf(parameterName)] = value; }
    }
}
