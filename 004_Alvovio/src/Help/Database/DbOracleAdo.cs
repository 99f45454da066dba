/*
 * Turns Oracle credentials into a DbAccessCmd.ConnectionInfo, hands it to the subclass's OnLoad
 * hook, and then wraps the answer with Convert. As a result, Load failures come back as a Result
 * status rather than as an exception. DbOracle32 and DbOracle64 derive from this class and supply
 * OnLoad along with the query hooks.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework.NativeApi.Cmd;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Help.Database
{
    public abstract class DbOracleAdo : DbOracle
    {
        #region Load
        public override Result Load(DatabaseCredential credential)
        {
            // A credential of another type, or a null credential, gives an Error result instead of
            // throwing.
            var cred = credential as IOracleCredentialFields;
            if (cred == null)
                return new Result(Result.StatusType.Error, "Can't cast credential to IOracleCredentialFields");

            // When the user connection string is displayed, it becomes DataSource on its own.
            // Otherwise DataSource is empty and the database, server and port are sent as separate
            // fields. In both cases the secure password is turned into a plain string here.
            DbAccessCmd.ConnectionInfo connectionInfo = cred.UserConnString.IsDisplayed
                                                                ? new DbAccessCmd.ConnectionInfo
                                                                    {
                                                                        DataSource = cred.UserConnString.Value,
                                                                        User = cred.Username.Value,
                                                                        Password =
                                                                            cred.Password.Value.GetStringInsecure()
                                                                    }
                                                                : new DbAccessCmd.ConnectionInfo
                                                                    {
                                                                        DataSource = string.Empty,
                                                                        DbName = cred.Database.Value,
                                                                        User = cred.Username.Value,
                                                                        Password =
                                                                            cred.Password.Value.GetStringInsecure(),
                                                                        Server = cred.Server.Value,
                                                                        Port = cred.Port.Value
                                                                    };
            return Convert(OnLoad(connectionInfo));
        }

        protected abstract DbAccessCmd.Result OnLoad(DbAccessCmd.ConnectionInfo connectionInfo);

        public override Result Load(string datasource, string dbName, string user, SdSecureString password)
        {
            // Unlike the credential overload, this overload does not consult any connection-string
            // display flag and passes the four values straight to the ConnectionInfo constructor.
            var connectionInfo = new DbAccessCmd.ConnectionInfo(datasource, dbName, user, password.GetStringInsecure());
            return Convert(OnLoad(connectionInfo));
        }
        #endregion
    }
}
