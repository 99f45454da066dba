/*
 * Defines the common query surface for database back ends. The public ExecuteRows, ExecuteScalar
 * and ExecuteNonScalar methods each call an abstract On* hook that a subclass supplies, then pass
 * the returned DbAccessCmd.Result through ThrowIfError, so failures reach callers as exceptions.
 * Load instead reports failure in a returned Result, which subclasses build with Convert.
 */
using System;
using System.Data;
using Alvovio.Diag;
using Alvovio.Diag.Framework.Ipc;
using Alvovio.Diag.Framework.NativeApi;
using Alvovio.Diag.Framework.NativeApi.Cmd;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Help.Database
{
    public abstract class DbDotNet
    {
        protected abstract DbAccessCmd.Result OnExecuteRows(string sql);
        protected abstract DbAccessCmd.Result OnExecuteScalar(string sql);
        protected abstract DbAccessCmd.Result OnExecuteNonScalar(string sql);

        public abstract Result Load(string datasource, string dbName, string user, SdSecureString password);

        public abstract Result Load(DatabaseCredential credential);
        /// <summary>
        /// Only the Exception and Error statuses throw; Success and any other status, such as
        /// Unknown, return normally. An Error whose Data is not an Exception is thrown as a new
        /// Exception carrying Data's text.
        /// </summary>
        internal void ThrowIfError(DbAccessCmd.Result result)
        {
            if (result.Status == DbAccessCmd.Status.Exception)
                throw (Exception) result.Data;
            if (result.Status == DbAccessCmd.Status.Error)
            {
                var ex = result.Data as Exception;
                if (ex != null)
                    throw ex;
                throw new Exception(result.Data.ToString());
            }
        }

        public DataTable ExecuteRows(string sql)
        {
            DbAccessCmd.Result result = OnExecuteRows(sql);
            ThrowIfError(result);
            // Accepts a DataTable directly, or else the first table of a DataSet. A DataSet with
            // no tables yields an empty DataTable, and any other type, or null, throws an
            // exception that names the returned type.
            var data = result.Data as DataTable;

            if (data == null)
            {
                var dataSet = result.Data as DataSet;
                if (dataSet == null)
                    throw new Exception(string.Format("Did not return valid data.  Returned type: {0}", result.Data == null ? "NULL" : result.Data.GetType().ToString()));
                if (dataSet.Tables.Count > 0)
                    return dataSet.Tables[0];

                return new DataTable();
            }
            return data;
        }
        public string ExecuteScalar(string sql)
        {
            DbAccessCmd.Result result = OnExecuteScalar(sql);
            ThrowIfError(result);
            return result.Data.ToString();
        }
        public void ExecuteNonScalar(string sql)
        {
            DbAccessCmd.Result result = OnExecuteNonScalar(sql);
            ThrowIfError(result);
        }

        protected Result Convert(DbAccessCmd.Result result)
        {
            return new Result(result);
        }
    }
}
