using System;
using System.Data;
using System.Data.OleDb;

namespace Alvovio.Diag.Framework.NativeApi.Cmd
{
    /// <summary>
    /// Oracle access through OLE DB for DbAccess: in this process when the Oracle OLE DB provider is
    /// registered for its bitness, else in the NativeApi host. The open connection is the PersistentState.
    /// Every call answers with a status and, on failure, the error text as its data.
    /// </summary>
    public class DBAccessCommand : NativeApiCmd
    {
        private const string Provider = "OraOLEDB.Oracle";

        public enum CmdStatus
        {
            SUCCESS,
            NORESULTS,
            FAILURE
        }

        public enum DBCommand
        {
            LOADASSEMBLY,
            OPENCONNECTION,
            CLOSECONNECTION,
            EXECUTEROW,
            EXECUTESCALAR,
            EXECUTENONSCALAR
        }

        [Serializable]
        public struct DBData
        {
            public CmdStatus Status;
            public object Data;
        }

        [Serializable]
        public class DBCommandInfo
        {
            public DBCommand CmdType { get; set; }
            public object Parameters { get; set; }
        }

        [Serializable]
        public class ConnectionInfo
        {
            public ConnectionInfo(string dataSource, string dbName, string user, string password)
            {
                DataSource = dataSource;
                DBName = dbName;
                User = user;
                Password = password;
            }

            public string DataSource { get; private set; }
            public string DBName { get; private set; }
            public string User { get; private set; }
            public string Password { get; private set; }
        }

        private OleDbConnection Connection
        {
            get { return PersistentState as OleDbConnection; }
        }

        /// <summary>Whether the Oracle OLE DB provider is registered for this process's bitness (checked when check is set).</summary>
        public DBData LoadAssembly(bool check)
        {
            return Try(() =>
            {
                if (check)
                {
                    bool found = false;
                    foreach (DataRow row in new OleDbEnumerator().GetElements().Rows)
                        found |= Provider.Equals(row["SOURCES_NAME"] as string, StringComparison.OrdinalIgnoreCase);
                    if (!found)
                        return Result(CmdStatus.FAILURE, Provider + " is not registered for this process");
                }
                return Result(CmdStatus.SUCCESS, null);
            });
        }

        public DBData OpenConnection(ConnectionInfo info)
        {
            return Try(() =>
            {
                var builder = new OleDbConnectionStringBuilder { Provider = Provider, DataSource = info.DataSource };
                builder["User ID"] = info.User;
                builder["Password"] = info.Password;
                var connection = new OleDbConnection(builder.ConnectionString);
                connection.Open();
                CloseConnection();
                PersistentState = connection;
                return Result(CmdStatus.SUCCESS, null);
            });
        }

        public DBData CloseConnection()
        {
            if (Connection != null)
                Connection.Dispose();
            PersistentState = null;
            return Result(CmdStatus.SUCCESS, null);
        }

        public DBData ExecuteRows(string sql)
        {
            return Run(command =>
            {
                var table = new DataTable();
                new OleDbDataAdapter(command).Fill(table);
                return Result(CmdStatus.SUCCESS, table);
            }, sql);
        }

        /// <summary>The first column of the first row as text; NORESULTS when there is none.</summary>
        public DBData ExecuteScalar(string sql)
        {
            return Run(command =>
            {
                object value = command.ExecuteScalar();
                return value == null || value is DBNull ? Result(CmdStatus.NORESULTS, null) : Result(CmdStatus.SUCCESS, value.ToString());
            }, sql);
        }

        public DBData ExecuteNonScalar(string sql)
        {
            return Run(command =>
            {
                command.ExecuteNonQuery();
                return Result(CmdStatus.SUCCESS, null);
            }, sql);
        }

        /// <summary>Run the command the info names in the host that server started.</summary>
        public void Run(NativeApiServer server, DBCommandInfo info, ref DBData data, int timeout_ms)
        {
            Run(server, info, out data, timeout_ms);
        }

        protected override object Execute(object parameter)
        {
            var info = (DBCommandInfo)parameter;
            switch (info.CmdType)
            {
                case DBCommand.LOADASSEMBLY: return LoadAssembly(true);
                case DBCommand.OPENCONNECTION: return OpenConnection((ConnectionInfo)info.Parameters);
                case DBCommand.CLOSECONNECTION: return CloseConnection();
                case DBCommand.EXECUTEROW: return ExecuteRows((string)info.Parameters);
                case DBCommand.EXECUTESCALAR: return ExecuteScalar((string)info.Parameters);
                case DBCommand.EXECUTENONSCALAR: return ExecuteNonScalar((string)info.Parameters);
                default: return Result(CmdStatus.FAILURE, "Unknown command " + info.CmdType);
            }
        }

        private DBData Run(Func<OleDbCommand, DBData> execute, string sql)
        {
            if (Connection == null)
                return Result(CmdStatus.FAILURE, "Not connected to the Oracle database.");
            return Try(() =>
            {
                using (var command = new OleDbCommand(sql, Connection))
                    return execute(command);
            });
        }

        private static DBData Try(Func<DBData> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                return Result(CmdStatus.FAILURE, ex.Message);
            }
        }

        private static DBData Result(CmdStatus status, object data)
        {
            return new DBData { Status = status, Data = data };
        }
    }
}
