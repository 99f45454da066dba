using System;
using Alvovio.Diag.Framework;
using Alvovio.Help.Database;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The Enforce Oracle database as the DLP collectors reach it, and the local tables they fill.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Opens the Enforce database with the given credential: through the Java driver for a Java
        /// credential, otherwise through the native client of this system's bitness.
        /// </summary>
        internal static Result TryGetDbOracle(DlpOracleCredential credential, out DbOracle oracle)
        {
            oracle = DbOracle.Create(credential is IJavaOracleCredentialFields, Environment.Is64BitOperatingSystem, credential.IsAssemblyInPath);
            Result result = oracle.Load(credential);
            if (result.Status != Result.StatusType.Success)
                oracle = null;
            return result;
        }

        /// <summary>
        /// Opens the Enforce database with the stored credential.
        /// </summary>
        internal static Result TryGetDbOracle(out DbOracle oracle)
        {
            DlpOracleCredential credential;
            if (!DlpOracleCredential.TryFind(out credential))
            {
                oracle = null;
                return new Result(Result.StatusType.Error, "No credential for the Enforce database");
            }
            return TryGetDbOracle(credential, out oracle);
        }

        /// <summary>
        /// Opens the Enforce database with the stored credential; a failure is logged in db.
        /// </summary>
        internal static Result TryGetDbOracle(Db db, out DbOracle oracle)
        {
            Result result = TryGetDbOracle(out oracle);
            if (result.Status != Result.StatusType.Success)
                DbLog.Entry(db, DbLog.EntryType.Error, new ObjectName(), result.Message);
            return result;
        }

        /// <summary>
        /// Creates the table in db unless it is there already.
        /// </summary>
        internal static void CreateDLPTable(Db db, Table table)
        {
            new CreateDb(db).TableCreate(table);
        }
    }
}
