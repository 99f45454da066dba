/*
 * Runs Oracle access through a JbcCmd built from Java-side settings, and _JbcCmd is assigned only
 * in Load(DatabaseCredential), so that call must succeed before any query. Queries catch every
 * exception, log it, and return it as an Exception-status result. DbDotNet.ThrowIfError then
 * rethrows it, so callers still see the failure after it has been logged. Non-scalar commands and
 * the string-based Load are not supported and throw NotSupportedException.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Ipc;
using Alvovio.Diag.Framework.NativeApi.Cmd;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Help.Database
{
    public class DbOracleJdbc : DbOracle
    {
        private JbcCmd _JbcCmd;
        protected override DbAccessCmd.Result OnExecuteRows(string sql)
        {
            try
            {
                var result = _JbcCmd.ExecuteRows(sql, 30000);
                return new DbAccessCmd.Result(DbAccessCmd.Status.Success, result);
            }
            catch(Exception ex)
            {
                ex.ReportTo(ReportException.To.Log);
                return new DbAccessCmd.Result(DbAccessCmd.Status.Exception, ex);
            }
        }
        protected override DbAccessCmd.Result OnExecuteScalar(string sql)
        {
            try
            {
                string result = _JbcCmd.ExecuteScalar(sql, 30000);
                return new DbAccessCmd.Result(DbAccessCmd.Status.Success, result);
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Log);
                return new DbAccessCmd.Result(DbAccessCmd.Status.Exception, ex);
            }
        }
        protected override DbAccessCmd.Result OnExecuteNonScalar(string sql)
        {
            // Thrown directly rather than returned as a result, so ExecuteNonScalar on this type
            // always throws, and nothing is logged first.
            throw new NotSupportedException();
        }

        public override Result Load(string datasource, string dbName, string user, SdSecureString password)
        {
            throw new NotSupportedException();
        }
        public override Result Load(DatabaseCredential credential)
        {
            var cred = credential as IJavaOracleCredentialFields;
            if (cred == null)
                return new Result(Alvovio.Help.Database.Result.StatusType.Error, "Can't cast credential to IJavaOracleCredentialFields");
            // Collects the Java runtime, the jar list, and the JDBC driver, URL, user and
            // plain-text password into one settings object for JbcCmd.
            var javaSettings = new JdbcSettingsDotNet()
            {
                Jars = cred.Jars.Value,
                Java = cred.Java.Value,
                JdbcSettings = new JdbcSettings
                {
                    Driver = cred.Driver.Value,
                    Password = cred.Password.Value.GetStringInsecure(),
                    Url = cred.Url.Value,
                    Username = cred.Username.Value
                }
            };
            try
            {
                // Each successful Load replaces the previous JbcCmd. If construction throws, the
                // exception is logged and returned in an Exception result, and _JbcCmd keeps its
                // earlier value.
                _JbcCmd = new JbcCmd(javaSettings);
                return new Result(Alvovio.Help.Database.Result.StatusType.Success, string.Empty);
            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.Log);
                return new Result(Alvovio.Help.Database.Result.StatusType.Exception, string.Empty, ex);
            }
        }
    }
}
