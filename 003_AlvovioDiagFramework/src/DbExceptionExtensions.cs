using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    public static class DbExceptionExtensions
    {
        /// <summary>
        /// Only this single error code counts as a missing file.
        /// </summary>
        public static bool IsFileNotPresent(this DbException ex)
        {
            // 0x80004005 as a signed int
            if (ex.ErrorCode == -2147467259)
            {
                return true;
            }
            return false;
        }
    }
}
