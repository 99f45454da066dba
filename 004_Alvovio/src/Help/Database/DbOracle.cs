/*
 * Chooses an Oracle back end. The JDBC flag wins over bitness, so Create(true, false, x) returns
 * DbOracleJdbc and ignores isAssemblyInPath; otherwise bitness picks DbOracle64 or DbOracle32.
 */
using Alvovio.Diag.Framework.NativeApi.Cmd;

namespace Alvovio.Help.Database
{
    public abstract class DbOracle : DbDotNet
    {
        public static DbOracle Create(bool isJdbcConnection, bool is64BitSystem, bool isAssemblyInPath)
        {
            if (isJdbcConnection)
                return new DbOracleJdbc();
            if (is64BitSystem)
                return new DbOracle64(isAssemblyInPath);
            return new DbOracle32(isAssemblyInPath);
        }
    }
}
