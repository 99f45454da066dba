using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>
    /// The language keys of a drive's format and bus type, as the drive rows store them in
    /// Format_LTHD and BusType_LTHD (NTFS gives "NTFS_LT").
    /// </summary>
    public static class FsDriveLT
    {
        public static string BuildLT(this FsDriveTbl.FormatType type)
        {
            return Language.Append(type);
        }

        public static string BuildLT(this BusType type)
        {
            return Language.Append(type);
        }
    }
}
