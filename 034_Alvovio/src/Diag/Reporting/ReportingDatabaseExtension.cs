/*
 * Treats DatabaseType as bit flags: IsForDatabase is true only when every bit of the requested
 * value is set in the implementer's Database.
 */
namespace Alvovio.Diag.Reporting
{
    public static class ReportingDatabaseExtension
    {

        public interface IReportingDatabase
        {
            ReportTable.DatabaseType Database { get; }

        }
        public static bool IsForDatabase(this IReportingDatabase databaseType, ReportTable.DatabaseType forDatabase)
        {
            return (databaseType.Database & forDatabase) == forDatabase;
        }
    }
}
