using System;
using Alvovio.Diag.Framework;
using Alvovio.Help.Database;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Opens the Enforce database with the Enforce credential: through the product's JDBC driver for
    /// a Java credential, else through the Oracle client (in this process, or in the NativeApi host
    /// from a 64-bit process).
    /// </summary>
    internal static class Utils
    {
        public static Result TryGetDbOracle(DlpOracleCredential credential, out DbOracle oracle)
        {
            oracle = DbOracle.Create(credential is DlpOracleJavaCredential, Environment.Is64BitProcess, credential.IsAssemblyInPath);
            Result result = oracle.Load(credential);
            if (result.Status != Result.StatusType.Success)
                oracle = null;
            return result;
        }

        /// <summary>With the saved Enforce credential (or the default one).</summary>
        public static Result TryGetDbOracle(out DbOracle oracle)
        {
            return TryGetDbOracle(DlpOracleCredential.Credential, out oracle);
        }

        public static Result TryGetDbOracle(Db db, out DbOracle oracle)
        {
            return TryGetDbOracle(out oracle);
        }
    }
}
