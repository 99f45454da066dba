using System.Data;
using System.Data.Common;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// A database that runs a select and gives its rows (the source of a DbQuery).
    /// </summary>
    public interface IExecuteRows
    {
        DataTable ExecuteRows(string sql);
    }

    /// <summary>
    /// The manager's own database: Microsoft SQL Server or the embedded database, reached with the
    /// console's database credential.
    /// </summary>
    public interface IEpSql : IExecuteRows
    {
        bool IsSqlServer { get; }
        bool IsCredentialsValid { get; }
        bool IsTrustedAuth { get; }
    }

    public static class EpSqlFactory
    {
        /// <summary>
        /// The manager's database through the console's credential (EpCredential.Credential); each
        /// call gives a new object, so it tells the credential's state at the time of the call.
        /// </summary>
        public static IEpSql Create()
        {
            return new EpSql(EpCredential.Credential);
        }
    }

    /// <summary>
    /// Runs each select on a connection of its own, opened with the credential's connection string
    /// and closed when the rows are read.
    /// </summary>
    internal class EpSql : IEpSql
    {
        private readonly EpCredential _Credential;

        internal EpSql(EpCredential credential)
        {
            _Credential = credential;
        }

        public bool IsSqlServer
        {
            get { return _Credential is EpCredentialMsSql; }
        }

        /// <summary>True when the credential's last connection test passed.</summary>
        public bool IsCredentialsValid
        {
            get { return _Credential.Status == DatabaseCredential.StatusType.Ok; }
        }

        /// <summary>SQL Server with Windows (integrated) authentication: no user name given.</summary>
        public bool IsTrustedAuth
        {
            get
            {
                var msSql = _Credential as EpCredentialMsSql;
                return msSql != null && msSql.IsTrusted;
            }
        }

        public DataTable ExecuteRows(string sql)
        {
            using (DbConnection connection = _Credential.CreateConnection())
            {
                connection.ConnectionString = _Credential.ConnectionString;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    var table = new DataTable();
                    using (DbDataReader reader = command.ExecuteReader())
                        table.Load(reader);
                    return table;
                }
            }
        }
    }
}
