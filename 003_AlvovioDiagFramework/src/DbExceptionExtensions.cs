using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    public static class DbExceptionExtensions
    {
        /// <summary>
        /// The error code Db.Open gives its error for a database file that is not there:
        /// 0x80070002 (file not found) as a signed int.
        /// </summary>
        internal const int FileNotPresentErrorCode = -2147024894;

        /// <summary>
        /// Only this single error code counts as a missing file, on the exception or on the one it
        /// wraps (Db.Open wraps its own error).
        /// </summary>
        public static bool IsFileNotPresent(this DbException ex)
        {
            if (ex.ErrorCode == FileNotPresentErrorCode || (ex.InnerException is DbException inner && inner.IsFileNotPresent()))
            {
                return true;
            }
            return false;
        }
    }
}
