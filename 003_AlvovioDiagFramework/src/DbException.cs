using System.Data.Common;
using System;

using Alvovio.Diag.Framework;
namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Because this derives from the ADO.NET DbException, catch clauses for that type also catch
    /// this one.
    /// </summary>
    public class DbException: System.Data.Common.DbException
    {
        public enum Throw
        {
            No, Yes,
            // the names the callers use, each the same as the one it is set to
            None = No, Always = Yes, Exception = Yes, Inner = Yes, On = Yes, ON_ERROR = Yes
        };

        public DbException(): base() { }

        public DbException(string message)
            : base(message)
        {
        }

        public DbException(string message, Exception ex)
            : base(message, ex)
        {
        }
        public DbException(string message, int errorCode)
            : base(message, errorCode)
        {
        }
    }
}
