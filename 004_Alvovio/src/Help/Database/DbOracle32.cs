/*
 * Runs Oracle access by calling methods of one OracleDbCmd instance directly, with no command
 * envelope or server, unlike DbOracle64. The instance is created with the object and kept for its
 * lifetime, so Load and later queries share it.
 */
using Alvovio.Diag.Framework.NativeApi.Cmd;

namespace Alvovio.Help.Database
{
    public sealed class DbOracle32 : DbOracleAdo
    {
        private readonly OracleDbCmd _OracleDbCmd = new OracleDbCmd();

        public DbOracle32(bool isAssemblyInPath)
        {
            _OracleDbCmd.IsAssemblyInPath = isAssemblyInPath;
        }

        protected override DbAccessCmd.Result OnLoad(DbAccessCmd.ConnectionInfo connectionInfo)
        {
            return _OracleDbCmd.LoadAssembly(connectionInfo, true);
        }
        protected override DbAccessCmd.Result OnExecuteRows(string sql)
        {
            return _OracleDbCmd.ExecuteRows(sql);
        }
        protected override DbAccessCmd.Result OnExecuteScalar(string sql)
        {
            return _OracleDbCmd.ExecuteScalar(sql);
        }
        protected override DbAccessCmd.Result OnExecuteNonScalar(string sql)
        {
            return _OracleDbCmd.ExecuteNonScalar(sql);
        }

    }
}
