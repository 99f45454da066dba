using System;
using System.Data;
using System.Data.OracleClient;

namespace Alvovio.Diag.Framework.NativeApi.Cmd
{
    /// <summary>
    /// Oracle access through ADO.NET (System.Data.OracleClient over the installed Oracle client). DbOracle32
    /// calls it in this process, DbOracle64 through the NativeApi host; the open connection is the PersistentState.
    /// </summary>
    public class OracleDbCmd : DbAccessCmd
    {
        /// <summary>Set by the callers from the credential.</summary>
        public bool IsAssemblyInPath { get; set; }

        private OracleConnection Connection
        {
            get { return PersistentState as OracleConnection; }
        }

        /// <summary>Connect with the connection info; open is false only to check that the client loads.</summary>
        public override Result LoadAssembly(ConnectionInfo info, bool open)
        {
            try
            {
                var connection = new OracleConnection(ConnectionString(info));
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

        public override Result ExecuteRows(string sql)
        {
            return Run(command =>
            {
                var table = new DataTable();
                new OracleDataAdapter(command).Fill(table);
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

        private Result Run(Func<OracleCommand, object> execute, string sql)
        {
            if (Connection == null)
                return new Result(Status.Error, "Not connected to the Oracle database.");
            try
            {
                using (var command = new OracleCommand(sql, Connection))
                    return new Result(Status.Success, execute(command));
            }
            catch (Exception ex)
            {
                return new Result(Status.Exception, ex);
            }
        }

        /// <summary>A TNS name or connect string as the data source, else server, port and service name.</summary>
        private static string ConnectionString(ConnectionInfo info)
        {
            var builder = new OracleConnectionStringBuilder { UserID = info.User, Password = info.Password };
            builder.DataSource = !string.IsNullOrEmpty(info.DataSource)
                ? info.DataSource
                : string.Format("(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA=(SERVICE_NAME={2})))",
                                info.Server, string.IsNullOrEmpty(info.Port) ? "1521" : info.Port, info.DbName);
            return builder.ConnectionString;
        }
    }
}
