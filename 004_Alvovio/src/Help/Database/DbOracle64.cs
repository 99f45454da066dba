/*
 * Runs Oracle access by packaging each request as a DbAccessCmd.CommandInfo, a command kind plus
 * either connection info or SQL, and handing it to OracleDbCmd.Run together with the
 * NativeApiServer captured at construction. Every call, Load included, passes the same fixed 30000
 * argument and reads its answer only from the out result. The DbDotNet and DbOracleAdo bases then
 * check or convert that result.
 */
using Alvovio.Diag.Framework.NativeApi;
using Alvovio.Diag.Framework.NativeApi.Cmd;

namespace Alvovio.Help.Database
{
    public sealed class DbOracle64 : DbOracleAdo
    {
        /// <summary>
        /// Captured once from NativeApiServer.Current when the object is built, so later changes to
        /// Current do not affect this instance.
        /// </summary>
        private readonly NativeApiServer _ApiServer = NativeApiServer.Current;
        private readonly OracleDbCmd _OracleDbCmd = new OracleDbCmd();

        public DbOracle64(bool isAssemblyInPath)
        {
            _OracleDbCmd.IsAssemblyInPath = isAssemblyInPath;
        }

        protected override DbAccessCmd.Result OnLoad(DbAccessCmd.ConnectionInfo connectionInfo)
        {
            var info = new DbAccessCmd.CommandInfo(DbAccessCmd.Command.Load, connectionInfo);
            DbAccessCmd.Result result;
            _OracleDbCmd.Run(_ApiServer, info, out result, 30000);
            return result;
        }
        protected override DbAccessCmd.Result OnExecuteRows(string sql)
        {
            var info = new DbAccessCmd.CommandInfo(DbAccessCmd.Command.ExecuteRows, sql);
            DbAccessCmd.Result result;
            _OracleDbCmd.Run(_ApiServer, info, out result, 30000);
            return result;
        }
        protected override DbAccessCmd.Result OnExecuteScalar(string sql)
        {
            var info = new DbAccessCmd.CommandInfo(DbAccessCmd.Command.ExecuteScalar, sql);
            DbAccessCmd.Result result;
            _OracleDbCmd.Run(_ApiServer, info, out result, 30000);
            return result;
        }
        protected override DbAccessCmd.Result OnExecuteNonScalar(string sql)
        {
            var info = new DbAccessCmd.CommandInfo(DbAccessCmd.Command.ExecuteNonScalar, sql);
            DbAccessCmd.Result result;
            _OracleDbCmd.Run(_ApiServer, info, out result, 30000);
            return result;
        }
    }
}
