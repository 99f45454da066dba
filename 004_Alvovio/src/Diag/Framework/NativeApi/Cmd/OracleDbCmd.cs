using System;
using System.Data;
using System.Data.Common;
using System.Reflection;

namespace Alvovio.Diag.Framework.NativeApi.Cmd
{
    /// <summary>
    /// Oracle access through the Oracle client's ADO.NET provider, Oracle.DataAccess.dll, loaded at run
    /// time: by name when the assembly is in the path (IsAssemblyInPath), else from the program's
    /// directory, where the Oracle client download puts it with its native DLLs. DbOracle32 calls it in
    /// this process, DbOracle64 through the NativeApi host; the open connection is the PersistentState.
    /// </summary>
    public class OracleDbCmd : DbAccessCmd
    {
        public const string ClientAssembly = "Oracle.DataAccess";
        private const string FactoryType = "Oracle.DataAccess.Client.OracleClientFactory";
        private const int DefaultPort = 1521;

        /// <summary>Set by the callers from the credential.</summary>
        public bool IsAssemblyInPath { get; set; }

        private DbProviderFactory _Factory;

        private DbConnection Connection
        {
            get { return PersistentState as DbConnection; }
        }

        /// <summary>Connect with the connection info; open is false only to check that the client loads.</summary>
        public override Result LoadAssembly(ConnectionInfo info, bool open)
        {
            try
            {
                _Factory = LoadFactory();
                var connection = _Factory.CreateConnection();
                connection.ConnectionString = ConnectionString(info);
                if (open)
                {
                    connection.Open();
                    if (Connection != null)
                        Connection.Dispose();
                    PersistentState = connection;
                }
                return new Result(Status.Success, "Connected");
            }
            catch (Exception ex)
            {
                return new Result(Status.Exception, ex);
            }
        }

        private DbProviderFactory LoadFactory()
        {
            Assembly client = IsAssemblyInPath
                ? Assembly.Load(ClientAssembly)
                : VerifiedAssembly.LoadFromExeDir(ClientAssembly + ".dll");
            var type = client.GetType(FactoryType, true);
            return (DbProviderFactory) type.GetField("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }

        public override Result ExecuteRows(string sql)
        {
            return Run(command =>
            {
                var table = new DataTable();
                var adapter = _Factory.CreateDataAdapter();
                adapter.SelectCommand = command;
                adapter.Fill(table);
                return table;
            }, sql);
        }

        public override Result ExecuteScalar(string sql)
        {
            return Run(command => command.ExecuteScalar() ?? "", sql);
        }

        public override Result ExecuteNonScalar(string sql)
        {
            return Run(command => command.ExecuteNonQuery(), sql);
        }

        private Result Run(Func<DbCommand, object> execute, string sql)
        {
            if (Connection == null)
                return new Result(Status.Error, "Not connected to the Oracle database.");
            try
            {
                using (var command = Connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return new Result(Status.Success, execute(command));
                }
            }
            catch (Exception ex)
            {
                return new Result(Status.Exception, ex);
            }
        }

        /// <summary>
        /// The data source is the given TNS name or descriptor, else a descriptor of server, port
        /// (1521 when none is given) and SID; user and password as given.
        /// </summary>
        public static string ConnectionString(ConnectionInfo info)
        {
            var builder = new DbConnectionStringBuilder();
            builder["Data Source"] = !string.IsNullOrEmpty(info.DataSource)
                ? info.DataSource
                : string.Format("(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA=(SID={2})))",
                                info.Server, info.Port > 0 ? info.Port : DefaultPort, info.DbName);
            builder["User Id"] = info.User;
            builder["Password"] = info.Password;
            return builder.ConnectionString;
        }
    }
}
